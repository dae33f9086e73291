using UnityEngine;
using System.Collections;

public class ScaleOrthoDependency : MonoBehaviour {

	public Camera mainCam;
	
	// Use this for initialization
	IEnumerator Start () {
		// Sampled once, one second after Start. Later camera changes are not followed.
		yield return new WaitForSeconds(1.0f);
		// Example: ortho size 5 with a maximum of 10 gives scale 0.5.
		float newScaleParam=mainCam.orthographicSize/Constants.ORTHOSIZE_MAX;
		Vector3 newTrans=new Vector3(newScaleParam, newScaleParam, 1);
		
		transform.localScale = newTrans;
	
	}
	
}

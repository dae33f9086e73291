using UnityEngine;
using System.Collections;

public class ScaleOrthoDependency : MonoBehaviour {

	public Camera mainCam;
	
	// Use this for initialization
	IEnumerator Start () {
		// Sampled once, one second after Start. Later camera changes are not followed.
		yield return new WaitForSeconds(1.0f);
		// Example: ortho size 3 with the maximum of 6 gives scale 0.5.
		float newScaleParam=mainCam.orthographicSize/Constants.ORTHOSIZE_MAX;
		transform.localScale = new Vector3(newScaleParam, newScaleParam, 1);
	
	}
	
}

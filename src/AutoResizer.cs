/*
 * Sets a uniform scale at start, proportional to the screen's aspect ratio.
 */
using UnityEngine;

public class AutoResizer : MonoBehaviour {
	public float fullhdsize = 7f;

	// Use this for initialization
	void Start () {
		Debug.Log ("width: "+Screen.width);
		// A portrait 9:16 screen gives ratio 1.
		float ratio = ((float) Screen.width / (float)Screen.height) / 0.5625f;
		fullhdsize *= ratio;
		transform.localScale = Vector3.one * fullhdsize;
	}
}

using UnityEngine;

public class Descaler : MonoBehaviour {

	Vector3	startScale;

	// Use this for initialization
	void Start () {
		startScale = transform.localScale;
	}
	
	// Update is called once per frame
	void Update () {
		Vector3 scale = startScale;
		// Keeps on-screen size constant: the scale is original * orthoSize / ORTHOSIZE_MAX, so ortho
		// size 3 gives half scale.
		scale*=Camera.main.orthographicSize/Constants.ORTHOSIZE_MAX;
		transform.localScale = scale;
	}
}

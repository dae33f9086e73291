using UnityEngine;

public class Descaler : MonoBehaviour {

	Vector3	str;

	// Use this for initialization
	void Start () {
		str = transform.localScale;
	}
	
	// Update is called once per frame
	void Update () {
		Vector3 vec = str;
		// Keeps on-screen size constant: the scale is original * orthoSize / 6, so ortho size 3
		// gives half scale.
		vec*=Camera.main.orthographicSize/6f;
		transform.localScale = vec;
	}
}

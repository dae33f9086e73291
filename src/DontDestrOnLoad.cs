using UnityEngine;

public class DontDestrOnLoad : MonoBehaviour {

	// Use this for initialization
	void Start () {
		// Keeps this object across scene loads; each scene holding one adds another surviving
		// copy.
		DontDestroyOnLoad(gameObject);
	}
	
}

using UnityEngine;

/// <summary>
/// Start and Update are empty. The component has no behaviour of its own.
/// </summary>
public class PopupInternet : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}

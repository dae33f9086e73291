using UnityEngine;

public class Spinner : MonoBehaviour {

    // Use this for initialization
	void Start () {
	    
	}


    // Update is called once per frame
	void Update () {
        // Half a turn per second clockwise, independent of frame rate.
        transform.Rotate(0, 0, -Time.deltaTime*180f);
	}
}

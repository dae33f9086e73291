/*
 * When enabled, sizes and places the parent camera from the previous ImageLoader's scale, then
 * copies that loader's scale and puts this object to the camera's left.
 */
using UnityEngine;

public class NormalShareImage : MonoBehaviour {

	void OnEnable () {
				
		Camera cam=transform.parent.GetComponent<Camera>();

		// Example: globalscale 1, def_max_globalscale 2 and localScale.x 10 give size 2.5, camera
		// at x -2.5 and y 1.25, and this object at x -5.
		cam.orthographicSize=ImageLoader.prev_loader.globalscale/ImageLoader.prev_loader.def_max_globalscale*ImageLoader.prev_loader.transform.localScale.x/2;
		Vector3 pos=cam.transform.position;
		pos.x=-cam.orthographicSize;
		pos.y=cam.orthographicSize/2;
		cam.transform.position=pos;

		transform.localScale=ImageLoader.prev_loader.transform.localScale;
		pos=transform.position;
		pos.x=-cam.orthographicSize*2;
		pos.y=ImageLoader.prev_loader.transform.position.y;
		transform.position=pos;
	}

	void Update () {
	}
}

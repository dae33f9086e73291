using UnityEngine;

public class NormalShareImage : MonoBehaviour {

	void OnEnable () {
				
		// Requires a Camera on the parent and ImageLoader.prev_loader already set when enabled.
		Camera cam=transform.parent.GetComponent<Camera>();

		// Example: globalscale 1, max 2, scale x 10 gives 1/2*10/2 = 2.5.
		cam.orthographicSize=ImageLoader.prev_loader.globalscale/ImageLoader.prev_loader.def_max_globalscale*ImageLoader.prev_loader.transform.localScale.x/2;
		Vector3 camP=cam.transform.position;
		camP.x=-cam.orthographicSize;
		camP.y=cam.orthographicSize/2;
		cam.transform.position=camP;

		transform.localScale=ImageLoader.prev_loader.transform.localScale;
		camP=transform.position;
		camP.x=-cam.orthographicSize*2;
		camP.y=ImageLoader.prev_loader.transform.position.y;
		transform.position=camP;
	}

	void Update () {
	}
}

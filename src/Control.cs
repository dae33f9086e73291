using UnityEngine;

[AddComponentMenu("Common/Control")]
public class Control : MonoBehaviour {

	[HideInInspector]
	public static Camera GUICam;
	// GUI Camera cam
	[HideInInspector]
	public static Camera RenderCam;
	// Main render cam which is used for raycast
	[HideInInspector]
	public static bool DontUseRendercam;
	// Use raycast of render camera too?
	[HideInInspector]
	public static GameObject touching;
	// Gameobject which is currently touched
	[HideInInspector]
	public static Vector3 touching_pos;
	// position on click
	[HideInInspector]
	public static Vector2 touch;
	// Position where we currently touch
	[HideInInspector]
	public static Vector2 touchABS;

	[HideInInspector]
	public static bool touch_on;
	// Touch on/off
	[HideInInspector]
	public static bool touch_press;
	// When we clicked on touchscreen once
	[HideInInspector]
	public static bool touch_rel;
	// When we released the touchscreen
	[HideInInspector]
	public static bool back_press;
	public static float zoom;


	public AudioClip sfx_click;
	public AudioClip sfx_camera;
	static AudioClip static_sfx_click;
	static AudioClip static_sfx_camera;


	public Camera iGUICam;
	public bool iDontUseRendercam;
	[HideInInspector]
	public float speed = 1f;
	[HideInInspector]
	public float MINSCALE = 1f;
	[HideInInspector]
	public float MAXSCALE = 5f;
	[HideInInspector]
	public float minPinchSpeed = 1f;
	[HideInInspector]
	public float varianceInDistances = 1f;
	public static bool zoom_mode;

	float blockall = 1;

	public static int gui_layer;

	[HideInInspector]
	public enum SWIPES
	{
		NOTHING,
		LEFT_2_RIGHT,
		RIGHT_2_LEFT,
		UP_2_DOWN,
		DOWN_2_UP,
	}

	void Start () {
		Resources.UnloadUnusedAssets();
		static_sfx_click = sfx_click;
		static_sfx_camera = sfx_camera;
		touch_on = false;
		touch_press = false;
		touch_rel = false;
		// Off-screen sentinel so raycasts miss until a real touch arrives.
		touch = new Vector2(-1000,-1000);
		touchABS = new Vector2(-1000,-1000);
		RenderCam = (Camera)gameObject.GetComponent("Camera");
		GUICam = iGUICam;
		DontUseRendercam = iDontUseRendercam;
		gui_layer = LayerMask.NameToLayer("GUI");
	}

	/// <summary>
	/// Casts the current touch position from cam up to 10000 units; contact is Vector3.zero when
	/// nothing is hit.
	/// </summary>
	public static GameObject RayCastCam(Camera cam, out Vector3 contact){
		Vector3 point = new Vector3(touch.x, touch.y, 0);
		Ray ray = cam.ScreenPointToRay(point);
		RaycastHit hit;
		bool hits = false;
		if (DontUseRendercam)
			hits= Physics.Raycast(ray, out hit, 10000, cam.cullingMask);
		else
			hits = Physics.Raycast(ray, out hit, 10000);

		if ( hits ) {
			contact = hit.point;
			return hit.collider.gameObject;
		}
		contact = Vector3.zero;
		return null;
	}

	// Update mouse
	void mouseUpdate(){
		// left mouse button
		if (Input.GetMouseButton(0)) {
			touch_on = true;
			touch.x = Input.mousePosition.x;
			touch.y = Input.mousePosition.y;
			touchABS.x = Input.mousePosition.x;
			// touchABS has y measured from the top, for GUI-style coordinates.
			touchABS.y = Screen.height - Input.mousePosition.y;
		}
	}

	// Update touch
	void touchUpdate(){
		if (Input.touchCount == 1) {
			touch.x = Input.GetTouch (0).position.x;
			touch.y = Input.GetTouch (0).position.y;

			// Touches outside the screen are moved far off-screen so they pick nothing and do not
			// set touch_on.
			if (touch.x >= 0 && touch.x < Screen.width &&
				touch.y >= 0 && touch.y < Screen.height) {
				touch_on = true;
				touchABS.x = Input.GetTouch(0).position.x;
				touchABS.y = Screen.height - Input.GetTouch (0).position.y;
			} else 
			{
				touch.x = -100000;
				touch.y = -100000;
			}
		}
	}

	bool touchZoom () {
		zoom = 0;

		if (Input.touchCount == 2)
		{
			// Store both touches.
			Vector2 p0 = Input.GetTouch (0).position;
			Vector2 p1 = Input.GetTouch (1).position;

			// Find the position in the previous frame of each touch.
			Vector2 touchZeroPrevPos = Input.GetTouch (0).position - Input.GetTouch (0).deltaPosition;
			Vector2 touchOnePrevPos = Input.GetTouch (1).position - Input.GetTouch (1).deltaPosition;

			// Find the magnitude of the vector (the distance) between the touches in each frame.
			float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
			float touchDeltaMag = (p0 - p1).magnitude;

			// Find the difference in the distances between each frame.
			float deltaMagnitudeDiff = (touchDeltaMag - prevTouchDeltaMag);

			// Positive zoom means the fingers moved closer. It is scaled by screen width, so
			// pinching in by 10% of the width gives 5.
			zoom = -deltaMagnitudeDiff/Screen.width*50f;
			
			zoom_mode = true;
			return true;
		}
		// The scroll wheel sets zoom but does not enter zoom_mode, so mouse picking goes on.
		if (Input.GetAxis("Mouse ScrollWheel") > 0.0f ) // forward
		{
			zoom = -1f;
		}

		if (Input.GetAxis("Mouse ScrollWheel") < 0.0f ) // backwards
		{
			zoom = 1f;
		}
		// zoom_mode stays true after a pinch until Update sees zero touches, which keeps picking
		// blocked until all fingers lift.
		return zoom_mode;
	
	}

	public void PlayClick1 () {
		Camera.main.GetComponent<AudioSource>().PlayOneShot(static_sfx_click);
	}
	public void PlayCamera1 () {
		Camera.main.GetComponent<AudioSource>().PlayOneShot(static_sfx_camera);
	}

	/// <summary>
	/// Unlike PlayClick1 and PlayCamera, this checks for a missing clip, camera or AudioSource.
	/// </summary>
	public static void PlayClick () {
		if (static_sfx_click != null) {
			Camera mainCam = Camera.main;
			if (mainCam != null) {
				AudioSource source = mainCam.GetComponent<AudioSource>();
				if (source != null) {
					source.PlayOneShot(static_sfx_click);
				}
			}
		}
	}
	public static void PlayCamera () {
		Camera.main.GetComponent<AudioSource>().PlayOneShot(static_sfx_camera);
	}

	void OnLevelWasLoaded(int level) {
		touch_on = false;
		touch_rel = false;
		touch_press = false;
		touching = null;
		// Blocks input for one second after each level load.
		blockall = 1;
	}

	// Update is called once per frame
	void Update () {
		// The previous frame's touch_on is kept so press and release edges can be found after the
		// reset below.
		bool wasTouchOn = touch_on;

		// Reset touchscreen look up
		touch_on = false;
		touch_rel = false;
		touch_press = false;
		touching = null;

		back_press = Input.GetKeyDown(KeyCode.Escape);

		if (touchZoom ()) {
			if (Input.touchCount == 0)
				zoom_mode = false;
			if (Input.touchCount > 0) {
				touch.x = Input.GetTouch (0).position.x;
				touch.y = Input.GetTouch (0).position.y;
			} else {
				touch.x = -100000;
				touch.y = -100000;
			}
			// During a pinch, press/release and picking are skipped entirely.
			return;
		}

		// Touch block time after level loaded (cold phones hate this)
		if (blockall > 0f) {
			touching = null;
			blockall -= Time.deltaTime;
			return;
		}

		mouseUpdate ();

		touchUpdate ();

		// Compare touch on status
		if (wasTouchOn != touch_on) {
			if (touch_on)
				touch_press = true;
			else
				touch_rel = true;
		}

		// We got a click
		if (touch_on || touch_rel || touch_press) {
			// RayCast
			if (GUICam != null)
				touching = RayCastCam (GUICam, out touching_pos);

			// Gui cam didn't hit we try the renderer cam
			if ((touching == null) && !DontUseRendercam)
				touching = RayCastCam (RenderCam, out touching_pos);

			// A press on a BlockTouch or Player object is dropped for that frame but still leaves
			// touching set.
			if (touching != null && touch_press) {
				if (touching.tag == "BlockTouch" || touching.tag == "Player") {
					touch_on = false;
					touch_press = false;
					return;
				}
			}
		} else {
			touching = null;
			touching_pos = Vector3.zero;
		}
	}
}

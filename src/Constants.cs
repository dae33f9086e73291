/*
 * Holds shared read-only settings: contact and store links, a default stamp text, a maximum
 * orthographic size, and count thresholds.
 */
using UnityEngine;

public class Constants : MonoBehaviour {

	public static readonly string EMAIL_LOW_RATE_ME = "contact@app.example";
	public static readonly string CUSTOM_AD_LINK = "http://ads.example/getAdvert.php";
	public static readonly string RATE_APP_URL = "market://details?id=com.example.oldfacetalking";
	public static readonly string SHARE_APP_URL = "https://play.google.com/store/apps/details?id=com.example.oldfacetalking";

	public static readonly string STAMP_DEF_MSG = "BUSTED";
	/// <summary>
	/// Descaler divides the camera's orthographic size by this.
	/// </summary>
	public static readonly float ORTHOSIZE_MAX = 6f;


	public static readonly int LOLS_FOR_ADS = 3;
	public static readonly int LOLS_FOR_SOUND = 100;
	public static readonly int LOLS_FOR_SOUND_DISC = 80;
}

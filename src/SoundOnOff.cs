/*
 * Reads the "sound" preference, on by default, to set the listener volume and the off icon. Toggle
 * flips the preference and saves it.
 */
using UnityEngine;

public class SoundOnOff : MonoBehaviour {

	public GameObject off;

	void Awake () {
		bool sound = PlayerPrefs.GetInt ("sound", 1) > 0;
		off.SetActive (!sound);
		AudioListener.volume = (sound ? 1 : 0);
	}

	// Use this for initialization
	void Start () {
	}
	
	public void Toggle () {
		bool sound = PlayerPrefs.GetInt ("sound", 1) > 0;
		sound = !sound;

		PlayerPrefs.SetInt ("sound", sound ? 1 : 0);
		PlayerPrefs.Save();

		off.SetActive (!sound);
		AudioListener.volume = (sound ? 1 : 0);
	}
}

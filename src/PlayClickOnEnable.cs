/*
 * Plays the shared click sound each time this object is enabled.
 */
using UnityEngine;

public class PlayClickOnEnable : MonoBehaviour {

	void OnEnable()
	{
        Control.PlayClick();
	}
}

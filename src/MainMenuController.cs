/*
 * Handles main-menu buttons: each one plays the click sound through Control, then shows or hides
 * the no-sound popup or quits the application.
 */
using LocalizationSystem;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class MainMenuController : MonoBehaviour 
{
	public GameObject noSoundPopup;

	public void OpenNoSoundPopup(){
		
		Control.PlayClick();
		noSoundPopup.SetActive (true);
	}
	public void CloseNoSoundPopup(){

		
		Control.PlayClick();
		noSoundPopup.SetActive (false);
	}
	public void Quit()
	{
		Control.PlayClick();
        Application.Quit();  
	}
}

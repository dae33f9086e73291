using UnityEngine;
using UnityEngine.UI;

public class PopupRate : MonoBehaviour {

    public Image[] stars;
    int starnum;
    void OnEnable()
    {
        starnum = 4;
        Refresh();
    }

    private void Refresh()
    {
        for( int i = 0; i < stars.Length; i++)
        {
            stars[i].gameObject.SetActive(i < starnum);
        }
    }

    public void SelectStar( int id)
    {
        starnum = id;
        Refresh();
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    public void Rate()
    {
        if (starnum >= 4)
            Application.OpenURL(Constants.RATE_APP_URL);
        else
        {
#if UNITY_EDITOR

#elif UNITY_ANDROID
            AndroidSocialGate.SendMail( "Feedback", "Tell us, why you don't like the game.", "Problem report", Constants.EMAIL_LOW_RATE_ME);
#endif
        }
        PlayerPrefs.SetInt( "rated", 1);
        PlayerPrefs.Save();
    }
}

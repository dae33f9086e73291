/*
 * Shows a spinner until CustomAdvert has an ad sprite ready, then the ad image, and allows closing
 * only after a countdown. ShowAdmob.hide stays set while the popup is open; Close clears it and
 * calls fight.AdClosed.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupCustomAd : MonoBehaviour {

    public Fight fight;
    public Image spinner;
    public Image img;
    public Text btn;
    private float timer;

    void OnEnable()
    {
        // Starting just under 6 makes the label read Close(5) first and count down to Close(1)
        // before Close Ad appears.
        timer = 5.999f;
        img.gameObject.SetActive( false);
        spinner.gameObject.SetActive(true);
        ShowAdmob.hide = true;
    }

    public void Close()
    {
        // Close does nothing while the countdown is above 1.
        if (timer > 1)
        {
            return;
        }
        ShowAdmob.hide = false;
        gameObject.SetActive(false);
        fight.AdClosed();
    }

    public void OpenLink()
    {
        Application.OpenURL(CustomAdvert.instance.adlink);
    }

    void Update()
    {
        if( CustomAdvert.instance.ad_ready)
        {
            img.gameObject.SetActive(true);
            spinner.gameObject.SetActive(false);
            // The sprite is reassigned only when CustomAdvert holds a different one.
            if( img.sprite != CustomAdvert.instance.ad_spr)
            {
                img.sprite = CustomAdvert.instance.ad_spr;
            }
        }

        if( timer < 1)
        {
            btn.text = "Close Ad";
        }
        else
        {
            btn.text = "Close(" + ( int)timer + ")";
            // The timer stops dropping once it is below 1.
            timer -= Time.deltaTime;
        }
    }
}

/*
 * Initializes Unity Ads from the first instance only and shows rewarded or plain ads. Each result
 * is reported by SendMessage to the given caller, as VideoAdClosed or AdClosed with the result's
 * text.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public class UnityAd : MonoBehaviour
{
    public static UnityAd instance;

    GameObject adClosedReceiver;

    void Start()
    {

        if (instance == null)
        {
            instance = this;
            Advertisement.Initialize("YOUR_UNITY_ADS_GAME_ID");
        }
    }

    public void ShowAdReward(GameObject from)
    {
        // Only the rewarded path sets ShowAdmob.hide before showing, but both callbacks clear it,
        // letting the banner show again.
        ShowAdmob.hide = true;
        // adClosedReceiver holds one caller, so a second show before the first closes changes who gets the
        // result.
        adClosedReceiver = from;
        Advertisement.Show("rewardedVideo", new ShowOptions
        {
            resultCallback = result =>
            {
                ShowAdmob.hide = false;
                print(result);
                if (adClosedReceiver != null) adClosedReceiver.SendMessage("VideoAdClosed", result.ToString());
            }
        });
    }

    /// <summary>
    /// With the default null caller, no message is sent when the ad closes.
    /// </summary>
    public void ShowAdSimple(GameObject from = null)
    {
        adClosedReceiver = from;
        Advertisement.Show("defaultZone", new ShowOptions
        {
            resultCallback = result =>
            {
                ShowAdmob.hide = false;
                print(result);
                if (adClosedReceiver != null) adClosedReceiver.SendMessage("AdClosed", result.ToString());
            }
        });
    }

    public bool hasAdSimple()
    {
        // Readiness is checked for the same zone names the show methods pass.
        return Advertisement.IsReady("defaultZone");
    }

    public bool hasAdRewarded()
    {
        return Advertisement.IsReady("rewardedVideo");
    }

    public bool isShowing()
    {
        return Advertisement.isShowing;
    }
}

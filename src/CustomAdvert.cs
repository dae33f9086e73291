/*
 * Fetches an advert description, then the advert's image, and publishes the resulting sprite and
 * click link through public fields and a static instance. Start calls GetAd, which opens a
 * download pipe for the description; Update polls that pipe and, when the reply holds a usable
 * advert, opens a second pipe for the image. When the image pipe delivers a sprite, Update sets
 * ad_spr and ad_ready. Any failure sets connection_failed and starts a three-second countdown in
 * Update, after which GetAd runs again.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

public class CustomAdvert : MonoBehaviour
{
    /// <summary>
    /// Non-null only while the description request is pending; Update sets it to null after reading
    /// the reply, so each reply is handled once.
    /// </summary>
    Downloader.Pipe p_ad;
    Downloader.Pipe p_img;
    [HideInInspector]
    public bool connection_failed = false;
    [HideInInspector]
    public bool ad_ready = false;
    [HideInInspector]
    public Sprite ad_spr = null;
    string adurl;
    [HideInInspector]
    public string adlink;
    /// <summary>
    /// Set in Awake, so the last CustomAdvert to wake is the one other code reaches.
    /// </summary>
    public static CustomAdvert instance;
    float errortimer = 0f;
    void Awake ()
    {
        instance = this;
    }
    void Start ()
    {
        GetAd ();
    }
    public void GetAd ()
    {
        // ad_ready is not cleared here, so an advert that is already loaded stays usable while a
        // retry runs.
        connection_failed = false;
        p_ad = Downloader.instance.Download (Constants.CUSTOM_AD_LINK, "adlink.txt", true);
    }
    void Update ()
    {
        if (p_img != null)
        { if (p_img.ready == true)
            {
                if (p_img.outputSprite != null)
                {
                    ad_spr = p_img.outputSprite;
                    ad_ready = true;
                }
                else
                {
                    // A pipe that finishes without a sprite counts as a failure and retries the
                    // whole sequence, description first.
                    errortimer = 3f;
                    connection_failed = true;
                }
                p_img = null;
            }
        }

        if (p_ad != null)
        {
            if (p_ad.ready == true)
            {
                // Replies shorter than five characters are treated as failures without being
                // parsed.
                if (p_ad.error != null || p_ad.outputText == null || p_ad.outputText.Length < 5) {
                    errortimer = 3f;
                    connection_failed = true;
                } else {
                    // Both fields reset first so a reply that is not a JSON object or has no status
                    // "OK" leaves them empty and is treated as a failure below.
                    adurl = string.Empty;
                    adlink = string.Empty;
                    var jsonDict = Json.Deserialize (p_ad.outputText) as Dictionary<string, object>;
                    if (jsonDict != null && jsonDict ["status"].Equals ("OK")) {
                        var jsonList = jsonDict ["data"] as List<object>;
                        var firstAd = jsonList [0] as Dictionary<string, object>;
                        // systemMemorySize is in megabytes, so devices under 600 MB get the
                        // smaller image.
                        if (SystemInfo.systemMemorySize < 600) {
                            adurl = firstAd ["little_image_url"].ToString ();
                        } else {
                            adurl = firstAd ["image_url"].ToString ();
                        }
                        adlink = firstAd ["link_url"].ToString ();
                    }
                    if (adurl == string.Empty || adlink == string.Empty) {
                        errortimer = 3f;
                        connection_failed = true;
                    } else {
                        // The cache file name comes from the URL's hash code, so the same URL in a
                        // session maps to the same file name.
                        p_img = Downloader.instance.Download (adurl, "f" + adurl.GetHashCode () + ".jpg", false);
                    }
                }
                p_ad = null;
            }
        }

        // The countdown runs only after a failure; it calls GetAd once when it crosses zero.
        if (errortimer > 0f)
        { errortimer -= Time.deltaTime;
            if (errortimer <= 0f)
            {
                GetAd();
            }
            
        }
    }
}

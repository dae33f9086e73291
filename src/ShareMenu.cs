/*
 * Drives a share panel. ClickIcon records the pressed button, then ShareImage activates the
 * screenshot object matching that button's name. ShareVideo checks Android version, chipset and
 * memory before setting static target flags and showing the video share object. Toggle flips the
 * open flag, and Update eases the back panel's height toward 800 when open or back to its starting
 * height when closed, hiding it once it is within 5 units.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShareMenu : MonoBehaviour {

    public RectTransform back;
    public GameObject bubble;
    public GameObject fb_sharepic;
    public GameObject tw_sharepic;
    public GameObject instagram_sharepic;
    public GameObject all_sharepic;
    public GameObject save_sharepic;
    public GameObject all_sharevideo;
    public GameObject popup_internet;
    public GameObject popup_sharebonus;
    public PopupError popup_error;

    Vector2 start_size;
    Vector2 end_size;
    Vector2 size;
    public bool open;

    GameObject trg;

    /// <summary>
    /// Static, so they outlive this component. ShareVideo writes four of them from the last pressed
    /// button's name.
    /// </summary>
    public static bool share_twittervideo;
    public static bool share_facebookvideo;
    public static bool share_instagramvideo;
    public static bool share_allvideo;
    public static bool share_savevideo;

    public void ShareVideo()
    {
        Control.PlayClick();

        //check android version
        AndroidJavaClass clsVersion = new AndroidJavaClass("android.os.Build$VERSION");
        int verSdk = clsVersion.GetStatic<int>("SDK_INT");
        // Below SDK level 18 an error popup is shown, the panel is toggled and nothing is shared.
        if (verSdk < 18)
        {
            popup_error.text = "Sorry your mobile needs at least android 4.3 to use it";
            popup_error.gameObject.SetActive(true);
            Toggle();
            return;
        }

        string chip = VideoEncoder.GetChipset();
        print("Detected chipset: " + chip);
        // A chipset string containing any of these substrings blocks video sharing in the same way
        // as the version check.
        if (chip.Contains("qcom") || chip.Contains("QCOM") || chip.Contains("hi6210sft"))
        {
            popup_error.text = "video not available for this version...";
            popup_error.gameObject.SetActive(true);
            Toggle();
            return;
        }

        // Cleared before the memory check, so a device refused for low memory leaves this flag
        // false.
        share_facebookvideo = false;
        if (SystemInfo.systemMemorySize < 700)
        {
            popup_error.text = "We don't support the video sharing on your phone, we are very sorry!";
            popup_error.gameObject.SetActive(true);
            Toggle();
        }
        else
        {
            // Twitter and Instagram get a manual-share message and return before any flag below is
            // assigned.
            if (trg.name == "btn_twitter" || trg.name == "btn_instagram")
            {
                popup_error.text = "SAVE and share manually";
                popup_error.gameObject.SetActive(true);
                Toggle();
                return;
            }

            share_facebookvideo = (trg.name == "btn_facebook");
            share_twittervideo = (trg.name == "btn_twitter");
            share_instagramvideo = (trg.name == "btn_instagram");
            share_savevideo = (trg.name == "btn_save");
            all_sharevideo.SetActive(true);
            Toggle();
        }
    }

    public void ShareImage()
    {
        // trg is set only in ClickIcon, so a click must come first. A name matching none of these
        // tests activates nothing.
        if (trg.name == "btn_facebook")
            fb_sharepic.SetActive(true);
        if (trg.name == "btn_twitter")
            tw_sharepic.SetActive(true);
        if (trg.name == "btn_instagram")
            instagram_sharepic.SetActive(true);
        if (trg.name == "btn_save")
            save_sharepic.SetActive(true);
        if (trg.name == "btn_more")
        {
            // "btn_more" reuses the save object, switching its ScreenshotCam to share with all
            // targets.
            save_sharepic.GetComponent<ScreenshotCam>().type = ScreenshotCam.SHARE.ALL;
            save_sharepic.SetActive(true);
        }
    }

    public void ClickIcon(GameObject btn)
    {
        // On a failed connection only the internet popup shows, and trg keeps the previous button.
        if(CustomAdvert.instance.connection_failed)
        {
            popup_internet.SetActive(true);
            return;
        }

            bubble.GetComponent<ModelLock>().target = btn;
            trg = btn;
            ShareImage();
    }

    public void Toggle()
    {
        end_size.y = 800;
        open = !open;
        if (bubble.activeSelf) bubble.SetActive(false);
    }

    // Use this for initialization
    void Start() {
        open = false;
        // The panel's size at Start becomes the closed size that Update eases back to.
        start_size = back.sizeDelta;
        size = start_size;
        end_size = size;
        end_size.y = 800;

        if (bubble.activeInHierarchy) bubble.SetActive(false);
    }

    // Update is called once per frame
    void Update() {
        if (open)
        {
            if (!back.gameObject.activeInHierarchy) back.gameObject.SetActive(true);
            // Each frame closes deltaTime·3 of the remaining gap. At 60 fps that is 5%, so going
            // from height 100 toward 800 the first step adds 35.
            size.y += (end_size.y - size.y) * Time.deltaTime * 3f;
        }
        else
        {
            if (back.gameObject.activeInHierarchy)
            {
                size.y += (start_size.y - size.y) * Time.deltaTime * 3f;
                // The 5-unit threshold ends the closing ease, since the approach only narrows the
                // gap and never lands exactly on the start size.
                if (Mathf.Abs(start_size.y - size.y) < 5)
                    back.gameObject.SetActive(false);
            }
        }
        if (back.gameObject.activeInHierarchy)
            back.sizeDelta = size;
   }
}

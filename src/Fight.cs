/*
 * Runs the face-hitting screen: a tap on a HitArea plays a hit animation on the face, a strike on
 * one of four limbs and a hit or miss sound. Around that it drives a chain of popups whose
 * starting stage rotates between launches, music previews and purchases, and paid cosmetic items.
 * It also handles a paid stamp text typed on the touch keyboard and Everyplay screen recording
 * with replay, sharing and a copy to the gallery. Purchases, selections and counters are kept in
 * PlayerPrefs, and the currency goes through ShopManager.Instance.ModLols. Start must run first,
 * because it sets the audio source, the MainPlayController, the record button image and the
 * bought-item arrays that the other methods use.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Fight class - Implements the Fight.
/// </summary>
public class Fight : MonoBehaviour
{
    /// <summary>
    /// Stages of the popup chain that OpenPopup walks through: START opens pop1, POPUP1 opens pop2,
    /// POPUP2 opens pop3, POPUP3 moves to END with no popup, and END stops the chain.
    /// </summary>
    public enum STATE
    {
        START,
        POPUP1,
        POPUP2,
        POPUP3,
        END
    }
    #region Private members
    private Color alphaColor;
    private Color startColor;
    public AnimationClip[] center_hits;
    private float duration = 1.0f;
    private float lerp;
    private float endtimer;
    private int freehitcnt = 0;
    private int funtimer;
    public GameObject gfx;
    public GameObject gfx_ulti;
    /// <summary>
    /// Limb order for successive strikes, indexed by randomhits modulo 8: 0 left leg, 1 right leg,
    /// 2 left fist, 3 right fist. The cycle runs left leg, right fist, left fist, left leg, right
    /// leg, right fist, left fist, right leg.
    /// </summary>
    private int[] hitmask = new int[] { 0, 3, 2, 0, 1, 3, 2, 1 };
    private int hitcnt;
    private int hp = 36;
    public bool IsFightMode;
    private TouchScreenKeyboard keyboard;
    public GameObject left_fist;
    public AnimationClip[] left_hits;
    public GameObject left_leg;
    public int randomhits = 0;
    public GameObject right_fist;
    public AnimationClip[] right_hits;
    public GameObject right_leg;
    public AudioClip[] sfx_hardhit;
    public AudioClip[] sfx_hit;
    public AudioClip[] sfx_miss;
    public AnimationClip[] strikes;
    public float timer = 0f;
    public TextMesh stampTextMesh;

    public GameObject popup_ears_fix;
    public GameObject popup_pop1;
    public GameObject popup_pop2;
    public GameObject popup_pop3;
    public GameObject popup_shop;
    public GameObject popup_exit;
    public GameObject popup_internet;
    public GameObject popup_rate;
    public GameObject popup_customad;
    public GameObject popup_no_sound;
    public GameObject popup_music_list;
    public GameObject popup_random_song;
    public GameObject popup_video_share;
    public GameObject btn_shop;
    public ShareMenu btn_share;
    public Text txt_hitcnt;
    public Text randrom_song_text;
    public GameObject sharetext;
    public GameObject stampGo;

    public Image[] music_buttons;
    public Text[] music_buttons_texts;
    public Color unboughtColor;
    public Color selectedColor;

    /// <summary>
    /// Position i is the song whose ownership is stored as "bought_music_" + i and whose clip is
    /// mpContrl.audioClips[i], so these three must stay in the same order.
    /// </summary>
    private readonly string[] musicNamesArray = { "HAPPY BIRTHDAY", "SONG SHOW", "ENTERTAINMENT", "GUILLAUME TELL", "CUCARACHA", "MARCH", "SERENADE", "RAGTIME", "CHICKEN DANCE" };
    private int selected_music_idx;
    private int random_selected_music_idx;

    [HideInInspector]
    public STATE state = STATE.START;
    public GameObject[] crazy_popups;
    public Image[] crazy_popups_btns_imgs;

    /// <summary>
    /// Set by FreeStartStuff before a rewarded ad is shown.
    /// </summary>
    private int free_stuff = -1;

    /// <summary>
    /// Selected cosmetic index per category, read from PlayerPrefs in Start. For mouth, hair and
    /// ear, 0 is a free option and n means item n-1 in the price and bought arrays. For nose, 0 and
    /// 1 are free and n means item n-2.
    /// </summary>
    private int mouth_idx = -1;
    private int hair_idx = -1;
    private int ear_idx = -1;
    private int nose_idx = -1;

    /// <summary>
    /// Each price table sets the size of its matching bought array in readShopBoughtItems, so
    /// adding a price adds a purchasable item.
    /// </summary>
    private readonly int[] mouth_prices = new int[] { 35, 35, 50, 35, 50, 70 };
    private readonly int[] hairs_prices = new int[] { 35, 80, 60, 70, 35, 70, 55, 60, 35 };
    private readonly int[] ears_prices = new int[] { 35, 80, 70, 50 };
    private readonly int[] noses_prices = new int[] { 50, 35, 35, 55, 55, 50, 60, 70, 35, 35, 35 };

    /// <summary>
    /// currStampText is the text on the stamp and is saved under "currStampText". putStampText
    /// holds the wrapped candidate until its payment succeeds.
    /// </summary>
    private string currStampText = string.Empty;
    private string putStampText = string.Empty;
    #endregion Members

    #region Properties

    #endregion Properties

    #region Instances

    /// <summary>
    /// The instance.
    /// </summary>
    public static Fight Instance;

    #endregion Instances

    #region Delegates

    #endregion Delegates

    #region Private Functions

    /// <summary>
    /// Popups that block the screen. popup_exit, popup_customad and popup_ears_fix are not checked
    /// here.
    /// </summary>
    public bool IsAnyPopupActive()
    {
        return popup_shop.activeInHierarchy 
            || popup_pop1.activeInHierarchy 
            || popup_pop2.activeInHierarchy 
            || popup_pop3.activeInHierarchy
            || popup_internet.activeInHierarchy
            || popup_rate.activeInHierarchy
            || popup_music_list.activeInHierarchy
            || popup_random_song.activeInHierarchy
            || popup_no_sound.activeInHierarchy
            || popup_video_share.activeInHierarchy;
    }

    /// <summary>
    /// Counts calls in "sharecnt" and opens the rate popup on every third one, then resets the
    /// count. Starting from 0, the calls give 1, 2 and then 3, and 3 is greater than 2, so the
    /// popup opens. Once "rated" is positive the count stops changing.
    /// </summary>
    private void TestRate()
    {
        Debug.Log("TestRate: " + PlayerPrefs.GetInt("sharecnt", 0));
        if (PlayerPrefs.GetInt("rated", 0) > 0)
            return;
        PlayerPrefs.SetInt("sharecnt", PlayerPrefs.GetInt("sharecnt", 0) + 1);
        PlayerPrefs.Save();
        if (PlayerPrefs.GetInt("sharecnt", 0) > 2)
        {
            popup_rate.SetActive(true);
            PlayerPrefs.SetInt("sharecnt", 0);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Runs as a coroutine. mpContrl must be found before resetpops, because resetpops calls
    /// mpContrl.StartRecordRepeatLoop.
    /// </summary>
    private IEnumerator Start()
    {
        Instance = this;
        btn_share.gameObject.SetActive(false);

        ClearForIOS();

        currentAudioSource = GetComponent<AudioSource>();
        mpContrl = FindObjectOfType<MainPlayController>();

        // Song 0 is always marked as bought, so OpenRandomMusicPopup never offers it.
        PlayerPrefs.SetInt("bought_music_" + 0, 1);

        currStampText = PlayerPrefs.GetString("currStampText", Constants.STAMP_DEF_MSG);
        stampTextMesh.text = currStampText;

        // startColor keeps the record button's normal color; RecordingStoppedDelegate puts it back
        // after the blinking from LerpAlpha.
        everyplayRecBtn = everyplayRecordButton.GetComponent<Image>();
        startColor = everyplayRecBtn.color;
        FullPurchasedNow();

        resetpops();
        resetCrazyPops();
        readShopBoughtItems();

        // Picks which popup stage this launch starts at. "prev_pops" holds a random order of 1, 2
        // and 3, such as "2,1,3", and "pops_idx" is the next position in it. Once all three
        // positions are used, a new order is made and the index goes back to 0.
        string popups_prev = PlayerPrefs.GetString("prev_pops");
        int pop_idx = PlayerPrefs.GetInt("pops_idx");
        int rndPop = Random.Range(1, 4);
        if (string.IsNullOrEmpty(popups_prev) || pop_idx > 2)
        {
            string rnd_popups = string.Empty;
            // The string is finished at length 5, which is three digits and two commas. Any digit
            // already present is drawn again, and the last digit gets no trailing comma.
            while (rnd_popups.Length < 5)
            {
                if (rnd_popups.Contains(rndPop.ToString()))
                {
                    rndPop = Random.Range(1, 4);
                }
                else if (rnd_popups.Length == 4)
                {
                    rnd_popups = rnd_popups + rndPop.ToString();
                }
                else
                {

                    rnd_popups = rnd_popups + rndPop + ",";
                }
            }
            if (pop_idx > 2)
            {
                pop_idx = 0;
            }
            PlayerPrefs.SetString("prev_pops", rnd_popups);
        }
        popups_prev = PlayerPrefs.GetString("prev_pops");

        string[] pops_arr = popups_prev.Split(',');

        // For example, with "2,1,3" and index 1, this launch uses 1 and stores 2 as the next
        // index.
        rndPop = int.Parse(pops_arr[pop_idx]);
        pop_idx++;
        PlayerPrefs.SetInt("pops_idx", pop_idx);
        PlayerPrefs.Save();

        // 1 keeps the whole chain, 2 skips pop1, and 3 skips pop1 and pop2. OpenPopup then opens
        // the stage after the one set here.
        if (rndPop == 1)
            state = STATE.START;
        if (rndPop == 2)
            state = STATE.POPUP1;
        if (rndPop == 3)
            state = STATE.POPUP2;

        // Waiting half a second before loading the saved selections gives the other objects time
        // to start.
        yield return new WaitForSeconds(0.5f);

        selected_music_idx = PlayerPrefs.GetInt("selected_music_idx", 0);

        mouth_idx = PlayerPrefs.GetInt("mouth_stuff_idx");
        hair_idx = PlayerPrefs.GetInt("hairs_stuff_idx");
        ear_idx = PlayerPrefs.GetInt("ears_stuff_idx");
        nose_idx = PlayerPrefs.GetInt("nose_stuff_idx");

    }

    private void ClearForIOS()
    {
    }

    /// <summary>
    /// Called once the ears are placed. It removes the ears popup, shows the extras panel and share
    /// button, and subscribes to recording events, which OnDestroy removes again. If the device
    /// supports recording, it then prepares the record button and starts the preview animation.
    /// </summary>
    public void ProcessAfterEarsFixing()
    {
        Destroy(popup_ears_fix);
        extras_panel.SetActive(true);
        btn_share.gameObject.SetActive(true);
        mpContrl.EarsPlaced();
        mpContrl.isEarsPlaced = true;
        Everyplay.RecordingStarted += RecordingStartedDelegate;
        Everyplay.RecordingStopped += RecordingStoppedDelegate;

        // Check that recording is supported on this device
        if (Everyplay.IsSupported())
        {
            OnReadyForRecording(Everyplay.IsRecordingSupported());
        }
        mpContrl.SetupPrev(1, 0, 0, 0, 0);
        mpContrl.PlaySelectedAnim();
    }

    private void OnDestroy()
    {
        Everyplay.RecordingStarted -= RecordingStartedDelegate;
        Everyplay.RecordingStopped -= RecordingStoppedDelegate;
    }

    /// <summary>
    /// Swaps the save and gallery-share button sprites depending on whether the purchase flag under
    /// GooglePaymentManager.ANDROID_VIP_VERSION is set.
    /// </summary>
    public void FullPurchasedNow()
    {
        if (PlayerPrefs.GetInt(GooglePaymentManager.ANDROID_VIP_VERSION) > 0)
        {
            saveBtn.image.sprite = saveSprite;
            shareGalleryButtonImg.sprite = galleryShareSprite;
        }
        else
        {
            saveBtn.image.sprite = shopSprite;
            shareGalleryButtonImg.sprite = galleryDisabledShareSprite;
        }
    }

    /// <summary>
    /// Hides every popup checked by IsAnyPopupActive, refreshes the purchase sprites and restarts
    /// the controller's record loop. Many actions call this first so that only one popup is shown
    /// at a time.
    /// </summary>
    private void resetpops()
    {
        FullPurchasedNow();
        popup_shop.SetActive(false);
        popup_pop1.SetActive(false);
        popup_pop2.SetActive(false);
        popup_pop3.SetActive(false);
        popup_internet.SetActive(false);
        popup_rate.SetActive(false);
        popup_music_list.SetActive(false);
        popup_random_song.SetActive(false);
        popup_no_sound.SetActive(false);
        popup_video_share.SetActive(false);

        mpContrl.StartRecordRepeatLoop();
    }

    /// <summary>
    /// Closes all cosmetic tabs and resets their buttons to white. It assumes
    /// crazy_popups_btns_imgs is at least as long as crazy_popups.
    /// </summary>
    private void resetCrazyPops()
    {
        for (int i = 0; i < crazy_popups.Length; i++)
        {
            crazy_popups[i].SetActive(false);
            crazy_popups_btns_imgs[i].color = Color.white;
        }
    }

    /// <summary>
    /// Tries three things in order: a ready AdMob interstitial, then the custom ad popup, then the
    /// no-internet popup.
    /// </summary>
    public void WatchAdsAdmob()
    {
        resetpops();
        if (!ShowAdmob.instance.IsInterstitialAdReady)
        {
            if (CustomAdvert.instance.ad_ready)
            {
                popup_customad.SetActive(true);
            }
            else
            {
                popup_internet.SetActive(true);
            }
        }
        else
        {
            AndroidAdMobController.Instance.ShowInterstitialAd();
        }
    }

    /// <summary>
    /// Same order as WatchAdsAdmob, but with a Unity rewarded ad. The ad receives this object, and
    /// closing it leads to VideoAdClosed.
    /// </summary>
    public void WatchAds()
    {
        resetpops();
        if (!UnityAd.instance.hasAdRewarded())
        {
            if (CustomAdvert.instance.ad_ready)
            {
                popup_customad.SetActive(true);
            }
            else
            {
                popup_internet.SetActive(true);
            }
        }
        else
        {
            UnityAd.instance.ShowAdReward(gameObject);
        }
    }

    public void AdClosed()
    {
        if (popup_internet.activeInHierarchy)
        {
            popup_internet.SetActive(false);
        }
        resetpops();
    }

    /// <summary>
    /// If the no-internet popup is showing, no ad was played, so that popup is closed without a
    /// reward. Otherwise the player gets Constants.LOLS_FOR_ADS.
    /// </summary>
    public void VideoAdClosed()
    {
        if (popup_internet.activeInHierarchy)
        {
            popup_internet.SetActive(false);
        }
        else
        {
            ShopManager.Instance.ModLols(Constants.LOLS_FOR_ADS);
        }
        resetpops();
    }

    public void OpenPopup()
    {
        Control.PlayClick();

        switch (state)
        {
            case STATE.START:
                popup_pop1.SetActive(true);
                state = STATE.POPUP1;
                break;
            case STATE.POPUP1:
                popup_pop2.SetActive(true);
                state = STATE.POPUP2;
                break;
            case STATE.POPUP2:
                popup_pop3.SetActive(true);
                state = STATE.POPUP3;
                break;
            case STATE.POPUP3:
                state = STATE.END;
                break;
        }
    }

    /// <summary>
    /// Runs at most once per chain, because it sets END first. It closes the popups, opens the
    /// share menu and counts one step toward the rate popup.
    /// </summary>
    public void OpenEndShare()
    {
        if (state == STATE.END)
            return;
        state = STATE.END;

        Control.PlayClick();
        resetpops();

        if (!btn_share.open)
            btn_share.Toggle();
        TestRate();
    }

    public void OpenExit()
    {
        Control.PlayClick();
        popup_exit.SetActive(true);
    }

    public void CloseExit()
    {
        Control.PlayClick();
        popup_exit.SetActive(false);
    }

    /// <summary>
    /// Remembers which chain popup was open so CloseShop can show it again after resetpops hides
    /// it. If more than one is open, the last one checked wins, so pop3 comes before pop2 and pop1.
    /// </summary>
    public void OpenShop()
    {
        Control.PlayClick();

        shop_from = null;

        if (popup_pop1.activeInHierarchy)
            shop_from = popup_pop1;
        if (popup_pop2.activeInHierarchy)
            shop_from = popup_pop2;
        if (popup_pop3.activeInHierarchy)
            shop_from = popup_pop3;

        resetpops();
        popup_shop.SetActive(true);
    }

    public void CloseShop()
    {
        Control.PlayClick();
        popup_shop.SetActive(false);
        FullPurchasedNow();

        if (shop_from != null)
            shop_from.SetActive(true);
    }

    /// <summary>
    /// If a chain popup is open, this opens the music list 70% of the time and an offer for a
    /// random unbought song 30% of the time. Otherwise it closes everything. Clearing the clip
    /// first stops any preview that was playing.
    /// </summary>
    public void ClosePopup()
    {
        Control.PlayClick();

        currentAudioSource.clip = null;

        if (popup_pop1.activeInHierarchy || popup_pop2.activeInHierarchy || popup_pop3.activeInHierarchy)
        {
            if (Random.Range(0f, 1f) < .7f)
            {
                OpenMusicPopup();
            }
            else
            {
                OpenRandomMusicPopup();
            }
        }
        else
        {
            resetpops();
        }
    }

    public void ClickSave()
    {
        btn_share.ClickIcon(saveBtn.gameObject);
    }

    #endregion

    #region Public Functions

    #endregion
    #region Fight display

    /// <summary>
    /// Each frame, this handles finished keyboard input, hides banners while the image or shop
    /// popup is open, notices a closed interstitial, blinks the record button and stops recording
    /// after 40 seconds. It also turns the Animator back on 0.3 seconds after a hit and turns one
    /// pending tap into one hit.
    /// </summary>
    private void Update()
    {
        CheckKeyboardTyped();

        ShowAdmob.hide = PhotoLoader.Instance.GetImagePopup.activeInHierarchy || popup_shop.activeInHierarchy;

        // The flag is cleared before AdClosed, so one closed interstitial is handled only once.
        if (ShowAdmob.instance != null && ShowAdmob.instance.IsInterstitialOpened)
        {
            ShowAdmob.instance.IsInterstitialOpened = false;
            AdClosed();
        }
        if (isRec)
        {
            everyplayRecBtn.color = LerpAlpha();
            recTimer += Time.deltaTime;
            if (recTimer > 40f)
            {
                // The recording is still running at this point, so the toggle stops it. isRec only
                // goes back to false in RecordingStoppedDelegate.
                OnRecordButtonPress();
            }
        }

        if (timer > 3f)
        {
            timer -= Time.deltaTime;
        }

        _animatorTimer += Time.deltaTime;
        if (_animatorTimer > 0.3f && onAnimator)
        {
            animator.enabled = true;
            onAnimator = false;
        }

        hitcnt = 10;
        if (IsFightMode && Control.touch_press && Control.touching != null)
        {
            if (hitcnt > 0 || freehitcnt > 0)
            {
                if (hp > 0)
                {
                    // The press is used up here, so a held touch gives only one hit until Control
                    // reports a new press.
                    Control.touch_press = false;
                    HitArea ha = Control.touching.GetComponent<HitArea>();
                    if (ha != null)
                    {
                        Hit(ha);

                        if (hitcnt == 0 && freehitcnt == 0)
                            endtimer = 2f;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Plays one hit. It picks a random face clip for the touched region and strikes with the next
    /// limb in hitmask. On a landed hit it crossfades the face clip and chooses a normal or hard
    /// sound from ha.damage_cnt; on a miss it plays a miss sound. Every sound plays on the main
    /// camera's AudioSource.
    /// </summary>
    private void Hit(HitArea ha)
    {
        funtimer = 5;

        AnimationClip anim = null;

        if (ha.region == HitArea.HITREGION.LEFT)
        {
            anim = left_hits[Random.Range(0, left_hits.Length)];
        }

        if (ha.region == HitArea.HITREGION.RIGHT)
        {
            anim = right_hits[Random.Range(0, right_hits.Length)];
        }

        if (ha.region == HitArea.HITREGION.CENTER)
        {
            anim = center_hits[Random.Range(0, center_hits.Length)];
        }

        GameObject hitPart = null;
        // randomhits goes up after every hit. For example, the fifth hit (randomhits 4) uses
        // hitmask[4] = 1, the right leg.
        int limb = hitmask[(randomhits++) % hitmask.Length];
        if (limb == 0)
            hitPart = left_leg;
        if (limb == 1)
            hitPart = right_leg;
        if (limb == 2)
            hitPart = left_fist;
        if (limb == 3)
            hitPart = right_fist;
        hitPart.GetComponent<Animation>().CrossFade(strikes[Random.Range(0, strikes.Length)].name, .1f);

        bool isCrit = true;

        if (freehitcnt <= 0 && !isCrit)
        {
            hitcnt--;
            PlayerPrefs.SetInt("kicks", hitcnt);
            PlayerPrefs.Save();
        }
        else
        {
            freehitcnt--;
        }

        AudioClip sfx = null;

        // ha.Hit(5) returns whether the tap counts as a landed hit, and the damage it records is
        // what damage_cnt later shows.
        bool hitLanded = ha.Hit(5);
        int sfxidx = 5;

        if (state == STATE.START || freehitcnt > 0)
        {
            sfxidx = 3;
        }
        else if (state == STATE.POPUP1)
            sfxidx = 4;
        else if (isCrit)
        {
            sfxidx = 6;
        }
        else
        {
            sfxidx = 5;
        }
        if (hitLanded)
        {
            // The first landed hit hides the tap hint in the extras panel for good.
            FindObjectOfType<ExtrasPanel>().TapHereText.SetActive(false);
            FindObjectOfType<ExtrasPanel>().IsShowTapHere = true;

            if (gfx != null)
            {
                animator.enabled = false;
                _animatorTimer = .0f;
                onAnimator = true;
                gfxAnimation.CrossFade(anim.name, .3f);
            }

            // timer is set to the length of the face clip that was chosen.
            timer = anim.length;
            // A region that has taken more than three hits plays the hard-hit sounds.
            if (ha.damage_cnt > 3)
            {
                sfx = sfx_hardhit[Random.Range(0, sfx_hardhit.Length)];
            }
            else
            {
                sfx = sfx_hit[Random.Range(0, sfx_hit.Length)];
            }
        }
        else
        {
            sfx = sfx_miss[Random.Range(0, sfx_miss.Length)];
        }
        Camera.main.GetComponent<AudioSource>().PlayOneShot(sfx);
    }

    public Animation gfxAnimation;
    private AudioSource currentAudioSource;
    private MainPlayController mpContrl;
    public Animator animator;
    private bool onAnimator;
    private float _animatorTimer;
    [Header("Everyplay")]
    private Image everyplayRecBtn;
    public GameObject everyplayRecordButton;

    public Sprite readyToRecordSprite;
    public Sprite recordingSprite;
    public Image shareGalleryButtonImg;
    public Sprite galleryShareSprite;
    public Sprite galleryDisabledShareSprite;

    /// <summary>
    /// Makes the record button blink. PingPong over duration 1 moves alpha from 0 to 1 and back
    /// every 2 seconds. At Time.time 1.5, PingPong gives 0.5, so alpha is 0.5.
    /// </summary>
    private Color LerpAlpha()
    {
        alphaColor = everyplayRecBtn.color;
        lerp = Mathf.PingPong(Time.time, duration) / duration;
        alphaColor.a = Mathf.Lerp(0f, 1.0f, lerp);
        return alphaColor;
    }

    /// <summary>
    /// Coroutine for leaving the scene. It narrows the camera's view so almost nothing is drawn,
    /// lets two frames pass, then frees the previous ImageLoader texture and object. After that it
    /// unloads unused assets, runs the garbage collector and loads the scene with a loading
    /// overlay.
    /// </summary>
    private IEnumerator coGoBack(string lvl)
    {
        Camera.main.farClipPlane = Camera.main.nearClipPlane + 0.01f;

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        if (ImageLoader.prev_loader != null)
        {
            Destroy(ImageLoader.prev_loader.texture);
            ImageLoader.prev_loader.texture = null;
            DestroyImmediate(ImageLoader.prev_loader.gameObject);
        }
        ImageLoader.prev_loader = null;

        Resources.UnloadUnusedAssets();
        System.GC.Collect();

        StartCoroutine(LoadingScreen(SceneManager.LoadSceneAsync(lvl)));
    }

    /// <summary>
    /// Recording is stopped first so it does not keep running when the scene changes.
    /// </summary>
    public void GoBack()
    {
        if (Everyplay.IsRecording())
        {
            Everyplay.StopRecording();
        }
        StartCoroutine(coGoBack("getimage"));
    }

    public void OpenMusicPopup()
    {
        Control.PlayClick();

        resetpops();
        popup_music_list.SetActive(true);
        selectCurrentMusicButton();
    }

    /// <summary>
    /// Offers a random song whose "bought_music_" flag is 0 and starts playing it right away. If
    /// every song is owned, the full music list opens instead.
    /// </summary>
    private void OpenRandomMusicPopup()
    {
        List<int> notBoughtMusics = new List<int>();
        for (int i = 0; i < musicNamesArray.Length; i++)
        {
            if (PlayerPrefs.GetInt("bought_music_" + i) == 0)
            {
                notBoughtMusics.Add(i);
            }
        }

        if (notBoughtMusics.Count > 0)
        {
            Control.PlayClick();

            random_selected_music_idx = notBoughtMusics[Random.Range(0, notBoughtMusics.Count)];
            popup_random_song.SetActive(true);
            randrom_song_text.text = musicNamesArray[random_selected_music_idx];

            SelectRandomMusic();
        }
        else
        {
            OpenMusicPopup();
        }
    }

    /// <summary>
    /// Controller playback is stopped before the preview plays on this object's AudioSource, so
    /// only one plays at a time. musicIdx must be a valid index into mpContrl.audioClips and
    /// music_buttons.
    /// </summary>
    public void SelectMusic(int musicIdx)
    {
        Control.PlayClick();

        selected_music_idx = musicIdx;

        mpContrl.StopPlay();
        currentAudioSource.clip = mpContrl.audioClips[selected_music_idx];
        currentAudioSource.Play();

        selectCurrentMusicButton();
    }

    public void SelectRandomMusic()
    {
        Control.PlayClick();

        currentAudioSource.clip = mpContrl.audioClips[random_selected_music_idx];
        currentAudioSource.Play();
        mpContrl.StopPlay();
    }

    /// <summary>
    /// ModLols with a negative amount reports whether the charge succeeded. If it did, the song is
    /// marked owned, becomes the selected song and plays with the animation. If it did not, the
    /// shop opens.
    /// </summary>
    public void BuyRandomMusic()
    {
        if (ShopManager.Instance.ModLols(-Constants.LOLS_FOR_SOUND_DISC))
        {

            selected_music_idx = random_selected_music_idx;
            PlayerPrefs.SetInt("bought_music_" + selected_music_idx, 1);
            PlayerPrefs.Save();

            PlayAnimationWithCurrentMusic();
        }
        else
        {
            OpenShop();
        }
    }

    public void PlayAnimationWithCurrentMusic()
    {
        mpContrl.PlaySelectedMusicAndAnimationWithIdx(selected_music_idx);
    }

    public void ReplayAnim()
    {
        Control.PlayClick();
        mpContrl.StartPlay();
    }

    public void OpenNoSoundPopup()
    {
        Control.PlayClick();
        popup_no_sound.SetActive(true);
    }


    public void RestartApp()
    {
        Control.PlayClick();
        if (Everyplay.IsRecording())
        {
            Everyplay.StopRecording();
        }
        Application.Quit();
    }

    /// <summary>
    /// Stores which free item was requested, then shows a rewarded ad.
    /// </summary>
    public void FreeStartStuff(int stuff)
    {
        keyboard = null;
        free_stuff = stuff;
        resetpops();
        WatchAds();
    }

    /// <summary>
    /// Opening the tab that is already open does nothing. Otherwise all tabs are reset, the chosen
    /// one opens with its button highlighted, and its price labels and selection are refreshed.
    /// </summary>
    public void SelectCrazyStuffPopup(int popupIdx)
    {
        if (crazy_popups[popupIdx].activeInHierarchy) return;

        resetCrazyPops();


        crazy_popups[popupIdx].SetActive(true);
        crazy_popups_btns_imgs[popupIdx].color = selectedColor;


        processSelectedStuff();
    }

    /// <summary>
    /// Works on whichever cosmetic tab is open. An unbought item is charged; if the charge
    /// succeeds, it is marked bought, saved, and the method calls itself again, and this time it
    /// goes to the select branch. If the charge fails, the shop opens. Selecting stores the index;
    /// only mouth and ear items are also sent to the controller.
    /// </summary>
    public void SelectOrBuyCrazyStuff(int stuffIdx)
    {
        if (crazy_popups[0].activeInHierarchy)
        {
            // For example, mouth stuffIdx 3 checks mouths[2] and costs mouth_prices[2] = 50.
            // stuffIdx 0 is free and is always selected directly.
            if (stuffIdx > 0 && !mouths[stuffIdx - 1])
            {
                if (ShopManager.Instance.ModLols(-mouth_prices[stuffIdx - 1]))
                {
                    mouths[stuffIdx - 1] = true;
                    saveShopBoughtItems();

                    SelectOrBuyCrazyStuff(stuffIdx);
                }
                else
                {
                    OpenShop();
                }
            }
            else
            {
                mouth_idx = stuffIdx;
                PlayerPrefs.SetInt("mouth_stuff_idx", stuffIdx);
                mpContrl.SelectMouthStuff(stuffIdx);
            }
        }
        else if (crazy_popups[1].activeInHierarchy)
        {
            if (stuffIdx > 0 && !hairs[stuffIdx - 1])
            {
                if (ShopManager.Instance.ModLols(-hairs_prices[stuffIdx - 1]))
                {
                    hairs[stuffIdx - 1] = true;
                    saveShopBoughtItems();

                    SelectOrBuyCrazyStuff(stuffIdx);
                }
                else
                {
                    OpenShop();
                }
            }
            else
            {
                hair_idx = stuffIdx;
                PlayerPrefs.SetInt("hairs_stuff_idx", stuffIdx);
            }
        }
        else if (crazy_popups[2].activeInHierarchy)
        {
            if (stuffIdx > 0 && !ears[stuffIdx - 1])
            {
                if (ShopManager.Instance.ModLols(-ears_prices[stuffIdx - 1]))
                {
                    ears[stuffIdx - 1] = true;
                    saveShopBoughtItems();

                    SelectOrBuyCrazyStuff(stuffIdx);
                }
                else
                {
                    OpenShop();
                }
            }
            else
            {
                ear_idx = stuffIdx;
                PlayerPrefs.SetInt("ears_stuff_idx", stuffIdx);
                mpContrl.SelectEarStuff(stuffIdx);
            }
        }
        else if (crazy_popups[3].activeInHierarchy)
        {
            // Noses shift by two, so stuffIdx 0 and 1 are free. For example, stuffIdx 2 costs
            // noses_prices[0] = 50.
            if (stuffIdx > 1 && !noses[stuffIdx - 2])
            {

                if (ShopManager.Instance.ModLols(-noses_prices[stuffIdx - 2]))
                {
                    noses[stuffIdx - 2] = true;
                    saveShopBoughtItems();

                    SelectOrBuyCrazyStuff(stuffIdx);
                }
                else
                {
                    OpenShop();
                }
            }
            else
            {
                nose_idx = stuffIdx;
                PlayerPrefs.SetInt("nose_stuff_idx", stuffIdx);
            }
        }


        processSelectedStuff();
    }

    /// <summary>
    /// Only checks that the player can pay Constants.LOLS_FOR_ADS before opening the keyboard. The
    /// actual charge happens in CheckKeyboardTyped once the text is confirmed.
    /// </summary>
    public void BuyStampText()
    {
        if (ShopManager.Instance.lols < Constants.LOLS_FOR_ADS)
        {
            OpenShop();
        }
        else
        {
            keyboard = TouchScreenKeyboard.Open(currStampText);
            mpContrl.StopPlay();
        }
    }

    /// <summary>
    /// Opens the share menu and shows the extras panel. If a recording is running, it is stopped;
    /// otherwise the popup chain moves one step.
    /// </summary>
    public void StampPut()
    {
        if (!btn_share.open)
            btn_share.Toggle();
        extras_panel.SetActive(true);

        if (isRec)
        {
            OnRecordButtonPress();
        }
        else
        {
            OpenPopup();
        }
    }

    private bool isFreeText = false;

    /// <summary>
    /// Polled from Update. When the keyboard is done, empty input or the current text is ignored.
    /// Otherwise the text is wrapped and, if it changed, charged and saved. If the charge fails,
    /// the stamp stays as it was. The keyboard is then cleared so the input is handled only once.
    /// </summary>
    private void CheckKeyboardTyped()
    {
        if (keyboard != null && keyboard.done)
        {
            string inputText = keyboard.text.Trim();
            if (!string.IsNullOrEmpty(inputText) && !currStampText.Trim().Equals(inputText))
            {
                putStampText = ProcessText(inputText);

                if (!putStampText.Equals(currStampText))
                {
                    if (ShopManager.Instance.ModLols(-Constants.LOLS_FOR_ADS))
                    {
                        stampTextMesh.text = putStampText;
                        currStampText = putStampText;
                        PlayerPrefs.SetString("currStampText", currStampText);
                        PlayerPrefs.Save();
                    }
                }
            }

            if (isFreeText)
            {
                isFreeText = false;
                mpContrl.StartPlay();
            }

            keyboard = null;
        }
    }

    /// <summary>
    /// Owned songs get selectedColor and unowned ones unboughtColor. Then the current song is set
    /// to white over that. music_buttons_texts must be at least as long as music_buttons.
    /// </summary>
    private void selectCurrentMusicButton()
    {
        for (int i = 0; i < music_buttons.Length; i++)
        {
            if (PlayerPrefs.GetInt("bought_music_" + i) == 1)
            {
                music_buttons[i].color = selectedColor;
                music_buttons_texts[i].color = selectedColor;
            }
            else
            {
                music_buttons[i].color = unboughtColor;
                music_buttons_texts[i].color = unboughtColor;
            }
        }

        music_buttons[selected_music_idx].color = Color.white;
        music_buttons_texts[selected_music_idx].color = Color.white;
    }

    /// <summary>
    /// Updates the first open cosmetic tab. Buttons named btn_1 and up (btn_2 and up for noses)
    /// show a price label only for unbought items. The child of Content at position selectedIdx is
    /// tinted, and every other child is made transparent. This needs Content's children to be in
    /// the same order as the item indices.
    /// </summary>
    private void processSelectedStuff()
    {
        int selectedIdx = -1;
        int[] prices = new int[0];
        bool[] boughts = new bool[0];

        for (int i = 0; i < crazy_popups.Length; i++)
        {
            if (crazy_popups[i].activeInHierarchy)
            {
                if (i == 0)
                {
                    selectedIdx = mouth_idx;
                    prices = mouth_prices;
                    boughts = mouths;
                }
                else
                if (i == 1)
                {
                    selectedIdx = hair_idx;
                    prices = hairs_prices;
                    boughts = hairs;
                }
                else
                if (i == 2)
                {
                    selectedIdx = ear_idx;
                    prices = ears_prices;
                    boughts = ears;
                }
                else
                if (i == 3)
                {
                    selectedIdx = nose_idx;
                    prices = noses_prices;
                    boughts = noses;
                }

                // Depends on the tab having a child path "Scroll View/Viewport/Content".
                Transform stuffContent = crazy_popups[i].transform.FindChild("Scroll View").FindChild("Viewport").FindChild("Content");
                for (int k = 0; k < prices.Length; k++)
                {
                    int idx = k + 1;
                    if (i == 3)
                    {
                        idx = k + 2;
                    }
                    GameObject priceLol = stuffContent.FindChild("btn_" + idx).FindChild("price_lol").gameObject;
                    if (boughts[k])
                    {
                        priceLol.SetActive(false);
                    }
                    else
                    {
                        priceLol.SetActive(true);
                        priceLol.GetComponentInChildren<Text>().text = prices[k] + "";
                    }
                }

                for (int k = 0; k < stuffContent.childCount; k++)
                {
                    if (selectedIdx == k)
                    {
                        stuffContent.GetChild(k).GetComponent<Image>().color = selectedColor;
                    }
                    else
                    {
                        stuffContent.GetChild(k).GetComponent<Image>().color = new Color(1, 1, 1, 0);
                    }
                }

                break;
            }
        }
    }

    /// <summary>
    /// Bought flags that run parallel to the price tables; index k matches price k.
    /// </summary>
    private bool[] mouths;
    private bool[] hairs;
    private bool[] ears;
    private bool[] noses;

    /// <summary>
    /// Each bought flag is read from a key such as "mouth_0" or "nose_10". A missing key reads as
    /// 0, which means not bought. The loop bound of 20 covers the longest table, which is the 11
    /// nose prices.
    /// </summary>
    private void readShopBoughtItems()
    {
        mouths = new bool[mouth_prices.Length];
        hairs = new bool[hairs_prices.Length];
        ears = new bool[ears_prices.Length];
        noses = new bool[noses_prices.Length];

        for (int i = 0; i < 20; i++)
        {
            if (i < mouths.Length)
            {
                mouths[i] = PlayerPrefs.GetInt("mouth_" + i) == 1;
            }
            if (i < ears.Length)
            {
                ears[i] = PlayerPrefs.GetInt("ear_" + i) == 1;
            }
            if (i < hairs.Length)
            {
                hairs[i] = PlayerPrefs.GetInt("hair_" + i) == 1;
            }
            if (i < noses.Length)
            {
                noses[i] = PlayerPrefs.GetInt("nose_" + i) == 1;
            }
        }
    }

    /// <summary>
    /// Writes every flag back with the same keys and then saves PlayerPrefs once.
    /// </summary>
    private void saveShopBoughtItems()
    {
        for (int i = 0; i < 20; i++)
        {
            if (i < mouths.Length)
            {
                PlayerPrefs.SetInt("mouth_" + i, mouths[i] ? 1 : 0);
            }
            if (i < ears.Length)
            {
                PlayerPrefs.SetInt("ear_" + i, ears[i] ? 1 : 0);
            }
            if (i < hairs.Length)
            {
                PlayerPrefs.SetInt("hair_" + i, hairs[i] ? 1 : 0);
            }
            if (i < noses.Length)
            {
                PlayerPrefs.SetInt("nose_" + i, noses[i] ? 1 : 0);
            }
        }

        PlayerPrefs.Save();
    }

    private GameObject shop_from;
    /// <summary>
    /// Wraps the stamp text to lines of 16 characters. maxLen is the end position of the current
    /// line, 16 past its start, not a width.
    /// </summary>
    private string ProcessText(string txtToProcess)
    {
        string result = string.Empty;
        string[] sentenceWords = txtToProcess.Split(' ');
        int maxLen = 16;
        int lineCounter = 1;
        // A first word longer than 16 characters goes on line one, cut to 16. If it has 32 or more
        // characters, the next 16 become line two and nothing else is added. Otherwise, following
        // words fill a second line that ends 16 characters past the newline.
        if (sentenceWords[0].Length > 16)
        {
            result = sentenceWords[0].Substring(0, 16) + "\n";
            if (sentenceWords[0].Length >= 32)
            {
                result += sentenceWords[0].Substring(16, 16);
            }
            else
            {
                if (sentenceWords.Length > 1)
                {
                    maxLen += result.Length;
                    for (int i = 1; i < sentenceWords.Length; i++)
                    {
                        if (result.Length + sentenceWords[i].Length <= maxLen)
                        {
                            result += sentenceWords[i];
                            if (result.Length + 1 < maxLen)
                            {
                                result += " ";
                            }
                            else
                            {
                                break;
                            }
                        }
                        else
                        {
                            if ((maxLen - result.Length) > 1)
                            {
                                if (!result.EndsWith(" "))
                                {
                                    result += " ";
                                }
                                result += sentenceWords[i].Substring(0, maxLen - result.Length);
                            }
                            break;
                        }
                    }
                }
            }
        }
        else
        {
            // Words are filled in with a space between them, and a new line starts when a word
            // does not fit, up to three lines. For "hello world this is fun", the result is "hello
            // world this" and then "is fun ". A word too long for the new line is cut to fill what
            // is left, if more than one character remains, and the text ends there.
            for (int i = 0; i < sentenceWords.Length; i++)
            {
                if (result.Length + sentenceWords[i].Length <= maxLen)
                {
                    result += sentenceWords[i];
                    if (result.Length + 1 < maxLen)
                    {
                        result += " ";
                    }
                }
                else
                {
                    if (lineCounter == 3)
                    {
                        break;
                    }
                    lineCounter++;
                    result = result.Trim() + "\n";
                    maxLen = result.Length + 16;
                    if (result.Length + sentenceWords[i].Length <= maxLen)
                    {
                        if ((sentenceWords[i].Length + result.Length) == maxLen)
                        {
                            result += sentenceWords[i];
                        }
                        else
                        {
                            result += sentenceWords[i] + " ";
                        }
                    }
                    else
                    {
                        if ((maxLen - result.Length) > 1)
                        {
                            if (!result.EndsWith(" "))
                            {
                                result += " ";
                            }
                            result += sentenceWords[i].Substring(0, maxLen - result.Length);
                        }
                        break;
                    }
                }
            }
        }
        return result;
    }
    #endregion Public functions

    #region Coroutines

    /// <summary>
    /// Shows the processing overlay until the scene load finishes. The overlay is checked again
    /// afterwards because a destroyed Unity object compares equal to null.
    /// </summary>
    private IEnumerator LoadingScreen(AsyncOperation loadOperation)
    {
        PhotoLoader.isNeedPhotoLoader = false;
        PhotoLoader.Instance.Processing.SetActive(true);
        while (!loadOperation.isDone)
        {
            yield return 0;
        }
        if (PhotoLoader.Instance.Processing != null)
        {
            PhotoLoader.Instance.Processing.SetActive(false);
        }
    }

    #endregion Coroutines
    #region EVERYPLAY

    /// <summary>
    /// isRec is true from when recording starts until RecordingStoppedDelegate runs. While it is
    /// true, Update blinks the button and counts recTimer toward the 40-second limit.
    /// </summary>
    private bool isRec;
    private float recTimer;
    public GameObject extras_panel;
    public Sprite saveSprite;
    public Sprite shopSprite;
    public Button saveBtn;

    /// <summary>
    /// Starts or stops recording depending on Everyplay's own state. Starting resets the timer and
    /// tags the video with metadata, and the player's current currency goes in as the score.
    /// </summary>
    public void OnRecordButtonPress()
    {
        if (Everyplay.IsRecording())
        {
            everyplayRecBtn.sprite = readyToRecordSprite;
            Everyplay.StopRecording();
        }
        else
        {
            everyplayRecBtn.sprite = recordingSprite;
            Everyplay.StartRecording();
            isRec = true;
            recTimer = 0f;

            Everyplay.SetMetadata("gamename", "OLD FACE TALKING IOS/ANDROID : FACESTUDIO.EXAMPLE");
            Everyplay.SetMetadata("level", "OLD FACE TALKING");
            Everyplay.SetMetadata("level_name", "OLD FACE TALKING IOS/ANDROID : FACESTUDIO.EXAMPLE");
            Everyplay.SetMetadata("score", ShopManager.Instance.lols);
        }
    }

    /// <summary>
    /// Shows the record button if recording is supported. Devices with less than 700 MB of system
    /// memory use Everyplay's low-memory mode at 20 FPS; the rest record at 25 FPS.
    /// </summary>
    public void OnReadyForRecording(bool enabled)
    {
        // Enable the record button based on support

        if (enabled)
        {
            everyplayRecordButton.SetActive(true);

            if (SystemInfo.systemMemorySize < 700)
            {
                Everyplay.SetLowMemoryDevice(true);
                Everyplay.SetTargetFPS(20);
            }
            else
            {
                Everyplay.SetTargetFPS(25);
            }
        }
    }

    public void RecordingStartedDelegate()
    {
        Debug.Log("Recording was started");
    }

    /// <summary>
    /// Runs when Everyplay reports that recording stopped. It ends the blinking, restores the
    /// button color, stops playback and shows the video share popup.
    /// </summary>
    public void RecordingStoppedDelegate()
    {
        isRec = false;
        everyplayRecBtn.color = startColor;
        resetpops();
        popup_video_share.SetActive(true);
        mpContrl.StopPlay();
        extras_panel.SetActive(true);
    }

    /// <summary>
    /// Looks for the recording in the cache directory, which is persistentDataPath with "files"
    /// replaced by "cache". It takes the first subfolder whose name contains "sessions", then that
    /// folder's first subfolder. It returns the first .mp4 there whose name contains "screen", or
    /// null.
    /// </summary>
    private string GetVideoFilePath()
    {
        string sessionsDir = string.Empty;
        string[] dirs = Directory.GetDirectories(Application.persistentDataPath.Replace("files", "cache"));
        foreach (string dir in dirs)
        {
            if (dir.ToLower().Contains("sessions"))
            {
                sessionsDir = dir;
                break;
            }
        }

        dirs = Directory.GetDirectories(sessionsDir);
        if (dirs != null && dirs.Length > 0)
        {
            dirs = Directory.GetFiles(dirs[0], "*.mp4");
            foreach (string file in dirs)
            {
                if (file.ToLower().Contains("screen"))
                {
                    return file;
                }
            }
        }
        return null;
    }

    private string GetiOSEveryplayPath(string searchPath)
    {
        string[] files = Directory.GetFiles(searchPath, "*.mp4", SearchOption.AllDirectories);

        //Linq ограничен в платформе iOS. Для того чтобы могла работать сортировка останавливаемся на расширении функции List
        List<string> fileList = files.ToList<string>();

        // Oldest files come first, and a null path sorts after a non-null one. So the oldest
        // matching "screen" file is returned, or an empty string if there is none.
        fileList.Sort(
            (first, second) =>
            {
                if (first != null && second != null)
                {
                    FileInfo f1 = new FileInfo(first);
                    FileInfo f2 = new FileInfo(second);
                    return f1.LastWriteTime.CompareTo(f2.LastWriteTime);
                }
                else
                {
                    return first == null && second == null ? 0 : (first != null ? -1 : 1);
                }
            }
            );

        foreach (string file in fileList)
        {
            if (file.ToLower().Contains("screen"))
            {
                return file;
            }
        }

        return string.Empty;
    }

    public void ReplayRecordedVideo()
    {
        Control.PlayClick();
        string filePath = GetVideoFilePath();
        if (string.IsNullOrEmpty(filePath))
        {
            return;
        }
        // CancelOnInput lets a tap close the player.
        Handheld.PlayFullScreenMovie(filePath, Color.black, FullScreenMovieControlMode.CancelOnInput);
    }

    /// <summary>
    /// Only works when the purchase flag is set; without it, the shop opens. The recording is
    /// copied into a LiveMusicFace folder under the part of its path before the "Android" segment,
    /// which is then added to the gallery.
    /// </summary>
    public void SaveIntoMobileGallery()
    {
        if (PlayerPrefs.GetInt(GooglePaymentManager.ANDROID_VIP_VERSION) == 0)
        {
            OpenShop();
            return;
        }

        Control.PlayClick();
        string filePath = GetVideoFilePath();
        if (string.IsNullOrEmpty(filePath))
        {
            return;
        }
        System.DateTime now = System.DateTime.Now;
        // For example, "/storage/emulated/0/Android/data/x/cache/..." stops at "Android" and gives
        // "/storage/emulated/0/".
        string[] pathParts = filePath.Split('/');
        string outputDirPath = "/";
        for (int i = 0; i < pathParts.Length; i++)
        {
            if (string.IsNullOrEmpty(pathParts[i]))
            {
                continue;
            }
            if ("android".Equals(pathParts[i].ToLower()))
            {
                break;
            }
            outputDirPath = outputDirPath + pathParts[i] + "/";
        }
        outputDirPath = outputDirPath + "LiveMusicFace";
        // Numbers are not zero-padded. Day 45 at 13:05:09 gives "liveMusicFace_45_13_5_9.mp4".
        string outputFilePath = outputDirPath + "/liveMusicFace_" + now.DayOfYear + "_" + now.Hour + "_" + now.Minute + "_" + now.Second + ".mp4";
        bool createDirFailed = false;

        try
        {
            // A file already at the folder path is deleted so the folder can be created there.
            FileInfo newFile = new FileInfo(outputDirPath);
            if (newFile.Exists)
            {
                newFile.Delete();
            }
            if (!Directory.Exists(outputDirPath))
            {
                Directory.CreateDirectory(outputDirPath);
            }
        }
        catch (System.Exception ex)
        {
            Debug.Log("!! EXCEPTION = " + ex.Message);
            createDirFailed = true;
        }

        if (!createDirFailed)
        {
            // The true argument lets the copy overwrite a file with the same name saved in the
            // same second.
            File.Copy(filePath, outputFilePath, true);

            VideoEncoder.UpdateGallery(outputFilePath);

            btn_share.popup_error.text = "Save to gallery : SUCCESSFULL !";
            btn_share.popup_error.gameObject.SetActive(true);
        }
    }

    public void ShareWithEveryplay()
    {
        Control.PlayClick();
        Everyplay.ShowSharingModal();
    }

    /// <summary>
    /// Both callbacks report the gallery save result in the share menu's error text.
    /// </summary>
    public void OnSaveSuccessDelegate(string videoPath)
    {
        btn_share.popup_error.text = "Save to gallery : SUCCESSFULL !";
        btn_share.popup_error.gameObject.SetActive(true);
    }
    public void OnSaveFailedDelegate(string error)
    {
        btn_share.popup_error.text = "Error save to gallery!\n" + error;
        btn_share.popup_error.gameObject.SetActive(true);
    }
    #endregion
}

using UnityEngine;
using GoogleMobileAds.Api;

public class ShowAdmob : MonoBehaviour
{
    public static bool showad = false, hide = false, refreshad = false;

    private const string MY_AD_UNIT_ID = "YOUR_ADMOB_BANNER_UNIT_ID";
    private const string INTERSTITIAL_ID = "YOUR_ADMOB_INTERSTITIAL_UNIT_ID";

    public static ShowAdmob instance;

    [HideInInspector]
    public bool IsInterstitialAdReady = false, IsInterstitialOpened = false;

    bool prev_showad = false;
    bool isBannerVisible = false;

    BannerView banner1;
    InterstitialAd interstitial;
    float interstitialTimer = 5; //delay in sec

    /// <summary>
    /// Ensures that only a single instance exists. 
    /// </summary>
    void Awake()
    {
        // Only the first instance survives scene loads, and later copies destroy themselves, so
        // the static flags drive one banner.
        if (instance != null)
        { //master script was already created 
            Destroy(gameObject);
            print("ShowAd: destroy duplicated");
            return;
        }
        else
        { //create master script
            DontDestroyOnLoad(gameObject);
            instance = this;
        }
    }

    /// <summary>
    /// Hides the Ad Immediately
    /// </summary>
    public void HideASAP()
    {
        // Sets hide so Update keeps the banner down, and also hides it now instead of on the next
        // frame.
        hide = true;
        if (banner1 != null)
        {
            banner1.Hide();
        }
    }

    /// <summary>
    /// Starts the interstitial ad.
    /// </summary>
    public void StartInterstitialAd()
    {
        // The banner is hidden before the interstitial covers the screen; the opening handler
        // clears hide again.
        hide = true;
        if (interstitial != null)
        {
            interstitial.Show();
        }
    }

    void Start()
    {
        // The banner loads hidden, and HandleOnAdLoaded shows it only if showad is true at that
        // moment.
        banner1 = new BannerView(MY_AD_UNIT_ID, AdSize.Banner, AdPosition.Top);

        // Called when an ad request has successfully loaded.
        banner1.OnAdLoaded += this.HandleOnAdLoaded;
        // Called when an ad request failed to load.
        banner1.OnAdFailedToLoad += this.HandleOnAdFailedToLoad;

        // Create an empty ad request.
        AdRequest request = new AdRequest.Builder().Build();

        // Load the banner with the request.
        banner1.LoadAd(request);
        banner1.Hide();

        //interstitial
        this.CreateInterstitial();

        prev_showad = false;
        // showad starts true while prev_showad is false, so the first Update shows the banner.
        showad = true;
        hide = false;
    }

    private void CreateInterstitial()
    {
        // The old interstitial is destroyed before a new one replaces it.
        if (interstitial != null)
        {
            interstitial.Destroy();
        }

        interstitial = new InterstitialAd(INTERSTITIAL_ID);

        // Called when an ad request has successfully loaded.
        interstitial.OnAdLoaded += Interstitial_OnAdLoaded;
        // Called when an ad is shown.
        interstitial.OnAdOpening += Interstitial_OnAdOpening;
        // Create an empty ad request.
        AdRequest request = new AdRequest.Builder().Build();
        // Load the interstitial with the request.
        interstitial.LoadAd(request);
    }

    private void Interstitial_OnAdLoaded(object sender, System.EventArgs e)
    {
        IsInterstitialAdReady = true;
    }

    /// <summary>
    /// Check if the Banner is visible on screen. 
    /// In case of Interstitial banner should be hidden and visible false as it will be covered by Ad Screen
    /// </summary>
    /// <returns></returns>
    public bool isAdOnScreen()
    {
        return isBannerVisible;
    }


    /// <summary>
    /// Clears the ready flag once the interstitial opens and lets the banner show again
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Interstitial_OnAdOpening(object sender, System.EventArgs e)
    {
        IsInterstitialAdReady = false;
        IsInterstitialOpened = true;

        hide = false; //show banner again
               
    }

    /// <summary>
    /// Keeps the banner visibility in sync with the hide flag
    /// and reloads the interstitial when none is ready.
    /// </summary>
    void Update()
    {
        showad = !hide;

        interstitialTimer -= Time.deltaTime;
        // The first reload comes after 5 seconds, then one every 15 seconds while none is ready;
        // opening an ad clears the ready flag, so a shown ad gets replaced.
        if (!IsInterstitialAdReady && interstitialTimer <= 0)
        {
            interstitialTimer = 15f;
            CreateInterstitial();
        }

        // Forces a resync when the banner is visible but should be hidden, so the hide branch
        // below runs even if prev_showad already matches.
        if (isBannerVisible == true && showad == false) prev_showad = true;

        if (prev_showad != showad)
        {
            prev_showad = showad;
            print("ShowAd: switchto: " + showad);
            if (showad)
            {
                banner1.Show();
                isBannerVisible = true;
            }
            else
            {
                banner1.Hide();
                isBannerVisible = false;
            }
        }

        // Refresh requests wait until the banner is allowed to show.
        if (refreshad && showad)
        {
            refreshad = false;
            RefreshBanner();
        }
    }

    public void HandleOnAdLoaded(object sender, System.EventArgs args)
    {
        print("Loaded!\n");

        if (showad)
        {
            banner1.Show();
            isBannerVisible = true;
        }
        else
        {
            banner1.Hide();
            isBannerVisible = false;
        }
    }

    public void HandleOnAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        // Any failed load replaces the banner with a new request right away.
        RefreshBanner();
    }

    /// <summary>
    /// Destroys the current banner before making a new one with the same unit, size and top
    /// position.
    /// </summary>
    void RefreshBanner()
    {
        if (banner1 != null)
        {
            banner1.Destroy();
        }
        isBannerVisible = false;
        banner1 = new BannerView(MY_AD_UNIT_ID, AdSize.Banner, AdPosition.Top);
        banner1.OnAdLoaded += this.HandleOnAdLoaded;
        banner1.OnAdFailedToLoad += this.HandleOnAdFailedToLoad;
        AdRequest request = new AdRequest.Builder().Build();
        banner1.LoadAd(request);
    }
}

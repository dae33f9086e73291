// Stand-in for the ad services: Google Mobile Ads (GoogleMobileAds.Api: BannerView, InterstitialAd,
// AdRequest) and Unity Ads (UnityEngine.Advertisements). Plain services: a load answers on the next
// frame (loaded, or failed when the device has no internet), Show/Hide/Destroy are kept as state,
// and a Unity ad that is shown finishes on the next frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize();
    }

    public enum AdPosition
    {
        Top,
        Bottom
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class BannerView
    {
        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        public bool IsLoaded { get; private set; }
        // A banner is shown on the screen as soon as it is created, until Hide is called.
        public bool IsShown { get; private set; } = true;
        public bool IsDestroyed { get; private set; }

        public BannerView(string adUnitId, AdSize adSize, AdPosition position)
        {
        }

        public void LoadAd(AdRequest request)
        {
            PlayerLoop.NextFrame(() =>
            {
                if (IsDestroyed)
                    return;
                if (!Device.InternetReachable)
                {
                    OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "Network Error" });
                    return;
                }
                IsLoaded = true;
                OnAdLoaded?.Invoke(this, EventArgs.Empty);
            });
        }

        public void Show()
        {
            IsShown = true;
        }

        public void Hide()
        {
            IsShown = false;
        }

        public void Destroy()
        {
            IsDestroyed = true;
            IsShown = false;
        }
    }

    public class InterstitialAd
    {
        public event EventHandler<EventArgs> OnAdLoaded;
        // Raised when the ad covers the screen; closing it is the user's act, which never happens here.
        public event EventHandler<EventArgs> OnAdOpening;

        public bool IsShowing { get; private set; }
        public bool IsDestroyed { get; private set; }
        bool loaded;

        public InterstitialAd(string adUnitId)
        {
        }

        public void LoadAd(AdRequest request)
        {
            PlayerLoop.NextFrame(() =>
            {
                if (IsDestroyed || !Device.InternetReachable)
                    return;
                loaded = true;
                OnAdLoaded?.Invoke(this, EventArgs.Empty);
            });
        }

        public void Show()
        {
            if (!loaded || IsDestroyed)
                return;
            loaded = false;
            IsShowing = true;
            OnAdOpening?.Invoke(this, EventArgs.Empty);
        }

        public void Destroy()
        {
            IsDestroyed = true;
            loaded = false;
        }
    }
}

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        public static bool isInitialized { get; private set; }
        public static bool isShowing { get; private set; }
        // Placements shown so far, in order.
        public static readonly List<string> ShownPlacements = new List<string>();

        public static void Initialize(string appId)
        {
            isInitialized = true;
        }

        public static bool IsReady(string placementId)
        {
            return isInitialized && !isShowing && Device.InternetReachable;
        }

        public static void Show(string placementId, ShowOptions showOptions)
        {
            bool ready = IsReady(placementId);
            if (ready)
            {
                isShowing = true;
                ShownPlacements.Add(placementId);
            }
            PlayerLoop.NextFrame(() =>
            {
                isShowing = false;
                showOptions?.resultCallback?.Invoke(ready ? ShowResult.Finished : ShowResult.Failed);
            });
        }
    }
}

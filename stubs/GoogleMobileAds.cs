// Stand-in for the Google Mobile Ads plugin: no ad network is reached. An ad loads while
// Application.internetReachability is not NotReachable, and Show plays a loaded ad at once.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        public static void Initialize(string appId) => Console.WriteLine("MobileAds initialised for " + appId);
    }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public class Reward : EventArgs
    {
    }

    // What the video and the interstitial share: loading, the events, and closing.
    public class FullScreenAd
    {
        public event EventHandler<EventArgs> OnAdLoaded, OnAdOpening, OnAdClosed;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        // The stand-in never leaves the application.
        public event EventHandler<EventArgs> OnAdLeavingApplication { add { } remove { } }
        protected bool loaded;

        protected void Load()
        {
            // Loading finishes inside this call and depends only on reachability, unlike the real
            // plugin, which loads over the network and raises these events later.
            loaded = Application.internetReachability != NetworkReachability.NotReachable;
            if (loaded)
                OnAdLoaded?.Invoke(this, EventArgs.Empty);
            else
                OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "Network error" });
        }

        public bool IsLoaded() => loaded;

        protected void Open() => OnAdOpening?.Invoke(this, EventArgs.Empty);

        protected void Close()
        {
            loaded = false;
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class RewardBasedVideoAd : FullScreenAd
    {
        public static RewardBasedVideoAd Instance { get; } = new RewardBasedVideoAd();
        public event EventHandler<EventArgs> OnAdStarted;
        public event EventHandler<Reward> OnAdRewarded;

        public void LoadAd(AdRequest request, string adUnitId) => Load();

        public void Show()
        {
            if (!loaded)
                return;
            Open();
            OnAdStarted?.Invoke(this, EventArgs.Empty);
            // The reward and the close come before Show returns, not after the user has watched.
            OnAdRewarded?.Invoke(this, new Reward());
            Close();
        }
    }

    public class InterstitialAd : FullScreenAd
    {
        public InterstitialAd(string adUnitId)
        {
        }

        public void LoadAd(AdRequest request) => Load();

        public void Show()
        {
            if (!loaded)
                return;
            Open();
            Close();
        }

        public void Destroy() => loaded = false;
    }
}

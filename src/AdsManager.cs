/*
 * Shows AdMob rewarded videos and interstitials for the Controller on the same GameObject, and
 * applies the revive that a rewarded video grants. Start initializes the SDK, subscribes handlers
 * on the shared rewarded-video instance and requests one ad of each kind. Controller calls
 * ShowResume from the revive screen and ShowInter on death. The reward handler restores the run
 * through Controller's fields and screens, and keeps the ball's collider a trigger for 5 seconds
 * through triggerEndTime and ReviveCollider.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GoogleMobileAds.Api;
using UnityEngine.UI;

public class AdsManager : MonoBehaviour {
	/// <summary>
	/// Fetched in Start; the reward handler and ReviveCollider reach the ball, the screens and the
	/// saved time scale through it.
	/// </summary>
	private Controller contr;
	public GameObject LoadingAnAd;
    /// <summary>
    /// The SDK's single shared instance, so its handlers are added in Start and removed in
    /// OnDestroy.
    /// </summary>
    private RewardBasedVideoAd rewardBasedVideo;
	public InterstitialAd interstitial;
    private float triggerEndTime;
	
	void Start () {
        // Needs a Controller on this same GameObject; every handler that changes game state
        // dereferences it.
        contr = GetComponent<Controller>();

        MobileAds.Initialize("ca-app-pub-0000000000000000~0000000000");

        rewardBasedVideo = RewardBasedVideoAd.Instance;
        rewardBasedVideo.OnAdLoaded += HandleRewardBasedVideoLoaded;
        rewardBasedVideo.OnAdFailedToLoad += HandleRewardBasedVideoFailedToLoad;
        rewardBasedVideo.OnAdOpening += HandleRewardBasedVideoOpened;
        rewardBasedVideo.OnAdStarted += HandleRewardBasedVideoStarted;
        rewardBasedVideo.OnAdRewarded += HandleRewardBasedVideoRewarded;
        rewardBasedVideo.OnAdClosed += HandleRewardBasedVideoClosed;
        rewardBasedVideo.OnAdLeavingApplication += HandleRewardBasedVideoLeftApplication;

        // Instance was just read, so the test rests on IsLoaded; a video the shared instance still
        // holds loaded is not requested again.
        if (rewardBasedVideo == null || !rewardBasedVideo.IsLoaded())
            RequestRewardBasedVideo();
        if (interstitial == null || !interstitial.IsLoaded())
            RequestInterstitial();
    }

    #region BonusVideo

    private void RequestRewardBasedVideo()
    {
        AdRequest request = new AdRequest.Builder().Build();

        rewardBasedVideo.LoadAd(request, "ca-app-pub-0000000000000000/0000000001");
    }
    public void HandleRewardBasedVideoLoaded(object sender, EventArgs args)
    {
        print("HandleRewardBasedVideoLoaded event received");
    }

    public void HandleRewardBasedVideoFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        print("HandleRewardBasedVideoFailedToLoad event received with message: " + args.Message);
    }

    public void HandleRewardBasedVideoOpened(object sender, EventArgs args)
    {
        print("HandleRewardBasedVideoOpened event received");
    }

    public void HandleRewardBasedVideoStarted(object sender, EventArgs args)
    {
        print("HandleRewardBasedVideoStarted event received");
    }

    public void HandleRewardBasedVideoClosed(object sender, EventArgs args)
    {
        print("HandleRewardBasedVideoClosed event received");
        // Loads the next video at once so that a later ShowResume finds one ready; ShowResume does
        // nothing while none is loaded.
        RequestRewardBasedVideo();


    }

    public void HandleRewardBasedVideoRewarded(object sender, Reward args)
    {
        // Undoes what OnCollisionEnter did on the crash: the time scale saved there comes back,
        // the running screen returns and the body stops being kinematic, which restarts forward
        // movement in Update and LateUpdate.
        LoadingAnAd.SetActive(false);
        Time.timeScale = contr.savedTimeScale;
        contr.ReviveScreen.SetActive(false);
        contr.DeadScreen.SetActive(false);
        contr.RunningScreen.SetActive(true);
        contr.rb.isKinematic = false;
        // Zero direction means no sideways force until the player's next tap, which
        // ChangeDirection turns into -1.
        contr.direction = 0;
        // The ball stays a trigger for 5 seconds after a revive, so it can pass through the
        // obstacle it hit. ReviveCollider checks triggerEndTime every frame.
        triggerEndTime = Time.time + 5f;
        StartCoroutine(ReviveCollider());
        // Puts the ball back at x = 0, y = 0 while keeping the z it crashed at.
        contr.rb.gameObject.transform.position = new Vector3(0, 0, contr.rb.gameObject.transform.position.z);
    }

    public void HandleRewardBasedVideoLeftApplication(object sender, EventArgs args)
    {
        print("HandleRewardBasedVideoLeftApplication event received");
    }
    #endregion

    #region Interst

    private void RequestInterstitial()
    {
        interstitial = new InterstitialAd("ca-app-pub-0000000000000000/0000000002");
        interstitial.OnAdLoaded += HandleOnAdLoaded;
        interstitial.OnAdFailedToLoad += HandleOnAdFailedToLoad;
        interstitial.OnAdOpening += HandleOnAdOpened;
        interstitial.OnAdClosed += HandleOnAdClosed;
        interstitial.OnAdLeavingApplication += HandleOnAdLeavingApplication;

        AdRequest request = new AdRequest.Builder().Build();
        interstitial.LoadAd(request);
    }
     public void HandleOnAdLoaded(object sender, EventArgs args)
    {
        print("HandleAdLoaded event received");
    }

    public void HandleOnAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        print("HandleFailedToReceiveAd event received with message: " + args.Message);
    }

    public void HandleOnAdOpened(object sender, EventArgs args)
    {
        print("HandleAdOpened event received");
    }

    public void HandleOnAdClosed(object sender, EventArgs args)
    {
        print("HandleAdClosed event received");
        // Releases the ad that was shown and lowers the overlay that ShowInter raised.
        interstitial.Destroy();

		LoadingAnAd.SetActive(false);

    }

    public void HandleOnAdLeavingApplication(object sender, EventArgs args)
    {
        print("HandleAdLeavingApplication event received");
        interstitial.Destroy();
    }

	public void ShowInter()
	{
		// If no interstitial is loaded (offline), nothing happens.
		if(interstitial.IsLoaded())
		{
			LoadingAnAd.SetActive(true);
			interstitial.Show();
		}
	}
	#endregion

	public void ShowResume()
	{
		if(rewardBasedVideo.IsLoaded())
		{
			// Set before Show so that OnCollisionEnter offers no second revive and ReviveClock
			// stops counting down.
			contr.revived = true;
			LoadingAnAd.SetActive(true);
			// The overlay is hidden 7 seconds after Show, whether or not a reward arrives.
			StartCoroutine(HideLoadingAnAd());
			rewardBasedVideo.Show();
		}
	}

	IEnumerator HideLoadingAnAd()
	{
		// Measured in scaled Time.time, which OnCollisionEnter left at time scale 1.
		float hideTime = Time.time + 7f;
		while (hideTime > Time.time)
			yield return null;
		LoadingAnAd.SetActive(false);
	}

	/// <summary>
	/// isTrigger is set again every frame until triggerEndTime, so a later reward that extends it
	/// also lengthens the window. After that the collider is solid again.
	/// </summary>
	IEnumerator ReviveCollider()
    {
        while (triggerEndTime > Time.time)
        {
            // While the sphere is a trigger, overlaps raise trigger events rather than collisions,
            // so the ball can move through the obstacle.
            contr.rb.gameObject.GetComponent<SphereCollider>().isTrigger = true;
            yield return null;
        }
        contr.rb.gameObject.GetComponent<SphereCollider>().isTrigger = false;

    }

    public void OnDestroy()
    {
        // Removes exactly the handlers Start added, so the shared instance does not call into a
        // destroyed component after a scene reload.
        rewardBasedVideo.OnAdLoaded -= HandleRewardBasedVideoLoaded;
        rewardBasedVideo.OnAdFailedToLoad -= HandleRewardBasedVideoFailedToLoad;
        rewardBasedVideo.OnAdOpening -= HandleRewardBasedVideoOpened;
        rewardBasedVideo.OnAdStarted -= HandleRewardBasedVideoStarted;
        rewardBasedVideo.OnAdRewarded -= HandleRewardBasedVideoRewarded;
        rewardBasedVideo.OnAdClosed -= HandleRewardBasedVideoClosed;
        rewardBasedVideo.OnAdLeavingApplication -= HandleRewardBasedVideoLeftApplication;
    }


}

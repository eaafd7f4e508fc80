using GoogleMobileAds.Api;
using System;
using UnityEngine;

public class GoogleMgr : MonoBehaviour
{
	public static GoogleMgr Instance = null;

	private RewardBasedVideoAd rewardBasedVideo;
	private InterstitialAd Interstitial;
	private BannerView bannerView;

	private BannerView mBanner;
	public static Action OnRewardReceive;
	public enum AdType
	{
		Banner,
		Interstial,
		RewardAd
	}
	public static void DispatchOnRewardReceive()
	{
		if (OnRewardReceive != null)
		{
			OnRewardReceive();
		}
	}



	public void Awake()
	{
		if (Instance == null)
		{
			Instance = this;
		}
		else if (Instance != this)
		{
			Destroy(gameObject);
		}



		#region

#if UNITY_ANDROID
		string appId = "YOUR_ADMOB_APP_ID";
#elif UNITY_IPHONE
        string appId = "unexpected_platform";
#else
        string appId = "unexpected_platform";
#endif

		GoogleMobileAds.Api.MobileAds.Initialize(appId);

		#endregion

	}

	// Use this for initialization
	void Start()
	{
		rewardBasedVideo = RewardBasedVideoAd.Instance;
		rewardBasedVideo.OnAdRewarded += this.HandleRewardReceived;

		rewardBasedVideo.OnAdClosed += this.HandleRewardClosed;

		RequestInterstitialAd();
		RequestRewardAd();
	}

	void OnDestroy()
	{
		RewardBasedVideoAd.Instance.OnAdRewarded -= this.HandleRewardReceived;
		RewardBasedVideoAd.Instance.OnAdClosed -= this.HandleRewardClosed;
	}

	void RequestBanner()
	{

#if UNITY_ANDROID
		string adUnitId = "YOUR_BANNER_AD_UNIT_ID";
#elif UNITY_IPHONE
        string adUnitId = "unexpected_platform";
#else
        string adUnitId = "unexpected_platform";
#endif

		//Create a banner at the bottom of the screen
		if (bannerView != null)
		{
			bannerView.Destroy();
		}

		bannerView = new BannerView(adUnitId, AdSize.Banner, AdPosition.Bottom);

		//Create empty request
		AdRequest adRequest = new AdRequest.Builder().Build();

		//Load the banner to banner request
		bannerView.LoadAd(adRequest);
	}
	void RequestInterstitialAd()
	{

#if UNITY_ANDROID
		string interstitialId = "YOUR_INTERSTITIAL_AD_UNIT_ID";
#elif UNITY_IPHONE
        string interstitialId = "unexpected_platform";
#else
        string interstitialId = "unexpected_platform";
#endif
		//Setup an empty request
		Interstitial = new InterstitialAd(interstitialId);

		Interstitial.OnAdClosed += HandleInterClose;

		AdRequest adRequest = new AdRequest.Builder().Build();
		Interstitial.LoadAd(adRequest);
	}

	public void HandleInterClose(object sender, EventArgs args)
	{
		Interstitial.Destroy();
		RequestInterstitialAd();
	}
	void RequestRewardAd()
	{

#if UNITY_ANDROID
		string rewardAdId = "YOUR_REWARDED_AD_UNIT_ID";
#elif UNITY_IPHONE
        string rewardAdId = "unexpected_platform";
#else
        string rewardAdId = "unexpected_platform";
#endif

		//Setup an empty request
		AdRequest adRequest = new AdRequest.Builder().Build();
		rewardBasedVideo.LoadAd(adRequest, rewardAdId);
	}

	public void HandleRewardReceived(object sender, EventArgs args)
	{
		DispatchOnRewardReceive();
	}

	public void HandleRewardClosed(object sender, EventArgs args)
	{
		RequestRewardAd();
	}

	public void ShowAd(AdType type)
	{
		switch (type)
		{
			case AdType.Banner:
				RequestBanner();
				bannerView.Show();
				break;
			case AdType.Interstial:
				if (Interstitial.IsLoaded())
				{
					Interstitial.Show();
				}
				else
				{
					Interstitial.Destroy();
					RequestInterstitialAd();
				}
				break;
			case AdType.RewardAd:
				if (rewardBasedVideo.IsLoaded())
				{
					rewardBasedVideo.Show();
				}
				else
				{
					RequestRewardAd();
				}
				break;
		}
	}

	public void DestoryBanner()
	{
		bannerView.Destroy();
	}
}

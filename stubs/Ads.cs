// Stand-in for the mobile ad service (not the service): every ad loads as soon as it is requested, and
// each ad that shows prints one line. A shown interstitial closes; a shown rewarded video counts as watched.
using System;

namespace GoogleMobileAds.Api
{
	public static class MobileAds
	{
		public static void Initialize(string appId) { }
	}

	public class AdRequest
	{
		public class Builder
		{
			public AdRequest Build() => new AdRequest();
		}
	}

	public class AdSize
	{
		public static readonly AdSize Banner = new AdSize();
	}

	public enum AdPosition { Bottom }

	public class InterstitialAd
	{
		private bool loaded;
		public event EventHandler<EventArgs> OnAdClosed;

		public InterstitialAd(string adUnitId) { }

		public void LoadAd(AdRequest request) => loaded = true;
		public bool IsLoaded() => loaded;
		public void Destroy() => loaded = false;

		public void Show()
		{
			loaded = false;
			Console.WriteLine("[ad] interstitial shown");
			OnAdClosed?.Invoke(this, EventArgs.Empty);
		}
	}

	public class RewardBasedVideoAd
	{
		internal static RewardBasedVideoAd instance;
		private bool loaded;
		public event EventHandler<EventArgs> OnAdRewarded, OnAdClosed;

		public static RewardBasedVideoAd Instance => instance ?? (instance = new RewardBasedVideoAd());

		public void LoadAd(AdRequest request, string adUnitId) => loaded = true;
		public bool IsLoaded() => loaded;

		public void Show()
		{
			loaded = false;
			Console.WriteLine("[ad] rewarded video shown and watched");
			OnAdRewarded?.Invoke(this, EventArgs.Empty);
			OnAdClosed?.Invoke(this, EventArgs.Empty);
		}
	}

	public class BannerView
	{
		private readonly AdPosition position;

		public BannerView(string adUnitId, AdSize size, AdPosition position) { this.position = position; }

		public void LoadAd(AdRequest request) { }
		public void Show() => Console.WriteLine("[ad] banner shown at " + position);
		public void Destroy() { }
	}
}

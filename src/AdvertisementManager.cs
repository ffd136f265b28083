/*
 * Wraps two ad services: an AdMob bottom banner and interstitial, and Unity Ads video zones. The
 * options manager's ads-removed flag stops the banner from being created and interstitials from
 * loading or showing, but it does not hide a banner already on screen. An interstitial is shown
 * only after it has loaded, and closing it starts loading the next one. Unity Ads must be
 * initialized before any zone becomes ready, and asking to show a zone that is not ready raises
 * UnityAdsIsNotLoaded instead. Dispose destroys the native ad objects.
 */
using GoogleMobileAds.Api;
using System;
using UnityEngine.Advertisements;

public class AdvertisementManager : IDisposable
{
	private const string UnityAdsGameId = "UNITY_ADS_GAME_ID";
	private string _bannerUnitId;
	private string _interstitialId;
	private BannerView _banner;
	private InterstitialAd _interstitial;
	private GameOptionsManager _options;

	public event EventHandler<EventArgs> UnityAdsIsNotLoaded;

	public AdvertisementManager(GameOptionsManager options)
	{
		_options = options;

		_bannerUnitId = "ADMOB_BANNER_UNIT_ID";
		_interstitialId = "ADMOB_INTERSTITIAL_UNIT_ID";
	}

	public void ShowAdMobBanner()
	{
		if (!_options.IsAdsRemoved)
		{
			// The first call creates the banner and loads it; later calls only show the existing
			// banner.
			if (_banner != null)
				_banner.Show();
			else
			{
				_banner = new BannerView(_bannerUnitId, AdSize.SmartBanner, AdPosition.Bottom);
				_banner.LoadAd(CreateAdRequest());
			}
		}
	}

	public void HideAdMobBanner()
	{
		if (_banner != null)
			_banner.Hide();
	}

	public void LoadAdMobInterstitial()
	{
		// Create an interstitial.
		InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.Social, "LoadAdMobInterstitial() _options.IsAdsRemoved = " + _options.IsAdsRemoved);
		InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.Social, "_interstitialId = " + _interstitialId);
		if (!_options.IsAdsRemoved)
		{
			// Destroys any earlier interstitial object before replacing it.
			if (_interstitial != null)
				_interstitial.Destroy();
			_interstitial = new InterstitialAd(_interstitialId);
			// Load an interstitial ad.
			_interstitial.LoadAd(CreateAdRequest());
		}
	}

	public void ShowAdMobInterstitial()
	{
		InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.Social, "ShowAdMobInterstitial() _interstitial.IsLoaded() = " + (_interstitial != null ? _interstitial.IsLoaded().ToString() : "_interstitial is null reference"));
		if (!_options.IsAdsRemoved && _interstitial != null && _interstitial.IsLoaded())
		{
			_interstitial.AdClosed += _interstitial_AdClosed;
			_interstitial.Show();
		}
	}

	public void InitializeUnityAds()
	{
		if (Advertisement.isSupported)
		{
			Advertisement.allowPrecache = true;
			Advertisement.Initialize(UnityAdsGameId, false);
		}
	}

	public bool IsReadyUnityAds(string zoneId)
	{
		return Advertisement.isReady(zoneId);
	}

	public void ShowUnityAds(string zoneId, Action<ShowResult> callback)
	{
		// Checks readiness of the given zone.
		if (Advertisement.isReady(zoneId))
			Advertisement.Show(zoneId, new ShowOptions { pause = true, resultCallback = callback });
		else
		{
			// Copying the handler first keeps an unsubscribe from nulling it between the null
			// check and the call.
			EventHandler<EventArgs> eventHandler = UnityAdsIsNotLoaded;
			if (eventHandler != null)
				eventHandler(this, new EventArgs());
		}
	}

	private AdRequest CreateAdRequest()
	{
		// An empty request with no targeting options.
		return new AdRequest.Builder().Build();
	}

	private void _interstitial_AdClosed(object sender, EventArgs e)
	{
		_interstitial.AdClosed -= _interstitial_AdClosed;
		LoadAdMobInterstitial();
	}

	public void Dispose()
	{
		// Each object is destroyed only if it was ever created.
		if (_banner != null)
			_banner.Destroy();
		if (_interstitial != null)
			_interstitial.Destroy();
	}
}

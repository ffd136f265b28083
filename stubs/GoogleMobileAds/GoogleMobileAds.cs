// Stand-in for the AdMob plug-in (GoogleMobileAds.Api), plain, not the real SDK: a banner and an interstitial that
// load at once, print what they do, and an interstitial that closes (AdClosed) on the next engine frame after Show.
using System;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() { return new AdRequest(); }
        }
    }

    public class AdSize
    {
        public static readonly AdSize SmartBanner = new AdSize();
    }

    public enum AdPosition { Bottom }

    public class BannerView
    {
        private readonly string _adUnitId;
        private readonly AdPosition _position;

        public BannerView(string adUnitId, AdSize adSize, AdPosition position)
        {
            _adUnitId = adUnitId;
            _position = position;
        }

        public void LoadAd(AdRequest request) { Console.WriteLine("[ads] banner loaded and shown (" + _adUnitId + ", " + _position + ")"); }
        public void Show() { Console.WriteLine("[ads] banner shown"); }
        public void Hide() { Console.WriteLine("[ads] banner hidden"); }
        public void Destroy() { Console.WriteLine("[ads] banner destroyed"); }
    }

    public class InterstitialAd
    {
        private readonly string _adUnitId;
        private bool _loaded;
        private bool _destroyed;

        public event EventHandler<EventArgs> AdClosed;

        public InterstitialAd(string adUnitId)
        {
            _adUnitId = adUnitId;
        }

        public void LoadAd(AdRequest request)
        {
            if (_destroyed)
                return;
            _loaded = true;
            Console.WriteLine("[ads] interstitial loaded");
        }

        public bool IsLoaded() { return _loaded; }

        /// <summary>Shows the loaded ad; the user closes it on the next engine frame, which raises AdClosed.</summary>
        public void Show()
        {
            if (!_loaded)
                return;
            _loaded = false;
            Console.WriteLine("[ads] interstitial shown");
            PluginCallbacks.NextFrame("ads", () =>
            {
                if (_destroyed)
                    return;
                Console.WriteLine("[ads] interstitial closed");
                EventHandler<EventArgs> handler = AdClosed;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            });
        }

        public void Destroy()
        {
            _destroyed = true;
            _loaded = false;
            Console.WriteLine("[ads] interstitial destroyed");
        }
    }
}

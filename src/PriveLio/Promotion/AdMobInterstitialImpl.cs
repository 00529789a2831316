/*
 * Wraps a Google Mobile Ads interstitial with Vungle mediation extras. _Init creates the ad and
 * subscribes its events once, so it must run before _Load or _Show. _Load and _Show store the
 * callbacks that those events later call. Loaded, failed, opening and closed events are passed on
 * through TaskManager to the main thread.
 */
using System;
using GoogleMobileAds.Api;
using GoogleMobileAds.Api.Mediation.Vungle;

namespace PriveLio.Promotion
{
    /// <summary>
    /// An interstitial from Google Mobile Ads; key1 is the ad unit. The SDK's events come back on
    /// the main thread.
    /// </summary>
    public class AdMobInterstitialImpl : Interstitial
    {
        readonly string adUnitId;
        InterstitialAd ad;
        Action<string> onLoaded;
        Action<string> onShown;
        Action<bool, string> onClosed;
        /// <summary>
        /// This is set when the user leaves the app from the ad, and it is reported as the first
        /// argument of onClosed.
        /// </summary>
        bool clicked;

        public AdMobInterstitialImpl(string stype, string key1, string pID = null)
        {
            networkInConfig = stype;
            adUnitId = key1;
        }

        protected override void _Init()
        {
            ad = new InterstitialAd(adUnitId);
            ad.OnAdLoaded += (sender, e) => TaskManager.ExecuteOnMainThread(() =>
            {
                networkAdapterName = ad.MediationAdapterClassName();
                // The adapter name is captured on load so that the shown and closed callbacks can
                // report which network served the ad.
                onLoaded("success");
            });
            // A failed load reports its message through the same callback, which receives
            // "success" otherwise.
            ad.OnAdFailedToLoad += (sender, e) => TaskManager.ExecuteOnMainThread(() => onLoaded(e.Message));
            ad.OnAdOpening += (sender, e) => TaskManager.ExecuteOnMainThread(() => onShown(networkAdapterName));
            // This only sets a flag, so it needs no main-thread hop; the closed handler reads the
            // flag later.
            ad.OnAdLeavingApplication += (sender, e) => clicked = true;
            ad.OnAdClosed += (sender, e) => TaskManager.ExecuteOnMainThread(() => onClosed(clicked, networkAdapterName));
        }

        protected override void _Load(Action<string> onLoaded)
        {
            this.onLoaded = onLoaded;
            ad.LoadAd(new AdRequest.Builder().AddMediationExtras(new VungleInterstitialMediationExtras()).Build());
        }

        protected override void _Show(Action<string> onShown, Action<bool, string> onClosed)
        {
            this.onShown = onShown;
            this.onClosed = onClosed;
            // Reset on each show, so a click on an earlier ad is not reported again.
            clicked = false;
            ad.Show();
        }
    }
}

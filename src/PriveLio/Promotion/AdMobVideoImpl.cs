/*
 * Wraps a Google Mobile Ads rewarded video with Vungle mediation extras. OnInit does nothing; each
 * OnLoad creates a fresh RewardedAd and subscribes its events, so a show uses whichever ad was
 * loaded last. OnShow stores the callbacks and clears the reward flag. Loaded, failed, opening and
 * closed events are passed on through TaskManager to the main thread. The closed event reports
 * whether the reward was earned.
 */
using System;
using GoogleMobileAds.Api;
using GoogleMobileAds.Api.Mediation.Vungle;

namespace PriveLio.Promotion
{
    /// <summary>
    /// A rewarded video from Google Mobile Ads; key1 is the ad unit. The SDK's events come back on
    /// the main thread.
    /// </summary>
    public class AdMobVideoImpl : Video
    {
        readonly string adUnitId;
        RewardedAd ad;
        Action<string> onLoaded;
        Action<string> onShown;
        Action<bool, bool, string> onClosed;
        bool rewarded;

        public AdMobVideoImpl(string stype, string key1, string pID = null)
        {
            networkInConfig = stype;
            adUnitId = key1;
        }

        protected override void OnInit()
        {
        }

        protected override void OnLoad(Action<string> onLoaded = null)
        {
            this.onLoaded = onLoaded;
            // A new ad replaces the previous one on every load, and the handlers below are
            // attached to the new one only.
            ad = new RewardedAd(adUnitId);
            ad.OnAdLoaded += (sender, e) => TaskManager.ExecuteOnMainThread(() =>
            {
                networkAdapterName = ad.MediationAdapterClassName();
                this.onLoaded("success");
            });
            ad.OnAdFailedToLoad += (sender, e) => TaskManager.ExecuteOnMainThread(() => this.onLoaded(e.Message));
            ad.OnAdOpening += (sender, e) => TaskManager.ExecuteOnMainThread(() => onShown(networkAdapterName));
            // Set directly from the reward event and read when the ad closes, so onClosed reports
            // whether the reward was earned.
            ad.OnUserEarnedReward += (sender, e) => rewarded = true;
            // The second argument is always false here.
            ad.OnAdClosed += (sender, e) => TaskManager.ExecuteOnMainThread(() => onClosed(rewarded, false, networkAdapterName));
            ad.LoadAd(new AdRequest.Builder().AddMediationExtras(new VungleRewardedVideoMediationExtras()).Build());
        }

        protected override void OnShow(Action<string> onShown, Action<bool, bool, string> onClosed)
        {
            this.onShown = onShown;
            this.onClosed = onClosed;
            // Cleared before each show, so an earlier reward does not carry over.
            rewarded = false;
            ad.Show();
        }

        protected override bool IsAvailableImpl()
        {
            // Reports unavailable before the first load and until the latest ad has finished
            // loading.
            return ad != null && ad.IsLoaded();
        }
    }
}

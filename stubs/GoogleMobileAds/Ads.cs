// Stand-in for the Google Mobile Ads SDK (ad service): every request fills; a shown ad opens, rewards and closes.
using System;
using System.Collections.Generic;
using System.Linq;
using GoogleMobileAds.Api.Mediation;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public readonly List<MediationExtras> MediationExtras = new List<MediationExtras>();

        public class Builder
        {
            readonly AdRequest request = new AdRequest();

            public Builder AddMediationExtras(MediationExtras extras)
            {
                request.MediationExtras.Add(extras);
                return this;
            }

            public AdRequest Build()
            {
                return request;
            }
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message;
    }

    public class Reward : EventArgs
    {
        public string Type;
        public double Amount;
    }

    /// <summary>
    /// What the interstitial and the rewarded ad share.
    /// </summary>
    public abstract class FullScreenAd
    {
        readonly string adUnitId;
        bool loaded;

        protected FullScreenAd(string adUnitId)
        {
            this.adUnitId = adUnitId;
        }

        public event EventHandler<EventArgs> OnAdLoaded;
#pragma warning disable CS0067 // every request fills here
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
#pragma warning restore CS0067
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;

        public void LoadAd(AdRequest request)
        {
            Debug.Log("ads: " + GetType().Name + " " + adUnitId + " requested, extras " + string.Join(", ", request.MediationExtras.Select(e => e.AndroidMediationExtraBuilderClassName)));
            // Every request loads at once and OnAdFailedToLoad is never raised; the real SDK loads
            // over the network and can fail.
            loaded = true;
            OnAdLoaded?.Invoke(this, EventArgs.Empty);
        }

        public bool IsLoaded()
        {
            return loaded;
        }

        public void Show()
        {
            Debug.Log("ads: " + GetType().Name + " " + adUnitId + " shown");
            loaded = false;
            OnAdOpening?.Invoke(this, EventArgs.Empty);
            // Opening, reward and close all fire within this call; the real SDK raises them later,
            // as the user watches and dismisses the ad.
            Watched();
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void Watched()
        {
        }

        public string MediationAdapterClassName()
        {
            return "com.google.ads.mediation.admob.AdMobAdapter";
        }
    }

    public class InterstitialAd : FullScreenAd
    {
        public InterstitialAd(string adUnitId) : base(adUnitId)
        {
        }

#pragma warning disable CS0067 // nobody taps the ad here
        public event EventHandler<EventArgs> OnAdLeavingApplication;
#pragma warning restore CS0067
    }

    public class RewardedAd : FullScreenAd
    {
        public RewardedAd(string adUnitId) : base(adUnitId)
        {
        }

        public event EventHandler<Reward> OnUserEarnedReward;

        protected override void Watched()
        {
            // The reward is fixed here; the real SDK takes its type and amount from the ad unit's
            // settings.
            OnUserEarnedReward?.Invoke(this, new Reward { Type = "reward", Amount = 1 });
        }
    }
}

namespace GoogleMobileAds.Api.Mediation
{
    public abstract class MediationExtras
    {
        public abstract string AndroidMediationExtraBuilderClassName { get; }
    }
}

namespace GoogleMobileAds.Api.Mediation.Vungle
{
    public abstract class VungleMediationExtras : MediationExtras
    {
    }
}

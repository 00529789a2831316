/*
 * Two network extras for the Vungle adapter, one for interstitials and one for rewarded video.
 * They differ only in the Android builder class name each returns from the overridden base
 * property.
 */
namespace GoogleMobileAds.Api.Mediation.Vungle
{
	using UnityEngine;

	/// <summary>
	/// A network extras for the Vungle adapter.
	/// </summary>
	public class VungleInterstitialMediationExtras : VungleMediationExtras
	{
		public VungleInterstitialMediationExtras()
			: base()
		{
		}

		public override string AndroidMediationExtraBuilderClassName
		{
			get
			{
				return "com.google.unity.mediation.vungle.VungleUnityInterstitialExtrasBuilder";
			}
		}
	}
	public class VungleRewardedVideoMediationExtras : VungleMediationExtras
	{
		public VungleRewardedVideoMediationExtras()
			: base()
		{
		}

		public override string AndroidMediationExtraBuilderClassName
		{
			get
			{
				return "com.google.unity.mediation.vungle.VungleUnityRewardedVideoExtrasBuilder";
			}
		}
	}
}

/*
 * Defines what ads code can ask of any provider: lifecycle hooks, consent, interstitial loading
 * and readiness, and banner control, along with shared static callbacks for interstitial, banner,
 * rewarded and playable events. Subclasses override what their SDK supports and forward the SDK's
 * events into these static delegates. Listeners therefore attach once to the base class, whichever
 * provider is in use. The Deal flags choose which ad types a provider sets up.
 */
using System;
using FensaTec.Ads;
using UnityEngine;

namespace DradaVia.Ads
{
    /// <summary>
    /// A provider with no SDK behind it: its calls do nothing, and it is never ready and never
    /// capped. The static events are raised by the providers that have an SDK.
    /// </summary>
    public class AdsProviderBase
    {
        /// <summary>
        /// These are plain static delegates, not events: any code can invoke them, and one
        /// assignment with = replaces every listener already attached. Each stays null until a
        /// listener is added, so raisers use ?.Invoke.
        /// </summary>
        public static Action OnInterstitialAdReadyEvent;
        public static Action<string> OnInterstitialAdLoadFailedEvent;
        public static Action OnInterstitialAdShowSucceededEvent;
        public static Action<string> OnInterstitialAdShowFailedEvent;
        public static Action OnInterstitialAdClickedEvent;
        public static Action OnInterstitialAdOpenedEvent;
        public static Action<string> OnInterstitialAdClosedEvent;

        public static Action OnBannerAdLoadedEvent;
        public static Action<string> OnBannerAdLoadFailedEvent;
        public static Action OnBannerAdClickedEvent;
        public static Action OnBannerAdScreenPresentedEvent;
        public static Action OnBannerAdScreenDismissedEvent;
        public static Action OnBannerAdLeftApplicationEvent;

        public static Action OnRewardedVideoAdOpenedEvent;
        public static Action<bool> OnRewardedVideoAvailabilityChangedEvent;
        public static Action OnRewardedVideoAdStartedEvent;
        public static Action OnRewardedVideoAdEndedEvent;
        public static Action<AdPlacement> OnRewardedVideoAdRewardedEvent;
        public static Action<int, string> OnRewardedVideoAdShowFailedEvent;
        public static Action<AdPlacement> OnRewardedVideoAdClickedEvent;
        public static Action OnRewardedVideoAdClosedEvent;

        public static Action OnPlayableVideoAdStartedEvent;
        public static Action OnPlayableVideoAdClosedEvent;
        public static Action<AdPlacement> OnPlayableVideoAdRewardedEvent;
        public static Action<AdPlacement> OnPlayableVideoAdClickedEvent;
        public static Action<int, string> OnPlayableVideoAdShowFailedEvent;

        /// <summary>
        /// Set these before Init, because the IronSource provider builds its ad-unit list from the
        /// first three flags when Init runs; later changes have no effect there.
        /// </summary>
        public bool DealInterstial;
        public bool DealBanners;
        public bool DealRewards;
        public bool DealPlayable;

        public virtual void Init(GameObject gameObject)
        {
        }

        public virtual void OnEnable()
        {
        }

        public virtual void OnDisable()
        {
        }

        public virtual void OnApplicationPause(bool isPaused)
        {
        }

        public virtual void SetConsent(bool consented)
        {
        }

        public virtual void LoadInterstitial()
        {
        }

        public virtual bool IsInterstitialReady()
        {
            return false;
        }

        public virtual bool IsInterstitialPlacementCapped(string placement)
        {
            return false;
        }

        public virtual void LoadBanner()
        {
        }

        public virtual void DestroyBanner()
        {
        }

        public virtual void SetBannerPosition(AdsManager.BannerPosition position)
        {
        }
    }
}

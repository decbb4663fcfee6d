/*
 * Forwards each provider call to the IronSource agent and relays four IronSource events into the
 * base class's static delegates. Init builds the ad-unit list from the Deal flags, hooks the
 * relays and then starts the SDK; DealPlayable adds no unit.
 */
using System.Collections.Generic;
using FensaTec.Ads;
using UnityEngine;

namespace DradaVia.Ads
{
    /// <summary>
    /// Hands each call on to the IronSource SDK.
    /// </summary>
    public class AdsProviderIronSource : AdsProviderBase
    {
        public override void Init(GameObject gameObject)
        {
            // With no Deal flag set, the list stays empty and init receives an empty array.
            List<string> adUnits = new List<string>();
            if (DealInterstial)
            {
                adUnits.Add(IronSourceAdUnits.INTERSTITIAL);
            }
            if (DealBanners)
            {
                adUnits.Add(IronSourceAdUnits.BANNER);
            }
            if (DealRewards)
            {
                adUnits.Add(IronSourceAdUnits.REWARDED_VIDEO);
            }
            // The lambdas read the base delegates when the SDK fires, so listeners attached after
            // Init still hear the events. A second Init adds a second set of relays.
            IronSourceEvents.onInterstitialAdReadyEvent += () => OnInterstitialAdReadyEvent?.Invoke();
            IronSourceEvents.onInterstitialAdLoadFailedEvent += error => OnInterstitialAdLoadFailedEvent?.Invoke(error);
            IronSourceEvents.onBannerAdLoadedEvent += () => OnBannerAdLoadedEvent?.Invoke();
            IronSourceEvents.onBannerAdLoadFailedEvent += error => OnBannerAdLoadFailedEvent?.Invoke(error);
            IronSource.Agent.init(adUnits.ToArray());
        }

        public override void OnApplicationPause(bool isPaused)
        {
            IronSource.Agent.onApplicationPause(isPaused);
        }

        public override void SetConsent(bool consented)
        {
            IronSource.Agent.setConsent(consented);
        }

        public override void LoadInterstitial()
        {
            IronSource.Agent.loadInterstitial();
        }

        public override bool IsInterstitialReady()
        {
            return IronSource.Agent.isInterstitialReady();
        }

        public override bool IsInterstitialPlacementCapped(string placement)
        {
            return IronSource.Agent.isInterstitialPlacementCapped(placement);
        }

        public override void LoadBanner()
        {
            IronSource.Agent.loadBanner();
        }

        public override void DestroyBanner()
        {
            IronSource.Agent.destroyBanner();
        }

        public override void SetBannerPosition(AdsManager.BannerPosition position)
        {
            // Casts by number, so AdsManager.BannerPosition values must match TOP = 1 and BOTTOM =
            // 2; any other value passes through as an unnamed enum value.
            IronSource.Agent.setBannerPosition((IronSourceBannerPosition)position);
        }
    }
}

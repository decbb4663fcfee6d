/*
 * Routes a Unity game's ad requests, sending some to an Android activity and others to ad provider
 * objects. Interstitial, rewarded and playable requests are sent to the activity as message
 * strings through JNI, and their results come back through AndroidPluginCallback, which reaches
 * this manager through the static instance and runs the stored one-shot callback. Banners,
 * consent, pause and the provider event handlers go through AdsProviderBase objects that
 * Initialise builds from game settings, subscribing to their static events. Shared state ties the
 * paths together: m_adsEnabled follows the no-ads purchase, m_freeNoAdsEndTime holds a free period
 * in epoch milliseconds, m_bannerLoadingOrShowing keeps banner requests single, and m_adStarted
 * delays banner retries while an ad runs. Initialise must run before any method that touches a
 * provider, because the provider fields are null until then.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

using RaldaTix.Events;

using DradaVia;
using DradaVia.Utils;
using DradaVia.Audio;
using DradaVia.Ads;
using DradaVia.UI;

using ObdaTix.Analytics;
using ObdaTix.Events;

using MelneZo.GameSettings;

using CallaLio.CrossPromotion;

using SYTEFEN.GDPR;

namespace FensaTec.Ads
{
    /// <summary>
    /// The constructor stores each new AdsManager in the static instance that AndroidPluginCallback
    /// uses, so the most recently constructed one receives all plugin messages.
    /// </summary>
    public class AdsManager : MonoBehaviour
    {
        /// <summary>
        /// Names are compared case-insensitively in ClasifyPlacementProvider. Only IRONSOURCE_NAME
        /// selects a dedicated provider class; any other name, APPONBOARD_NAME included, yields a
        /// plain AdsProviderBase.
        /// </summary>
        const string IRONSOURCE_NAME = "IronSource";
        const string MOPUB_NAME = "MoPub";
        const string APPONBOARD_NAME = "AppOnBoard";

        /// <summary>
        /// One field per placement type; several fields hold the same object when their placements
        /// all name IRONSOURCE_NAME.
        /// </summary>
        private AdsProviderBase m_interstitialAdsProvider;
        private AdsProviderBase m_rewardAdsProvider;
        private AdsProviderBase m_bannerAdsProvider;
        private AdsProviderBase m_playableAdsProvider;

        /// <summary>
        /// Each distinct provider appears once, so lifecycle, pause and consent calls reach a
        /// shared provider only once.
        /// </summary>
        List<AdsProviderBase> m_allProviders = new List<AdsProviderBase>();

        /// <summary>
        /// Seconds that WaitRewardAdSkipped waits before clearing its handle.
        /// </summary>
        const float REWARD_FAILED_WAIT = 2f;
        /// <summary>
        /// Seconds before an interstitial reload after a load failure, and the starting banner
        /// retry delay.
        /// </summary>
        const float AD_RELOAD_WAIT_TIME = 5f;

        /// <summary>
        /// Provider show-failed error code that maps to VideoResult.FailedNoInternet instead of
        /// Failed.
        /// </summary>
        private const int ERROR_CODE_NO_INTERNET = 520;

        public enum VideoResult
        {
            Failed,
            FailedNoInternet,
            Skipped,
            Finished
        }

        public enum BannerPosition
        {
            TOP = 1,
            BOTTOM = 2,
        }

        /// <summary>
        /// Cached so that every placement naming IRONSOURCE_NAME shares one object, which is what
        /// lets InitProviders drop duplicates by reference.
        /// </summary>
        private AdsProviderIronSource m_ironsourceProvider;

        private AdsProviderBase m_baseProvider;

        /// <summary>
        /// Callbacks for the provider-event path; CallRewardCallback and CallPlayableCallback run
        /// each at most once, log any exception, then clear it.
        /// </summary>
        private Action<VideoResult> m_userRequestedVideoCallback;
        private Action<VideoResult> m_playableAdVideoCallback;
        private Action m_interstitialCallback;
        
        private bool m_wasAudioEnabled;
        private bool m_adStarted;
        private string m_currentInterstitialLocation;
        private bool m_adsEnabled = true;
        private bool m_bannerAdsEnabled;
        /// <summary>
        /// The rewarded and closed provider events for a reward video can arrive in either order;
        /// each handler sets its flag when it arrives first and completes the callback when it
        /// arrives second.
        /// </summary>
        private bool m_rewardAdRewarded;
        private bool m_playableAdRewarded;
        private bool m_rewardAdClosed;
        private bool m_crossPromotionInterstitialActive;
        private string m_currentAdRewardLocation;
        private string m_currentPlayableAdLocation;
        /// <summary>
        /// End of the free no-ads period in epoch milliseconds; zero or less means no period.
        /// </summary>
        private long m_freeNoAdsEndTime;
        /// <summary>
        /// Set when a banner is requested. LoadBanner makes no new request while it is set;
        /// DestroyBanner, BannerDisplayedSuccess and both failure handlers clear it.
        /// </summary>
        private bool m_bannerLoadingOrShowing;
        private bool m_bannerLoaded;
        private bool m_firstTimeBannerInit = true;
        /// <summary>
        /// Banner retry delay in seconds: 5, then 10, 20, 40 on consecutive failures, back to 5
        /// after a successful load.
        /// </summary>
        private float m_adReloadTime = AD_RELOAD_WAIT_TIME;
        private IEnumerator m_skippedWaitCoroutine;
        private IEnumerator m_bannerReloadCoroutine;
        private AdsCheckCanShow m_adsCheckCanShow;
        private bool m_forceCheckForCrossPromoCounter;
        private Coroutine m_bannerCountDownTimerCoroutine;
        private CrossPromotionDisplay m_crossPromotionDisplay;
        private GDPRManager m_gdprManager;
        /// <summary>
        /// One slot shared by the playable and the user-requested JNI paths, so a new request
        /// replaces a callback still waiting.
        /// </summary>
        private Action<VideoResult> m_onFinish;
        private Action m_interstitialOnFinish;

        private static AdsManager instance;

        /// <summary>
        /// Because the static instance is overwritten here, creating a second AdsManager moves all
        /// plugin messages to it.
        /// </summary>
        public AdsManager()
        {
            instance = this;
        }
        
        public bool AdStarted
        {
            get => m_adStarted;
        }

        public void SetCrossPromotionDisplay( CrossPromotionDisplay crossPromotionDisplay )
        {
            m_crossPromotionDisplay = crossPromotionDisplay;
        }

        /// <summary>
        /// Before Initialise there is no AdsCheckCanShow yet, so the manager is only stored.
        /// </summary>
        public void SetGDPRManager( GDPRManager gdprManager )
        {
            m_gdprManager = gdprManager;
            if( m_adsCheckCanShow != null )
            {
                m_adsCheckCanShow.SetGDPRManager( m_gdprManager );
            }
        }
        
        /// <summary>
        /// Initialise must run once before any call that uses a provider field. The provider events
        /// are static, so events from every provider instance reach the same handlers.
        /// </summary>
        public void Initialise()
        {
            m_adsCheckCanShow = new AdsCheckCanShow();

            InitProviders();
            
            AdsProviderBase.OnInterstitialAdReadyEvent += InterstitialReadyEvent;
            AdsProviderBase.OnInterstitialAdLoadFailedEvent += InterstitialLoadFailedEvent;
            AdsProviderBase.OnInterstitialAdShowSucceededEvent += InterstitialShowSuccessEvent;
            AdsProviderBase.OnInterstitialAdShowFailedEvent += InterstitialShowFailEvent;
            AdsProviderBase.OnInterstitialAdClickedEvent += InterstitialAdClickedEvent;
            AdsProviderBase.OnInterstitialAdOpenedEvent += InterstitialAdOpenedEvent;
            AdsProviderBase.OnInterstitialAdClosedEvent += InterstitialAdClosedEvent;

            //Banners 
            AdsProviderBase.OnBannerAdLoadedEvent += BannerAdLoadedEvent;
            AdsProviderBase.OnBannerAdLoadFailedEvent += BannerAdLoadFailedEvent;
            AdsProviderBase.OnBannerAdClickedEvent += BannerAdClickedEvent;
            AdsProviderBase.OnBannerAdScreenPresentedEvent += BannerAdScreenPresentedEvent;
            AdsProviderBase.OnBannerAdScreenDismissedEvent += BannerAdScreenDismissedEvent;
            AdsProviderBase.OnBannerAdLeftApplicationEvent += BannerAdLeftApplicationEvent;

            // RewVideo
            AdsProviderBase.OnRewardedVideoAdOpenedEvent += RewardedVideoAdOpenedEvent;
            AdsProviderBase.OnRewardedVideoAvailabilityChangedEvent += RewardedVideoAvailabilityChangedEvent;
            AdsProviderBase.OnRewardedVideoAdStartedEvent += RewardedVideoStartEvent;
            AdsProviderBase.OnRewardedVideoAdEndedEvent += RewardedVideoEndEvent;
            AdsProviderBase.OnRewardedVideoAdRewardedEvent += RewardedVideoAdRewardedEvent;
            AdsProviderBase.OnRewardedVideoAdShowFailedEvent += RewardedVideoAdShowFailedEvent;
            AdsProviderBase.OnRewardedVideoAdClickedEvent += RewardedVideoClickedEvent;
            AdsProviderBase.OnRewardedVideoAdClosedEvent += RewardedVideoAdClosedEvent;

            //Playable Ad
            AdsProviderBase.OnPlayableVideoAdStartedEvent += PlayableVideoAdStartedEvent;
            AdsProviderBase.OnPlayableVideoAdClosedEvent += PlayableVideoAdClosedEvent;
            AdsProviderBase.OnPlayableVideoAdRewardedEvent += PlayableVideoAdRewardedEvent;
            AdsProviderBase.OnPlayableVideoAdClickedEvent += PlayableVideoClickedEvent;
            AdsProviderBase.OnPlayableVideoAdShowFailedEvent += PlayableVideoAdShowFailedEvent;

            // Purchase-related market events re-evaluate whether ads are on and reconcile the
            // banner with the result.
            MarketEvents.ProductsFetched += HandleProductsFetched;
            MarketEvents.InventoryFetched += HandleInventoryFetched;
            MarketEvents.ProductPurchased += HandleProductPurchased;
        }

        /// <summary>
        /// Only the market subscriptions are removed here.
        /// </summary>
        protected void OnDestroy()
        {
            MarketEvents.ProductsFetched -= HandleProductsFetched;
            MarketEvents.InventoryFetched -= HandleInventoryFetched;
            MarketEvents.ProductPurchased -= HandleProductPurchased;
        }
        
  
        /// <summary>
        /// Example: "ironsource" and "IronSource" both return the shared IronSource provider, while
        /// "AppOnBoard" returns a new AdsProviderBase on each call. A null providerName throws a
        /// NullReferenceException at ToLower.
        /// </summary>
        void ClasifyPlacementProvider(out AdsProviderBase providerObject, string providerName)
        {
            if(providerName.ToLower() == IRONSOURCE_NAME.ToLower())
            {
                if(m_ironsourceProvider == null)
                {
                    m_ironsourceProvider = new AdsProviderIronSource();
                }
                providerObject = m_ironsourceProvider;
            }
            else 
            {
                providerObject = new AdsProviderBase();
            }
        }

        /// <summary>
        /// With no adsPlacementProvider in settings the defaults apply: interstitial, banner and
        /// reward share one IronSource provider and playable gets a plain AdsProviderBase. The list
        /// then holds two providers, the first with three Deal flags set and the second with
        /// DealPlayable. Each is then initialised with this GameObject.
        /// </summary>
        void InitProviders()
        {
            var gameSettings = Umbrella.Instance.GameSettings.GetGameSettings();
            
            if(gameSettings.adsPlacementProvider != null)
            {
                ClasifyPlacementProvider(out m_interstitialAdsProvider, gameSettings.adsPlacementProvider.interstitial);
                ClasifyPlacementProvider(out m_bannerAdsProvider, gameSettings.adsPlacementProvider.banner);
                ClasifyPlacementProvider(out m_rewardAdsProvider, gameSettings.adsPlacementProvider.reward);
                ClasifyPlacementProvider(out m_playableAdsProvider, gameSettings.adsPlacementProvider.playable);
            }
            else
            {
                ClasifyPlacementProvider(out m_interstitialAdsProvider, IRONSOURCE_NAME);
                ClasifyPlacementProvider(out m_bannerAdsProvider, IRONSOURCE_NAME);
                ClasifyPlacementProvider(out m_rewardAdsProvider, IRONSOURCE_NAME);
                ClasifyPlacementProvider(out m_playableAdsProvider, APPONBOARD_NAME);
            }

            // Flags are set on possibly shared objects, so a shared provider collects every
            // placement it serves.
            m_interstitialAdsProvider.DealInterstial = true;
            m_bannerAdsProvider.DealBanners = true;
            m_rewardAdsProvider.DealRewards = true;
            m_playableAdsProvider.DealPlayable = true;
            
            // The interstitial provider is added first; each later one is added only when it is
            // not already present, by reference.
            m_allProviders.Add(m_interstitialAdsProvider);
            if (!m_allProviders.Contains(m_rewardAdsProvider))
            {
                m_allProviders.Add(m_rewardAdsProvider);
            }
            if (!m_allProviders.Contains(m_bannerAdsProvider))
            {
                m_allProviders.Add(m_bannerAdsProvider);
            }
            if (!m_allProviders.Contains(m_playableAdsProvider))
            {
                m_allProviders.Add(m_playableAdsProvider);
            }

            foreach (AdsProviderBase provider in m_allProviders)
            {
                provider.Init(this.gameObject);
            }
        }
        
        /// <summary>
        /// The same two steps run for fetched products, fetched inventory and a purchase, because
        /// any of them can change whether no-ads is owned.
        /// </summary>
        private void HandleProductsFetched()
        {
            ConfigureAdsEnabled();
            LoadBanner();
        }

        private void HandleProductPurchased()
        {
            ConfigureAdsEnabled();
            LoadBanner();
        }

        private void HandleInventoryFetched()
        {
            ConfigureAdsEnabled();
            LoadBanner();
        }

        /// <summary>
        /// Only the enabled state is set at start; no banner is requested until a market event,
        /// EnableBannerAds or GiveFreeNoAdsTime calls LoadBanner.
        /// </summary>
        protected void Start()
        {
            ConfigureAdsEnabled();
        }

        /// <summary>
        /// Ads are on exactly when no-ads has not been purchased; turning them off destroys the
        /// banner through SetAdsEnabled.
        /// </summary>
        private void ConfigureAdsEnabled()
        {
            bool hasPurchased = Umbrella.Instance.Market.HasPurchasedNoAds();
            SetAdsEnabled(!hasPurchased);
        }

        /// <summary>
        /// Only a change triggers LoadBanner, which loads when true and destroys a loading or
        /// showing banner when false.
        /// </summary>
        public void EnableBannerAds(bool enabled)
        {
            if (enabled != m_bannerAdsEnabled)
            {
                m_bannerAdsEnabled = enabled;
                LoadBanner();
            }
        }

        public AdsProviderBase GetBannerAdsProvider()
        {
            return m_bannerAdsProvider;
        }

        public AdsProviderBase GetInterstitialAdsProvider()
        {
            return m_interstitialAdsProvider;
        }
        
        public AdsProviderBase GetRewardsAdsProvider()
        {
            return m_rewardAdsProvider;
        }
        public AdsProviderBase GetPlayableAdsProvider()
        {
            return m_playableAdsProvider;
        }

        public bool AreBannerAdsEnabled() { return m_bannerAdsEnabled; }
        
        /// <summary>
        /// The list is empty until InitProviders fills it, so enabling before Initialise forwards
        /// nothing.
        /// </summary>
        protected void OnEnable()
        {
            foreach(AdsProviderBase provider in m_allProviders)
            {
                provider.OnEnable();
            }
        }

        protected void OnDisable()
        {
            foreach(AdsProviderBase provider in m_allProviders)
            {
                provider.OnDisable();
            }
        }

        public bool IsCrossPromotionInterstitialActive()
        {
            return m_crossPromotionInterstitialActive;
        }

        public void LoadInterstitial()
        {
            m_interstitialAdsProvider.LoadInterstitial();
        }

        public bool IsInterstitialReady()
        {
            return m_interstitialAdsProvider.IsInterstitialReady();
        }

        private int m_interstitialShowCount;
        private int m_interstitialShowMax = 4;
        /// <summary>
        /// Example with max 4: the counter starts at 4, so calls 1 to 4 decrement it to 0 and
        /// return false, and call 5 shows the ad and resets it to 4. A skipped call runs onFinish
        /// at once, so callers always get their callback. While ads are off or free time runs, a
        /// call is skipped the same way and leaves the counter as it is.
        /// </summary>
        public bool TryToShowInterstitial(string location, Action onFinish = null)
        {
            Debug.Log("RewardedVideo TryToShowInterstitial");
            if (!m_adsEnabled || DoesUserHaveFreeAdTime())
            {
                if (onFinish != null) onFinish();
                return false;
            }
            if (m_interstitialShowCount <= 0)
            {
                m_interstitialOnFinish = onFinish;
                m_currentInterstitialLocation = location;
                // The activity gets the request through its unityCallJava method; the plugin's
                // inthide or intFailed message later runs the stored onFinish through OnIntFinish.
                AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
                jo.Call("unityCallJava", "int");
                // The counter restarts at its maximum, so the next max calls are skipped again.
                m_interstitialShowCount = m_interstitialShowMax;
                return true;
            } else
            {
                m_interstitialShowCount--;
                if (onFinish != null) onFinish();
                return false;
            }
            
        }
        /// <summary>
        /// Every condition must hold, checked left to right, so the provider is only asked after
        /// the location check, ads enabled and free time pass. TryToShowInterstitial does not call
        /// this method, so callers decide whether to check it first.
        /// </summary>
        public bool CanShowIntersitial(string location)
        {
            return
                    m_adsCheckCanShow.CanShowInterstitialAtLocation(location) &&
                    m_adsEnabled  && 
                    !DoesUserHaveFreeAdTime() &&
                    m_interstitialAdsProvider.IsInterstitialReady() &&
                    !m_interstitialAdsProvider.IsInterstitialPlacementCapped( location )
            ;
        }

        /// <summary>
        /// The flag is cleared and the event sent before the action runs, so the action sees the
        /// cross-promotion as finished.
        /// </summary>
        private void CrossPromotionFinished( Action action ) 
        {
            Debug.Log("RewardedVideo CrossPromotionFinished");
            m_crossPromotionInterstitialActive = false;
            AdEvents.SendCrossPromotionAdShownEvent(m_currentInterstitialLocation);
            if (action != null) action();
        }

        /// <summary>
        /// Sends the same showvideo message as ShowUserRequestedAd, and the plugin's rewardedvideo
        /// reply completes it with Finished through OnRewardedVideo. The location is kept for the
        /// playable provider-event analytics.
        /// </summary>
        public void ShowPlayableAd(Action<VideoResult> onFinish, string location)
        {
            Debug.Log("RewardedVideo ShowPlayableAd");
            m_onFinish = onFinish;
            m_currentPlayableAdLocation = location;
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            jo.Call("unityCallJava", "showvideo");
        }

        /// <summary>
        /// Returns true for every location.
        /// </summary>
        public bool CanShowPlayableAd(string location)
        {
            return true;
        }

        /// <summary>
        /// Returns true for every location.
        /// </summary>
        public bool CanShowUserRequestedAd(string location)
        {
            return true;
        }

        /// <summary>
        /// Returns true as soon as the message is sent; the outcome comes only through onFinish.
        /// </summary>
        public bool ShowUserRequestedAd(string location, Action<VideoResult> onFinish)
        {
            Debug.Log("RewardedVideo ShowUserRequestedAd");
            // The plugin's "rewardedvideo" message completes this callback with Finished, and its
            // "rewardedvideoFailed" message opens a popup and completes it with Failed.
            m_onFinish = onFinish;
            m_currentAdRewardLocation = location;
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            jo.Call("unityCallJava", "showvideo");
            return true;
        }
        
        /// <summary>
        /// Unity does not call this by name, so the owner must forward OnApplicationPause to it.
        /// </summary>
        public void DoOnApplicationPause(bool isPaused)
        {
            foreach(AdsProviderBase provider in m_allProviders)
            {
                provider.OnApplicationPause(isPaused);
            }
        }

        public bool GetAdsEnabled()
        {
            return m_adsEnabled;
        }
        
        /// <summary>
        /// Turning ads off destroys the banner at once; turning them on only sets the flag, and the
        /// banner waits for the next LoadBanner.
        /// </summary>
        private void SetAdsEnabled(bool enabled)
        {
            m_adsEnabled = enabled;

            if(!m_adsEnabled)
            {
                DestroyBanner();
            }
        }

        public void OnPurchasedNoAds()
        {
            ConfigureAdsEnabled();
        }
        
        /// <summary>
        /// A repeated start keeps m_adStarted true; WaitLoadBanner waits on this flag through
        /// IsAdRunning before retrying.
        /// </summary>
        public void OnAdStarted()
        {
            if( m_adStarted )
            {
                return;
            }
            m_adStarted = true;
        }
        
        /// <summary>
        /// A finish without a matching start changes nothing.
        /// </summary>
        public void OnAdFinished()
        {
            if( !m_adStarted )
            {
                return;
            }
            m_adStarted = false;
        }

        /// <summary>
        /// A provider that throws ends the loop, and the exception is swallowed, so providers after
        /// it in the list receive no consent value.
        /// </summary>
        public void SetConsent(bool consented)
        {
            try
            {
                foreach (AdsProviderBase provider in m_allProviders)
                {
                    provider.SetConsent(consented);
                }
            }
            catch
            {
            }
        }

        #region Banner
        
        /// <summary>
        /// Example: ads and banners enabled, no free time and no request pending, so the flag is
        /// set and the provider loads. A second call before a result returns with no new request.
        /// </summary>
        public void LoadBanner()
        {
            // At its expiry DoesUserHaveFreeAdTime clears the end time and reloads the banner
            // itself, so only a free time that still runs counts here.
            bool freeTime = DoesUserHaveFreeAdTime() && m_freeNoAdsEndTime > 0;
            // If free time has just expired, the nested LoadBanner call in DoesUserHaveFreeAdTime
            // may already have set the flag, so this call then makes no second request.
            if (m_adsEnabled && m_bannerAdsEnabled && !freeTime)
            {
                if (!m_bannerLoadingOrShowing)
                {
                    m_bannerLoadingOrShowing = true;
                    m_bannerAdsProvider.LoadBanner();
                }
            }
            else if (m_bannerLoadingOrShowing)
            {
                DestroyBanner();
            }
        }

        public void SetBannerPosition(BannerPosition pos)
        {
            m_bannerAdsProvider.SetBannerPosition(pos);
        }

        /// <summary>
        /// The guard flag is cleared last, after the provider, timer and cross-promotion display
        /// are torn down, so the next LoadBanner can request again.
        /// </summary>
        public void DestroyBanner()
        {
            m_bannerAdsProvider.DestroyBanner();
            StopBannerCountDownTimer();
            m_bannerLoaded = false;
            if (m_crossPromotionDisplay != null)
            {
                m_crossPromotionDisplay.BannerDestroy();
            }
            m_bannerLoadingOrShowing = false;
        }

        /// <summary>
        /// bannerCountUpTime is in milliseconds, so 30000 gives a 30 s wait before
        /// BannerDisplayedSuccess clears the guard and requests a fresh banner. A value of zero or
        /// less ends the coroutine at once, and the banner is not refreshed this way.
        /// </summary>
        private IEnumerator BannerCountDownTimer()
        {
            float countUpTime = Umbrella.Instance.GameSettings.GetGameSettings().adSettings.bannerCountUpTime / 1000f;
            if (countUpTime > 0f)
            {
                yield return new WaitForSeconds(countUpTime);
                m_forceCheckForCrossPromoCounter = true;
                BannerDisplayedSuccess();
            }
        }

        /// <summary>
        /// The old timer is stopped first, so at most one count-down runs.
        /// </summary>
        private void StartBannerCountDownTimer()
        {
            StopBannerCountDownTimer();
            m_bannerCountDownTimerCoroutine = StartCoroutine(BannerCountDownTimer());
        }

        private void StopBannerCountDownTimer()
        {
            if (m_bannerCountDownTimerCoroutine != null)
            {
                StopCoroutine(m_bannerCountDownTimerCoroutine);
                m_bannerCountDownTimerCoroutine = null;
            }
        }

        /// <summary>
        /// Also reached when the banner's full screen is dismissed; either way the next LoadBanner
        /// requests a new banner.
        /// </summary>
        private void BannerDisplayedSuccess()
        {
            m_bannerLoadingOrShowing = false;
            StopBannerCountDownTimer();
            LoadBanner();
        }

        /// <summary>
        /// Retries at once, without the growing delay FailedLoadBanner uses.
        /// </summary>
        private void FailedLoadCrossPromoBanner()
        {
            m_bannerLoadingOrShowing = false;
            LoadBanner();
        }

        private void FailedLoadBanner()
        {
            m_bannerLoadingOrShowing = false;
            // Stops a reload that is already waiting, so only one is ever pending.
            if (m_bannerReloadCoroutine != null)
            {
                MonoSingleton<CoroutineHelper>.Instance.StopCoroutine(m_bannerReloadCoroutine);
            }
            m_bannerReloadCoroutine = WaitLoadBanner();
            // The retry runs on the CoroutineHelper object, not on this component, so
            // StopBannerCountDownTimer does not affect it.
            MonoSingleton<CoroutineHelper>.Instance.StartCoroutine(m_bannerReloadCoroutine);
        }

        #endregion

        /// <summary>
        /// A fixed 5 s wait with no growth between attempts.
        /// </summary>
        private IEnumerator WaitLoadInterstitial()
        {
            yield return new WaitForSeconds(AD_RELOAD_WAIT_TIME);
            LoadInterstitial();
        }

        /// <summary>
        /// Waits the current delay, then waits until no ad is running before retrying. The delay is
        /// doubled before the retry, so the next failure waits twice as long.
        /// </summary>
        private IEnumerator WaitLoadBanner()
        {
            yield return new WaitForSeconds(m_adReloadTime);
            yield return new WaitWhile(IsAdRunning);
            m_adReloadTime = m_adReloadTime * 2f;
            m_firstTimeBannerInit = false;
            LoadBanner();
        }

        private IEnumerator WaitRewardAdSkipped()
        {
            yield return new WaitForSeconds(REWARD_FAILED_WAIT);
            m_skippedWaitCoroutine = null;
        }

        /// <summary>
        /// timeToAdd is in milliseconds. Example: no period, now 1,000,000 and 60,000 added gives
        /// an end of 1,060,000; adding 60,000 again gives 1,120,000. LoadBanner then removes the
        /// banner for the free period.
        /// </summary>
        public void GiveFreeNoAdsTime(long timeToAdd)
        {
            if (m_freeNoAdsEndTime > 0)
            {
                m_freeNoAdsEndTime += timeToAdd;
            }
            else
            {
                m_freeNoAdsEndTime = timeToAdd + m_freeNoAdsEndTime + TimeUtils.GetEpochTimeMills();
            }
            LoadBanner();
        }

        /// <summary>
        /// Taken as an absolute epoch-millisecond end time: unlike GiveFreeNoAdsTime it adds no
        /// current time and does not reload the banner.
        /// </summary>
        public void SetFreeNoAdsTime(long time)
        {
            m_freeNoAdsEndTime = time;
        }

        public long GetFreeNoAdsTime()
        {
            return m_freeNoAdsEndTime;
        }

        /// <summary>
        /// Example: end 1,060,000 and now 1,060,001, so the end time is cleared, the banner
        /// reloaded and true still returned. The call that sees expiry counts as free time, and
        /// later calls return false.
        /// </summary>
        public bool DoesUserHaveFreeAdTime()
        {
            if (m_freeNoAdsEndTime <= 0)
            {
                return false;
            }
            if (TimeUtils.GetEpochTimeMills() <= m_freeNoAdsEndTime)
            {
                return true;
            }
            m_freeNoAdsEndTime = 0;
            LoadBanner();
            return true;
        }

        /// <summary>
        /// A one-shot call: any exception is logged and the callback is cleared either way.
        /// </summary>
        private void CallInterstitialCallback()
        {
            if (m_interstitialCallback != null)
            {
                try
                {
                    m_interstitialCallback();
                }
                catch (Exception e)
                {
                    Debug.LogError(e.ToString());
                }
            }
            m_interstitialCallback = null;
        }

        private void InterstitialReadyEvent()
        {
        }

        /// <summary>
        /// The waiting caller is released first, then a reload is scheduled 5 s later on the
        /// CoroutineHelper object.
        /// </summary>
        private void InterstitialLoadFailedEvent(string error)
        {
            CallInterstitialCallback();
            MonoSingleton<CoroutineHelper>.Instance.StartCoroutine(WaitLoadInterstitial());
        }

        private void InterstitialShowSuccessEvent()
        {
            Umbrella.Instance.Analytics.SendEvent("ad_interstitial_displayed", "location", m_currentInterstitialLocation);
        }

        /// <summary>
        /// Unlike a load failure, the show failure reloads immediately.
        /// </summary>
        private void InterstitialShowFailEvent(string error)
        {
            CallInterstitialCallback();
            LoadInterstitial();
            AnalyticsHandler.Param[] parameters = new AnalyticsHandler.Param[]
            {
                new AnalyticsHandler.Param() { name = "location", value = m_currentInterstitialLocation },
                new AnalyticsHandler.Param() { name = "ads_provider_error", value = error }
            };
            Umbrella.Instance.Analytics.SendEvent("ad_interstitial_show_failed", parameters);
            OnAdFinished();
            AdEvents.SendAdFailedShowEvent();
        }

        private void InterstitialAdClickedEvent()
        {
            Umbrella.Instance.Analytics.SendEvent("ad_interstitial_clicked", "location", m_currentInterstitialLocation);
        }

        private void InterstitialAdOpenedEvent()
        {
            OnAdStarted();
        }

        /// <summary>
        /// The ad is marked finished before the callback runs, so the callback sees AdStarted as
        /// false. interstitials_watched is a persisted count that starts at 0.
        /// </summary>
        private void InterstitialAdClosedEvent(string adUnit)
        {
            OnAdFinished();
            int watched = Umbrella.Instance.Core.GetInt("interstitials_watched", 0, null);
            watched++;
            Umbrella.Instance.Core.SetInt("interstitials_watched", watched, null);
            CallInterstitialCallback();
            LoadInterstitial();
            Umbrella.Instance.Analytics.SendEvent("ad_interstitial_closed", "location", m_currentInterstitialLocation);
            AdEvents.SendInterstitialAdShownEvent(m_currentInterstitialLocation);
            AdEvents.SendAdShownEvent(m_currentInterstitialLocation);
        }

        /// <summary>
        /// A successful load resets the retry delay to 5 s. If banners were turned off while
        /// loading, the provider's banner is removed directly; the count-down timer starts in both
        /// cases.
        /// </summary>
        private void BannerAdLoadedEvent()
        {
            m_bannerLoaded = true;
            m_adReloadTime = AD_RELOAD_WAIT_TIME;
            if (!m_bannerAdsEnabled)
            {
                m_bannerAdsProvider.DestroyBanner();
                m_bannerLoaded = false;
            }
            StartBannerCountDownTimer();
        }

        private void BannerAdLoadFailedEvent(string error)
        {
            FailedLoadBanner();
        }

        private void BannerAdClickedEvent()
        {
            Umbrella.Instance.Analytics.SendEvent("ad_banner_clicked");
        }

        private void BannerAdScreenPresentedEvent()
        {
        }

        /// <summary>
        /// Treated like a finished display, which leads to a fresh banner request.
        /// </summary>
        private void BannerAdScreenDismissedEvent()
        {
            BannerDisplayedSuccess();
        }

        private void BannerAdLeftApplicationEvent()
        {
        }

        private void CallRewardCallback(VideoResult result)
        {
            if (m_userRequestedVideoCallback != null)
            {
                try
                {
                    m_userRequestedVideoCallback(result);
                }
                catch (Exception e)
                {
                    Debug.LogError(e.ToString());
                }
            }
            m_userRequestedVideoCallback = null;
        }

        private void RewardedVideoAdOpenedEvent()
        {
            OnAdStarted();
        }

        /// <summary>
        /// If the reward already arrived, the callback completes with Finished here. Otherwise the
        /// closed flag waits for a later rewarded event, and the 2 s coroutine started here only
        /// clears its own handle.
        /// </summary>
        private void RewardedVideoAdClosedEvent()
        {
            Umbrella.Instance.Analytics.SendEvent("ad_reward_closed", "location", m_currentAdRewardLocation);
            if (m_rewardAdRewarded)
            {
                CallRewardCallback(VideoResult.Finished);
                AdEvents.SendRewardAdShownEvent(m_currentAdRewardLocation);
                AdEvents.SendAdShownEvent(m_currentAdRewardLocation);
                OnAdFinished();
                m_rewardAdRewarded = false;
                return;
            }
            m_rewardAdClosed = true;
            m_skippedWaitCoroutine = WaitRewardAdSkipped();
            MonoSingleton<CoroutineHelper>.Instance.StartCoroutine(m_skippedWaitCoroutine);
        }

        private void RewardedVideoStartEvent()
        {
        }

        private void RewardedVideoEndEvent()
        {
        }

        /// <summary>
        /// The mirror of the closed handler: completes when close came first, otherwise records the
        /// reward for the close to complete.
        /// </summary>
        private void RewardedVideoAdRewardedEvent(AdPlacement placement)
        {
            Umbrella.Instance.Analytics.SendEvent("ad_reward_rewarded", "location", m_currentAdRewardLocation);
            if (m_rewardAdClosed)
            {
                CallRewardCallback(VideoResult.Finished);
                AdEvents.SendRewardAdShownEvent(m_currentAdRewardLocation);
                AdEvents.SendAdShownEvent(m_currentAdRewardLocation);
                OnAdFinished();
                m_rewardAdClosed = false;
                return;
            }
            m_rewardAdRewarded = true;
        }

        /// <summary>
        /// The message joins code and text with no separator: 520 and "timeout" give "520timeout".
        /// Code 520 completes the callback with FailedNoInternet, any other code with Failed.
        /// </summary>
        private void RewardedVideoAdShowFailedEvent(int errorCode, string error)
        {
            AnalyticsHandler.Param[] parameters = new AnalyticsHandler.Param[]
            {
                new AnalyticsHandler.Param("location", m_currentAdRewardLocation),
                new AnalyticsHandler.Param("message", errorCode + error)
            };
            Umbrella.Instance.Analytics.SendEvent("ad_reward_failed", parameters);
            if (errorCode == ERROR_CODE_NO_INTERNET)
            {
                CallRewardCallback(VideoResult.FailedNoInternet);
            }
            else
            {
                CallRewardCallback(VideoResult.Failed);
            }
            OnAdFinished();
            AdEvents.SendAdFailedShowEvent();
        }

        private void RewardedVideoAvailabilityChangedEvent(bool available)
        {
        }

        private void RewardedVideoClickedEvent(AdPlacement adPlacement)
        {
        }

        private void CallPlayableCallback(VideoResult result)
        {
            if (m_playableAdVideoCallback != null)
            {
                try
                {
                    m_playableAdVideoCallback(result);
                }
                catch (Exception e)
                {
                    Debug.LogError(e.ToString());
                }
            }
            m_playableAdVideoCallback = null;
        }

        private void PlayableVideoAdStartedEvent()
        {
            OnAdStarted();
        }

        /// <summary>
        /// Unlike reward videos, a close with no recorded reward completes the callback with Failed
        /// at once; the shown events are sent in both cases.
        /// </summary>
        private void PlayableVideoAdClosedEvent()
        {
            OnAdFinished();
            Umbrella.Instance.Analytics.SendEvent("ad_playable_closed", "location", m_currentPlayableAdLocation);
            if (m_playableAdRewarded)
            {
                CallPlayableCallback(VideoResult.Finished);
                m_playableAdRewarded = false;
            }
            else
            {
                CallPlayableCallback(VideoResult.Failed);
            }
            AdEvents.SendPlayableAdShownEvent();
            AdEvents.SendAdShownEvent(m_currentPlayableAdLocation);
        }

        /// <summary>
        /// Counts only if it arrives before the closed event, which reads the flag.
        /// </summary>
        private void PlayableVideoAdRewardedEvent(AdPlacement placement)
        {
            Umbrella.Instance.Analytics.SendEvent("ad_playable_rewarded", "location", m_currentPlayableAdLocation);
            m_playableAdRewarded = true;
        }

        private void PlayableVideoAdShowFailedEvent(int errorCode, string error)
        {
            AnalyticsHandler.Param[] parameters = new AnalyticsHandler.Param[]
            {
                new AnalyticsHandler.Param("location", m_currentPlayableAdLocation),
                new AnalyticsHandler.Param("message", errorCode + error)
            };
            Umbrella.Instance.Analytics.SendEvent("ad_playable_failed", parameters);
            if (errorCode == ERROR_CODE_NO_INTERNET)
            {
                CallPlayableCallback(VideoResult.FailedNoInternet);
            }
            else
            {
                CallPlayableCallback(VideoResult.Failed);
            }
            OnAdFinished();
        }

        private void PlayableVideoClickedEvent(AdPlacement adPlacement)
        {
        }

        /// <summary>
        /// Registers the plugin listener with the activity and fills the interstitial counter, so
        /// the first max calls to TryToShowInterstitial are skipped.
        /// </summary>
        protected void Awake()
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            jo.Call("unitySetListener", new AndroidPluginCallback());
            m_interstitialShowCount = m_interstitialShowMax;
        }

        /// <summary>
        /// Runs the stored interstitial callback once; it is not wrapped in a try, so if it throws
        /// the clearing step is not reached and it stays stored.
        /// </summary>
        public void OnIntFinish()
        {
            if (m_interstitialOnFinish != null)
            {
                m_interstitialOnFinish();
                m_interstitialOnFinish = null;
            }
        }

        /// <summary>
        /// Completes the JNI callback with Finished and refills the interstitial counter, so a
        /// watched reward video postpones the next interstitial by a full cycle.
        /// </summary>
        public void OnRewardedVideo()
        {
            Debug.Log("RewardedVideo OnRewardedVideo");
            if (m_onFinish != null)
            {
                m_onFinish(VideoResult.Finished);
                m_onFinish = null;
            }
            m_interstitialShowCount = m_interstitialShowMax;
        }

        private bool IsAdRunning()
        {
            return m_adStarted;
        }

        /// <summary>
        /// Java calls call(msg) through the interface named in the base constructor. The messages
        /// are compared separately, but since they differ at most one branch runs, and a null msg
        /// throws at Equals.
        /// </summary>
        public class AndroidPluginCallback : AndroidJavaProxy
        {
            public AndroidPluginCallback() : base("com.selvolor.div.JavaCallUnity")
            {
            }

            public void call(string msg)
            {
                if (msg.Equals("rewardedvideo"))
                {
                    AdsManager.instance.OnRewardedVideo();
                }
                if (msg.Equals("inthide"))
                {
                    AdsManager.instance.OnIntFinish();
                }
                if (msg.Equals("intFailed"))
                {
                    AdsManager.instance.OnIntFinish();
                }
                if (msg.Equals("rewardedvideoFailed"))
                {
                    // Shows the no-ad popup, whose close handler does nothing, then completes the
                    // shared JNI callback with Failed and clears it.
                    PopUpBase.ShowPopup<PopUpInfo>("Prefabs/PopUps/PopUpInfo", NoConnectionClosed).Init("PopupNoConnection.NoAdToShow");
                    if (AdsManager.instance.m_onFinish != null)
                    {
                        AdsManager.instance.m_onFinish(VideoResult.Failed);
                        AdsManager.instance.m_onFinish = null;
                    }
                }
            }

            private void NoConnectionClosed()
            {
            }
        }
    }
}

/*
 * Tests the ads manager by starting it on a new GameObject, moving the engine clock with
 * Engine.RunFrames, and checking what the stubs print to a captured Console. Tests set the
 * placement settings through Umbrella, set AndroidJavaObject.hasAds to false so the plugin reports
 * no ad, and fire the providers' static events directly. Dispose clears each shared static so the
 * next test starts clean. Parallel runs are turned off because all tests share this state.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using DradaVia;
using DradaVia.Ads;
using DradaVia.Utils;
using FensaTec.Ads;
using MelneZo.GameSettings;
using ObdaTix.Events;
using RaldaTix;
using SYTEFEN.GDPR;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using Object = UnityEngine.Object;
using VideoResult = FensaTec.Ads.AdsManager.VideoResult;

// The engine, the providers' events, Umbrella and PlayerPrefs are shared by all tests.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// xUnit makes a new instance for each fact, so the constructor and Dispose wrap every test.
/// </summary>
public class AdsManagerTests : IDisposable
{
    private readonly GDPRManager m_gdprManager = new GDPRManager();
    /// <summary>
    /// Holds everything the stubs print during one test, so the counts from Printed start at zero
    /// in each test.
    /// </summary>
    private readonly StringWriter m_console = new StringWriter();
    /// <summary>
    /// Set by StartAds. Dispose reads its gameObject, so every test calls StartAds.
    /// </summary>
    private AdsManager m_ads;

    public AdsManagerTests()
    {
        // Sends Console output, including the stubs' prints, into m_console.
        Console.SetOut(m_console);
    }

    /// <summary>
    /// Starts the module as the example does.
    /// </summary>
    private AdsManager StartAds()
    {
        m_ads = new GameObject("AdsManager").AddComponent<AdsManager>();
        m_ads.Initialise();
        m_ads.SetGDPRManager(m_gdprManager);
        // Runs the engine with no elapsed time, so frame work queued during startup runs before
        // the test checks anything.
        Engine.RunFrames(0f);
        return m_ads;
    }

    private int Printed(string text)
    {
        // Regex.Escape makes the text match literally, including its '.' and '\n' characters. The
        // result is the number of non-overlapping matches in everything printed so far.
        return Regex.Matches(m_console.ToString(), Regex.Escape(text)).Count;
    }

    public void Dispose()
    {
        Object.Destroy(m_ads.gameObject);
        Object.Destroy(MonoSingleton<CoroutineHelper>.Instance.gameObject);
        // Sets every public static field of both types to null, which drops event handlers
        // assigned by tests such as the banner-failure test.
        foreach (Type type in new[] { typeof(AdsProviderBase), typeof(IronSourceEvents) })
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                field.SetValue(null, null);
            }
        }
        // Clears the private singleton so the next Umbrella.Instance builds fresh game settings.
        typeof(Umbrella).GetField("s_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        PlayerPrefs.DeleteAll();
        // Restores the plugin stub's default of always having an ad.
        AndroidJavaObject.hasAds = true;
    }

    [Fact]
    public void StartSharesOneIronSourceProviderAcrossPlacementsNamedInAnyCase()
    {
        // The two IronSource names differ only in letter case. The reward and playable names map
        // to plain base providers.
        Umbrella.Instance.GameSettings.GetGameSettings().adsPlacementProvider = new AdsPlacementProvider
        {
            interstitial = "ironsource", banner = "IRONSOURCE", reward = "MoPub", playable = "AppOnBoard"
        };
        StartAds();

        AdsProviderBase ironSource = m_ads.GetInterstitialAdsProvider();
        Assert.IsType<AdsProviderIronSource>(ironSource);
        Assert.Same(ironSource, m_ads.GetBannerAdsProvider());
        Assert.IsType<AdsProviderBase>(m_ads.GetRewardsAdsProvider());
        // The reward and playable slots hold two separate base instances.
        Assert.NotSame(m_ads.GetRewardsAdsProvider(), m_ads.GetPlayableAdsProvider());
        Assert.True(ironSource.DealInterstial && ironSource.DealBanners && !ironSource.DealRewards);
        Assert.True(m_ads.GetRewardsAdsProvider().DealRewards && m_ads.GetPlayableAdsProvider().DealPlayable);
        // A single init line listing both placements shows that one shared provider was set up
        // once.
        Assert.Equal(1, Printed("IronSource: init interstitial,banner\n"));
    }

    [Fact]
    public void StartWithoutPlacementSettingsGivesIronSourceAllButPlayable()
    {
        // With no placement settings, IronSource takes interstitial, banner and reward, and a base
        // provider takes playable.
        Umbrella.Instance.GameSettings.GetGameSettings().adsPlacementProvider = null;
        StartAds();

        AdsProviderBase ironSource = m_ads.GetInterstitialAdsProvider();
        Assert.IsType<AdsProviderIronSource>(ironSource);
        Assert.Same(ironSource, m_ads.GetBannerAdsProvider());
        Assert.Same(ironSource, m_ads.GetRewardsAdsProvider());
        Assert.IsType<AdsProviderBase>(m_ads.GetPlayableAdsProvider());
        Assert.Equal(1, Printed("IronSource: init interstitial,banner,rewardedVideo\n"));
    }

    [Fact]
    public void InterstitialShowsEveryFifthCallAndFinishesOnEitherAnswer()
    {
        StartAds();
        int finished = 0;
        // Calls one to four return false but still run the callback, so finished equals the call
        // number.
        for (int call = 1; call <= 4; call++)
        {
            Assert.False(m_ads.TryToShowInterstitial("level", () => finished++));
            Assert.Equal(call, finished);
        }
        // The fifth call shows the ad and reaches the plugin once.
        Assert.True(m_ads.TryToShowInterstitial("level", () => finished++));
        Assert.Equal(1, Printed("Android: unityCallJava int\n"));
        Assert.Equal(5, finished);

        // With no ad available, the fifth call of the next round still returns true and runs the
        // callback.
        AndroidJavaObject.hasAds = false;
        for (int call = 1; call <= 4; call++)
        {
            m_ads.TryToShowInterstitial("level");
        }
        Assert.True(m_ads.TryToShowInterstitial("level", () => finished++));
        Assert.Equal(6, finished);

        // After that round, one more call and a rewarded video leave the next four calls all
        // returning false.
        m_ads.TryToShowInterstitial("level");
        AndroidJavaObject.hasAds = true;
        m_ads.ShowUserRequestedAd("shop", null);
        for (int call = 1; call <= 4; call++)
        {
            Assert.False(m_ads.TryToShowInterstitial("level"));
        }

        // Free no-ads time and then the no-ads purchase each block the interstitial, and the
        // callback still runs, so finished goes 6, 7, 8.
        m_ads.GiveFreeNoAdsTime(60000);
        Assert.False(m_ads.TryToShowInterstitial("level", () => finished++));
        m_ads.SetFreeNoAdsTime(0);
        UnityPurchasing.TestPurchase(Market.NO_ADS_PRODUCT_ID);
        Assert.False(m_ads.TryToShowInterstitial("level", () => finished++));
        Assert.Equal(8, finished);
        // Only one more plugin interstitial call happened after the first check, across all the
        // calls since.
        Assert.Equal(2, Printed("Android: unityCallJava int\n"));
    }

    [Fact]
    public void RewardedVideoFinishesOrShowsTheNoAdPopup()
    {
        StartAds();
        VideoResult? result = null;
        Assert.True(m_ads.ShowUserRequestedAd("shop", r => result = r));
        Assert.Equal(VideoResult.Finished, result);

        result = null;
        // With no ad, the callback gets Failed and the no-ad popup is printed once.
        AndroidJavaObject.hasAds = false;
        m_ads.ShowUserRequestedAd("shop", r => result = r);
        Assert.Equal(VideoResult.Failed, result);
        Assert.Equal(1, Printed("PopUpInfo: PopupNoConnection.NoAdToShow"));
    }

    [Fact]
    public void PlayableAdFinishes()
    {
        StartAds();
        VideoResult? result = null;
        // The playable ad goes through the plugin's showvideo call and finishes.
        m_ads.ShowPlayableAd(r => result = r, "bonus");
        Assert.Equal(1, Printed("Android: unityCallJava showvideo"));
        Assert.Equal(VideoResult.Finished, result);
    }

    [Fact]
    public void InterstitialCanShowOnlyWhenLoadedAnsweredAndNoFreeTime()
    {
        StartAds();
        Assert.False(m_ads.IsInterstitialReady());
        // Even with consent answered, an interstitial that isn't loaded can't be shown.
        m_gdprManager.SetUserConsent(false);
        Assert.False(m_ads.CanShowIntersitial("level"));
        // Wipes PlayerPrefs so the answer given above is gone before loading.
        PlayerPrefs.DeleteAll();

        m_ads.LoadInterstitial();
        Assert.True(m_ads.IsInterstitialReady());
        Assert.False(m_ads.CanShowIntersitial("level"));
        // An answer is enough, even a refusal, so a loaded interstitial with no free time can now
        // be shown.
        m_gdprManager.SetUserConsent(false);
        Assert.True(m_ads.CanShowIntersitial("level"));

        m_ads.GiveFreeNoAdsTime(60000);
        Assert.False(m_ads.CanShowIntersitial("level"));
    }

    [Fact]
    public void InterstitialLoadFailureRetriesAfterFiveSeconds()
    {
        StartAds();
        // One load failure schedules a single retry. It doesn't happen at 4.9 s but does by 5.1 s.
        AdsProviderBase.OnInterstitialAdLoadFailedEvent("no fill");
        Engine.RunFrames(4.9f);
        Assert.Equal(0, Printed("IronSource: loadInterstitial"));
        Engine.RunFrames(0.2f);
        Assert.Equal(1, Printed("IronSource: loadInterstitial"));
    }

    [Fact]
    public void BannerLoadsWhenEnabledReloadsAfterCountUpAndIsDestroyedWhenDisabled()
    {
        StartAds();
        m_ads.EnableBannerAds(true);
        Assert.Equal(1, Printed("IronSource: loadBanner"));
        // A loaded banner reloads after ten seconds of run time.
        Engine.RunFrames(9.9f);
        Assert.Equal(1, Printed("IronSource: loadBanner"));
        Engine.RunFrames(0.2f);
        Assert.Equal(2, Printed("IronSource: loadBanner"));

        // Disabling destroys the banner and stops the reload: 11 more seconds bring no new load.
        m_ads.EnableBannerAds(false);
        Assert.Equal(1, Printed("IronSource: destroyBanner"));
        Engine.RunFrames(11f);
        Assert.Equal(2, Printed("IronSource: loadBanner"));
    }

    [Fact]
    public void BannerLoadFailureRetriesWithADoublingWait()
    {
        StartAds();
        // Each banner load now reports a failure. The first retry comes 5 s after the first load
        // and the next 10 s after that, so the wait doubles.
        IronSourceEvents.onBannerAdLoadedEvent = () => AdsProviderBase.OnBannerAdLoadFailedEvent("no fill");
        m_ads.EnableBannerAds(true);
        Engine.RunFrames(4.9f);
        Assert.Equal(1, Printed("IronSource: loadBanner"));
        Engine.RunFrames(0.2f);
        Assert.Equal(2, Printed("IronSource: loadBanner"));
        Engine.RunFrames(9.8f);
        Assert.Equal(2, Printed("IronSource: loadBanner"));
        Engine.RunFrames(0.2f);
        Assert.Equal(3, Printed("IronSource: loadBanner"));
    }

    [Fact]
    public void NoAdsPurchaseTurnsAdsOffAndDestroysTheBanner()
    {
        StartAds();
        m_ads.EnableBannerAds(true);
        Assert.True(m_ads.GetAdsEnabled());

        // The purchase turns ads off and destroys the banner without loading another one.
        UnityPurchasing.TestPurchase(Market.NO_ADS_PRODUCT_ID);
        Assert.False(m_ads.GetAdsEnabled());
        Assert.Equal(1, Printed("IronSource: destroyBanner"));
        Assert.Equal(1, Printed("IronSource: loadBanner"));
    }

    [Fact]
    public void FreeTimeExtendsAndAtExpiryIsTrueOnceThenBringsTheBannerBack()
    {
        StartAds();
        m_ads.EnableBannerAds(true);
        // Going by the sleeps below, the amounts are milliseconds: 300 plus 200 gives a 500 ms
        // end, which is extended rather than reset. Giving time also destroys the banner.
        m_ads.GiveFreeNoAdsTime(300);
        long end = m_ads.GetFreeNoAdsTime();
        m_ads.GiveFreeNoAdsTime(200);
        Assert.Equal(end + 200, m_ads.GetFreeNoAdsTime());
        Assert.True(m_ads.DoesUserHaveFreeAdTime());
        Assert.Equal(1, Printed("IronSource: destroyBanner"));

        // After 600 ms the time has run out. The first check still answers true, then reloads the
        // banner, and later checks answer false.
        Thread.Sleep(600);
        Assert.True(m_ads.DoesUserHaveFreeAdTime());
        Assert.False(m_ads.DoesUserHaveFreeAdTime());
        Assert.Equal(2, Printed("IronSource: loadBanner"));

        // Giving time again destroys the banner again. Once that time has passed, LoadBanner loads
        // it.
        m_ads.GiveFreeNoAdsTime(100);
        Thread.Sleep(200);
        m_ads.LoadBanner();
        Assert.Equal(3, Printed("IronSource: loadBanner"));
        Assert.Equal(2, Printed("IronSource: destroyBanner"));
    }

    [Fact]
    public void ProviderEventsFinishARewardedVideoOnceInEitherOrderAndCountClosedInterstitials()
    {
        StartAds();
        int shown = 0;
        Action<string> countShown = location => shown++;
        // AdEvents isn't reset in Dispose, so the handler is removed in finally.
        AdEvents.RewardAdShown += countShown;
        try
        {
            m_ads.ShowUserRequestedAd("shop", null);
            AdsProviderBase.OnRewardedVideoAdOpenedEvent();
            // A close before the reward leaves the ad started. The reward that follows finishes it
            // and fires RewardAdShown once.
            AdsProviderBase.OnRewardedVideoAdClosedEvent();
            Assert.True(m_ads.AdStarted);
            AdsProviderBase.OnRewardedVideoAdRewardedEvent(null);
            Assert.Equal(1, shown);
            Assert.False(m_ads.AdStarted);

            AdsProviderBase.OnRewardedVideoAdOpenedEvent();
            // In the reverse order, the reward finishes the ad and the later close adds nothing.
            AdsProviderBase.OnRewardedVideoAdRewardedEvent(null);
            AdsProviderBase.OnRewardedVideoAdClosedEvent();
            Assert.Equal(2, shown);
            Assert.False(m_ads.AdStarted);
            Assert.Equal(2, Printed("Analytics: ad_reward_rewarded location=shop"));
        }
        finally
        {
            AdEvents.RewardAdShown -= countShown;
        }

        // A closed interstitial adds one to the stored interstitials_watched counter.
        AdsProviderBase.OnInterstitialAdClosedEvent("interstitial");
        Assert.Equal(1, Umbrella.Instance.Core.GetInt("interstitials_watched", 0, null));
    }

    [Fact]
    public void AndroidPluginCallbackIgnoresAnUnknownMessage()
    {
        StartAds();
        VideoResult? result = null;
        // Sets a null listener on the stubbed activity, so the show below gets no answer from the
        // plugin. Only the callback driven by hand can finish it.
        new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity").Call("unitySetListener", (object)null);
        m_ads.ShowUserRequestedAd("shop", r => result = r);

        AdsManager.AndroidPluginCallback callback = new AdsManager.AndroidPluginCallback();
        // An unrecognised message leaves the pending video unanswered. "rewardedvideo" then
        // finishes it.
        callback.call("unknown");
        Assert.Null(result);
        callback.call("rewardedvideo");
        Assert.Equal(VideoResult.Finished, result);
    }
}

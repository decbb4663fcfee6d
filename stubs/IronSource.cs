// Stand-in for the IronSource SDK: the calls that AdsProviderIronSource makes, each printed on the
// console. Every load succeeds and reports its result through IronSourceEvents; nothing is capped.
using System;

public static class IronSourceAdUnits
{
    public const string REWARDED_VIDEO = "rewardedVideo";
    public const string INTERSTITIAL = "interstitial";
    public const string BANNER = "banner";
}

public enum IronSourceBannerPosition
{
    TOP = 1,
    BOTTOM = 2,
}

public static class IronSourceEvents
{
    public static Action onInterstitialAdReadyEvent;
    public static Action<string> onInterstitialAdLoadFailedEvent;
    public static Action onBannerAdLoadedEvent;
    public static Action<string> onBannerAdLoadFailedEvent;
}

public class IronSource
{
    private bool m_interstitialReady;

    public static IronSource Agent { get; } = new IronSource();

    public void init(params string[] adUnits)
    {
        Print("init " + string.Join(",", adUnits));
        m_interstitialReady = false;
    }

    public void loadInterstitial()
    {
        Print("loadInterstitial");
        m_interstitialReady = true;
        // The ready event fires inside the call, before it returns, unlike the IronSource SDK,
        // whose interstitial loads finish later.
        IronSourceEvents.onInterstitialAdReadyEvent?.Invoke();
    }

    public bool isInterstitialReady()
    {
        return m_interstitialReady;
    }

    public bool isInterstitialPlacementCapped(string placementName)
    {
        return false;
    }

    public void loadBanner()
    {
        Print("loadBanner");
        IronSourceEvents.onBannerAdLoadedEvent?.Invoke();
    }

    public void destroyBanner()
    {
        Print("destroyBanner");
    }

    public void setBannerPosition(IronSourceBannerPosition position)
    {
        Print("setBannerPosition " + position);
    }

    public void setConsent(bool consent)
    {
        Print("setConsent " + consent);
    }

    public void onApplicationPause(bool isPaused)
    {
        Print("onApplicationPause " + isPaused);
    }

    private static void Print(string call)
    {
        Console.WriteLine("IronSource: " + call);
    }
}

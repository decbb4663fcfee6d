// Does Unity's part and a game's calls: starts the ads module, then runs one command a line.
using System;
using System.Threading;
using CallaLio.CrossPromotion;
using FensaTec.Ads;
using SYTEFEN.GDPR;
using UnityEngine;

// Adding the component runs its Awake and OnEnable at once; its Start waits for the first frame
// that RunFrames runs.
AdsManager ads = new GameObject("AdsManager").AddComponent<AdsManager>();
GDPRManager gdprManager = new GDPRManager();
ads.Initialise();
ads.SetGDPRManager(gdprManager);
ads.SetCrossPromotionDisplay(new GameObject("CrossPromotion").AddComponent<CrossPromotionDisplay>());
// A zero-second call still runs one frame, so the new components get Start before the first
// command is read.
Engine.RunFrames(0f);

string line;
while ((line = Console.ReadLine()) != null)
{
    // Splits on spaces and drops empty pieces, so "  reward  shop" gives reward and shop; a blank
    // line gives no words and is skipped.
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
    {
        continue;
    }
    // Only the second word is used, and a missing one becomes the empty string, so "banner" alone
    // turns banners off and "free" alone fails to parse.
    string argument = words.Length > 1 ? words[1] : "";
    try
    {
        switch (words[0])
        {
            case "interstitial":
                Console.WriteLine("interstitial shown: " + ads.TryToShowInterstitial(argument, () => Console.WriteLine("interstitial finished")));
                break;
            case "canshow":
                Console.WriteLine("can show: " + ads.CanShowIntersitial(argument) + ", ready: " + ads.IsInterstitialReady());
                break;
            case "load":
                ads.LoadInterstitial();
                break;
            case "reward":
                ads.ShowUserRequestedAd(argument, result => Console.WriteLine("reward: " + result));
                break;
            case "playable":
                ads.ShowPlayableAd(result => Console.WriteLine("playable: " + result), argument);
                break;
            case "banner":
                ads.EnableBannerAds(argument == "on");
                break;
            case "position":
                ads.SetBannerPosition(argument == "top" ? AdsManager.BannerPosition.TOP : AdsManager.BannerPosition.BOTTOM);
                break;
            case "free":
                ads.GiveFreeNoAdsTime(long.Parse(argument));
                break;
            case "consent":
                // Stores the answer for the GDPR checks and also passes it to the ads module; any
                // word but "yes" counts as refusal.
                gdprManager.SetUserConsent(argument == "yes");
                ads.SetConsent(argument == "yes");
                break;
            case "pause":
                ads.DoOnApplicationPause(argument == "on");
                break;
            case "fill":
                // Sets whether the Android activity has ads; with anything but "on", its
                // interstitial and video requests answer with failure.
                AndroidJavaObject.hasAds = argument == "on";
                break;
            case "wait":
                // The limit is parsed again on each pass; "wait 1" sleeps about a second in steps
                // of 0.1 seconds, each advancing engine time by 0.1 seconds.
                for (float waited = 0f; waited < float.Parse(argument); waited += 0.1f)
                {
                    Thread.Sleep(100);
                    Engine.RunFrames(0.1f);
                }
                break;
            case "status":
                Console.WriteLine("ad started: " + ads.AdStarted + ", ads enabled: " + ads.GetAdsEnabled()
                    + ", banner ads enabled: " + ads.AreBannerAdsEnabled() + ", free time: " + ads.DoesUserHaveFreeAdTime()
                    + ", free no-ads end: " + ads.GetFreeNoAdsTime());
                break;
            default:
                Console.WriteLine("unknown command: " + words[0]);
                break;
        }
    }
    catch (FormatException)
    {
        // Reached from "free" and "wait" when the argument does not parse, including an empty one.
        Console.WriteLine("not a number: " + argument);
    }
    // Runs a frame after each command, so coroutines and callbacks it started make progress even
    // without "wait".
    Engine.RunFrames(0f);
}

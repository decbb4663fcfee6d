/*
 * Lets ad code report outcomes to the game through static C# events: each Send method raises its
 * event, passing the location where it takes one, and does nothing when no handler is subscribed.
 * Because these are events, code outside this class can only add or remove handlers; it cannot
 * raise or replace them.
 */
using System;

namespace ObdaTix.Events
{
    /// <summary>
    /// Tells the game about shown and failed ads.
    /// </summary>
    public static class AdEvents
    {
        public static event Action AdFailedShow;
        public static event Action<string> InterstitialAdShown;
        public static event Action<string> AdShown;
        public static event Action<string> RewardAdShown;
        public static event Action PlayableAdShown;
        public static event Action<string> CrossPromotionAdShown;

        public static void SendAdFailedShowEvent()
        {
            AdFailedShow?.Invoke();
        }

        public static void SendInterstitialAdShownEvent(string location)
        {
            InterstitialAdShown?.Invoke(location);
        }

        public static void SendAdShownEvent(string location)
        {
            AdShown?.Invoke(location);
        }

        public static void SendRewardAdShownEvent(string location)
        {
            RewardAdShown?.Invoke(location);
        }

        public static void SendPlayableAdShownEvent()
        {
            PlayableAdShown?.Invoke();
        }

        public static void SendCrossPromotionAdShownEvent(string location)
        {
            CrossPromotionAdShown?.Invoke(location);
        }
    }
}

namespace MelneZo.GameSettings
{
    /// <summary>
    /// The ad network's name for each placement type.
    /// </summary>
    public class AdsPlacementProvider
    {
        public string interstitial;
        public string banner;
        public string reward;
        public string playable;
    }
}

namespace MelneZo.GameSettings
{
    public class GameSettingsData
    {
        /// <summary>
        /// Null when the settings name no providers.
        /// </summary>
        public AdsPlacementProvider adsPlacementProvider;
        public AdSettings adSettings;
    }
}

using MelneZo.GameSettings;
using ObdaTix.Analytics;
using RaldaTix;

namespace DradaVia
{
    /// <summary>
    /// The game's one holder of its services.
    /// </summary>
    public class Umbrella
    {
        private static Umbrella s_instance;

        public GameSettingsManager GameSettings { get; } = new GameSettingsManager();
        public Market Market { get; } = new Market();
        public AnalyticsHandler Analytics { get; } = new AnalyticsHandler();
        public CoreStorage Core { get; } = new CoreStorage();

        public static Umbrella Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new Umbrella();
                    // The store answers while the instance is already there for its listeners.
                    s_instance.Market.Initialise();
                }
                return s_instance;
            }
        }
    }
}

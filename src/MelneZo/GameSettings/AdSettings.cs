namespace MelneZo.GameSettings
{
    public class AdSettings
    {
        /// <summary>
        /// Milliseconds that a banner shows before the next one loads.
        /// </summary>
        public int bannerCountUpTime;
    }
}

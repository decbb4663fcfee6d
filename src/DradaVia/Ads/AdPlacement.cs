/*
 * Carries a placement's name in the rewarded, clicked and playable ad events.
 */
namespace DradaVia.Ads
{
    public class AdPlacement
    {
        public string name;
    }
}

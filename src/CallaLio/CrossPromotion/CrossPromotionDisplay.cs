/*
 * Holds a cross-promotion banner; BannerDestroy deactivates it rather than destroying it, and
 * skips it when unset or destroyed.
 */
using UnityEngine;

namespace CallaLio.CrossPromotion
{
    public class CrossPromotionDisplay : MonoBehaviour
    {
        public GameObject m_crossPromotionBanner;

        public void BannerDestroy()
        {
            if (m_crossPromotionBanner != null)
            {
                m_crossPromotionBanner.SetActive(false);
            }
        }
    }
}

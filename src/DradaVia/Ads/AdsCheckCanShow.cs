using SYTEFEN.GDPR;

namespace DradaVia.Ads
{
    public class AdsCheckCanShow
    {
        private GDPRManager m_gdprManager;

        public void SetGDPRManager(GDPRManager gdprManager)
        {
            m_gdprManager = gdprManager;
        }

        /// <summary>
        /// False while a GDPR manager is set and its user has not answered.
        /// </summary>
        public bool CanShowInterstitialAtLocation(string location)
        {
            return m_gdprManager == null || m_gdprManager.HasUserAnswered();
        }
    }
}

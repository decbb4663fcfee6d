using UnityEngine;

namespace SYTEFEN.GDPR
{
    /// <summary>
    /// Keeps the user's GDPR answer: 1 for consent given, 0 for refused.
    /// </summary>
    public class GDPRManager
    {
        private const string CONSENT_KEY = "gdpr_consent";

        public void SetUserConsent(bool consented)
        {
            PlayerPrefs.SetInt(CONSENT_KEY, consented ? 1 : 0);
        }

        public bool HasUserAnswered()
        {
            return PlayerPrefs.GetInt(CONSENT_KEY, -1) >= 0;
        }
    }
}

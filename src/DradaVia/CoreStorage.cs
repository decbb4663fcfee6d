using UnityEngine;

namespace DradaVia
{
    /// <summary>
    /// Ints kept through PlayerPrefs. A section, where one is given, keeps its keys apart from the
    /// same keys elsewhere; null keeps the key as it is.
    /// </summary>
    public class CoreStorage
    {
        public int GetInt(string key, int defaultValue, string section)
        {
            return PlayerPrefs.GetInt(GetKey(key, section), defaultValue);
        }

        public void SetInt(string key, int value, string section)
        {
            PlayerPrefs.SetInt(GetKey(key, section), value);
        }

        private string GetKey(string key, string section)
        {
            return section == null ? key : section + "." + key;
        }
    }
}

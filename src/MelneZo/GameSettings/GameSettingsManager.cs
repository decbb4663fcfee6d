/*
 * Deserialises the settings JSON into GameSettingsData on the first call and returns that same
 * object afterwards.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace MelneZo.GameSettings
{
    /// <summary>
    /// Reads the settings that ship in Resources/GameSettings.json, once.
    /// </summary>
    public class GameSettingsManager
    {
        private GameSettingsData m_gameSettings;

        public GameSettingsData GetGameSettings()
        {
            if (m_gameSettings == null)
            {
                // If the file is missing, settingsFile is null and reading its text throws,
                // leaving the cache unset so a later call tries again.
                TextAsset settingsFile = Resources.Load<TextAsset>("GameSettings");
                m_gameSettings = JsonConvert.DeserializeObject<GameSettingsData>(settingsFile.text);
            }
            return m_gameSettings;
        }
    }
}

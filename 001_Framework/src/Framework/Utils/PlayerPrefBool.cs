using UnityEngine;

namespace Framework.Utils
{
    /// <summary>
    /// A bool kept in PlayerPrefs under a key, stored as 1 or 0.
    /// </summary>
    public class PlayerPrefBool
    {
        private readonly string _key;
        private readonly bool _defaultValue;

        public PlayerPrefBool(string key, bool defaultValue)
        {
            _key = key;
            _defaultValue = defaultValue;
        }

        public bool Value
        {
            get { return PlayerPrefs.GetInt(_key, _defaultValue ? 1 : 0) != 0; }
        }

        /// <summary>
        /// Stores the value and writes PlayerPrefs to disk at once.
        /// </summary>
        public bool ValueSave
        {
            set
            {
                PlayerPrefs.SetInt(_key, value ? 1 : 0);
                PlayerPrefs.Save();
            }
        }

        public static implicit operator bool(PlayerPrefBool pref)
        {
            return pref.Value;
        }
    }
}

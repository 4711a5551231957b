using UnityEngine;

namespace Framework.Utils
{
    /// <summary>
    /// An int kept in PlayerPrefs under a key.
    /// </summary>
    public class PlayerPrefInt
    {
        private readonly string _key;
        private readonly int _defaultValue;

        public PlayerPrefInt(string key, int defaultValue)
        {
            _key = key;
            _defaultValue = defaultValue;
        }

        public int Value
        {
            get { return PlayerPrefs.GetInt(_key, _defaultValue); }
        }

        /// <summary>
        /// Stores the value and writes PlayerPrefs to disk at once.
        /// </summary>
        public int ValueSave
        {
            set
            {
                PlayerPrefs.SetInt(_key, value);
                PlayerPrefs.Save();
            }
        }
    }
}

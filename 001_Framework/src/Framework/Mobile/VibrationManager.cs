using UnityEngine;

namespace Framework.Mobile
{
    /// <summary>
    /// Haptic feedback. This build has no device vibrator, so a vibration is printed instead.
    /// </summary>
    public class VibrationManager
    {
        private static VibrationManager _instance;

        public static VibrationManager Get
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new VibrationManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// While false, Vibrate does nothing.
        /// </summary>
        public bool Enabled { get; set; } = true;

        public void Vibrate(VibrationType type)
        {
            if (Enabled)
            {
                Debug.Log("[Vibration] " + type);
            }
        }
    }
}

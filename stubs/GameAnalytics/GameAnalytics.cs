// Stand-in for the GameAnalytics SDK: the GameAnalytics component, its settings (platform keys), Initialize and the events, printed.
using System.Collections.Generic;
using UnityEngine;

namespace GameAnalyticsSDK {
    public enum GAProgressionStatus { Undefined, Start, Complete, Fail }

    /// <summary>
    /// In this stub the settings are a plain object that is recreated whenever Host.ResetHooks
    /// runs, whereas in the SDK they are a ScriptableObject asset.
    /// </summary>
    public class Settings {
        public bool InfoLogBuild;
        public bool InfoLogEditor;
        public List<RuntimePlatform> Platforms = new List<RuntimePlatform>();
        public List<string> Build = new List<string>();
        internal List<string> GameKeys = new List<string>();
        internal List<string> SecretKeys = new List<string>();

        public void AddPlatform (RuntimePlatform platform) {
            Platforms.Add(platform);
            Build.Add("0.1");
            GameKeys.Add("");
            SecretKeys.Add("");
        }

        public void RemovePlatformAtIndex (int index) {
            Platforms.RemoveAt(index);
            Build.RemoveAt(index);
            GameKeys.RemoveAt(index);
            SecretKeys.RemoveAt(index);
        }

        public void UpdateGameKey (int index, string value) { GameKeys[index] = value; }
        public void UpdateSecretKey (int index, string value) { SecretKeys[index] = value; }
    }

    public class GameAnalytics : MonoBehaviour {
        public static Settings SettingsGA { get; private set; } = new Settings();

        static bool _initialized;

        static GameAnalytics () {
            Host.ResetHooks += () => { SettingsGA = new Settings(); _initialized = false; };
        }

        void Awake () {
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// This stub only logs each platform's key and build and marks itself ready, while the SDK
        /// starts a session and sends events to the GameAnalytics servers.
        /// </summary>
        public static void Initialize () {
            for (int i = 0; i < SettingsGA.Platforms.Count; i++) {
                Debug.Log($"[GameAnalytics] {SettingsGA.Platforms[i]}: game key {SettingsGA.GameKeys[i]}, build {SettingsGA.Build[i]}");
            }
            Debug.Log("[GameAnalytics] Initialized");
            _initialized = true;
        }

        public static void NewProgressionEvent (GAProgressionStatus progressionStatus, string progression01) {
            Send($"progression {progressionStatus}:{progression01}");
        }

        public static void NewProgressionEvent (GAProgressionStatus progressionStatus, string progression01, int score) {
            Send($"progression {progressionStatus}:{progression01} score {score}");
        }

        static void Send (string gaEvent) {
            if (_initialized) {
                Debug.Log("[GameAnalytics] Event " + gaEvent);
            } else {
                Debug.LogWarning("[GameAnalytics] Not initialized, event dropped: " + gaEvent);
            }
        }
    }
}

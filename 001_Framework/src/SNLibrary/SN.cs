using System;
using UnityEngine;

namespace SNLibrary
{
	public class SN
	{
		private static SocialPlatform _manager;

		public static T ManagerAs<T>() where T : SocialPlatform
		{
			return _manager as T;
		}

		public static SocialPlatform Manager => _manager;

		public static T Module<T>() where T : SocialModule
		{
			return _manager.Module<T>();
		}

		public static PlatformType PlatformType => _manager.platformType;

		public static bool Initialized => _manager != null;

		private static SocialSettings _settings = null;
		public static void Initialize(Action onComplete)
		{
			if (_manager != null)
			{
				onComplete.Invoke();
				return;
			}

			_settings = SocialSettings.Instance;
			if (_settings == null)
			{
				Debug.LogError("[SocialNetwork] Couldn't find SocialSettings scriptable object. Place it in the Resources folder!");
				return;
			}

			Debug.Log("[SocialNetwork] Initializing");

			PlatformType platform = GetPlatformType();

			// use the native manager if available in the build. Otherwise the default manager will be set.

			CreatePlatform(platform);
			_manager.settings = _settings;
			_manager.Init(onComplete);
		}

		static PlatformType GetPlatformType()
		{
			PlatformType platformType = PlatformType.Default;

#if UNITY_ANDROID && !UNITY_AMAZON
			platformType = PlatformType.GooglePlay;
#elif UNITY_AMAZON
		platformType = PlatformType.Amazon;
#elif UNITY_IOS
		platformType = PlatformType.GameCenter;
#elif UNITY_WEBPLAYER
		platformType = PlatformType.WebPlayer;
#endif
			if (_settings.globalSettings.forceChangeDefaultPlatform && platformType == PlatformType.Default)
			{
				platformType = _settings.globalSettings.forceDefaultPlatform;
			}

			return platformType;
		}

		static void CreatePlatform(PlatformType platformType)
		{
			if (platformType == PlatformType.GooglePlay)
			{
				Debug.Log("  -android mode");
				_manager = new GooglePlaySocialManager();
			}

			if (_manager == null)
			{
				Debug.Log("  -default mode");
				_manager = new DefaultSocialPlatform();
				// A platform forced in the settings keeps its type, so its modules are selected.
				if (!_settings.globalSettings.forceChangeDefaultPlatform)
				{
					platformType = PlatformType.Default;
				}
			}

			_manager.platformType = platformType;
		}
	}
}

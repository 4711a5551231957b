using System;
using System.Collections.Generic;
using SNLibrary.Secure;
using UnityEngine;
using Sirenix.OdinInspector;
using Sirenix.Serialization;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace SNLibrary
{
	public class SocialSettings : SerializedScriptableObject
	{
		private static SocialSettings _instance = null;

		public static SocialSettings Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = Resources.Load<SocialSettings>("SocialSettings");
				}

				return _instance;
			}
		}

		[Serializable]
		public class GlobalSettings
		{

			[LabelWidth(200)]
			public bool hasAndroidDownloadLink;

			[LabelWidth(200)]
			[ShowIf("hasAndroidDownloadLink", true)]
			public SecuredString androidAppPackage;

			[Tooltip("If android app is banned, then we can load file with new bundleId from url")]
			[ShowIf("hasAndroidDownloadLink", true)]
			[LabelWidth(200)]
			public SecuredString alternativeAndroidAppPackageUrl;

			[LabelWidth(200)]
			public bool hasIOSDownloadLink;

			[ShowIf("hasIOSDownloadLink", true)]
			[LabelWidth(200)]
			public SecuredString iosAppID;

			[ShowIf("hasIOSDownloadLink", true)]
			[Tooltip("If ios app is banned, then we can load file with new bundleId from url")]
			[LabelWidth(200)]
			public SecuredString alternativeIOSAppIDUrl;

			[Tooltip("Set platform which will used as default")]
			[LabelWidth(200)]

			public bool forceChangeDefaultPlatform;
			[LabelWidth(200)]
			[Indent]
			[ShowIf("forceChangeDefaultPlatform", true)]
			public PlatformType forceDefaultPlatform = PlatformType.Default;
		}

		[Serializable]
		public class DebugSettings
		{
			[Serializable]
			[ShowIf("platformType", PlatformType.Vk)]
			[HideLabel, Indent, InlineProperty]
			public class DebugVKSettings
			{
				public string appId = string.Empty;
				public string sid = string.Empty;
				public string secret = string.Empty;
				public string viewerId = string.Empty;
				public string authKey = string.Empty;
			}

			[Serializable]
			[ShowIf("platformType", PlatformType.Fb)]
			[HideLabel, Indent, InlineProperty]
			public class DebugFbSettings
			{
				public string fbAppId = string.Empty;
				public string signedRequest = string.Empty;
			}

			[Serializable]
			[ShowIf("platformType", PlatformType.Fb), ShowIf("platformType", PlatformType.Ok),
			 ShowIf("platformType", PlatformType.Vk)]
			public class ServerApiSettings
			{
				public bool devServerApi;
				public bool serverApiTestMode;
				[ShowIf("devServerApi", true)] public string devServerApiUrl = string.Empty;
			}

			public bool debugEnabled;
			public DebugVKSettings vkSettings;
			public DebugFbSettings fbSettings;
			public ServerApiSettings apiSettings;
			public PlatformType platformType = PlatformType.Default;
		}

		public GlobalSettings globalSettings;

		[OdinSerialize] public List<SocialModuleDefinition> activeModulesDefinition;
	}
}

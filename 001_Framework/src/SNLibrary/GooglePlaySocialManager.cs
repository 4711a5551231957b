/*
 * Google Play Games platform: it activates the Play Games client, authenticates at start and again
 * on demand, and keeps the outcome in _authenticated for modules such as the leaderboard one.
 */
using System;
using Framework.Localization;
using UnityEngine;
using GooglePlayGames;

namespace SNLibrary
{
	public class GooglePlaySocialManager : SocialPlatform
	{
		protected override void InternalInit(Action onComplete)
		{
			if (Debug.isDebugBuild)
			{
				Debug.Log("[AndroidManager] Enable debug mode");
				PlayGamesPlatform.DebugLogEnabled = true;
			}

			Debug.Log("[AndroidManager] Activate");
			PlayGamesPlatform.Activate();

			Debug.Log("[AndroidManager] Authenticate");
			PlayGamesPlatform.Instance.Authenticate(success =>
			{
				_authenticated = success;
				Debug.Log($"[AndroidManager] Authenticate success: {success}");
			});
			// This runs without waiting for the Authenticate callback, so modules begin
			// initializing while _authenticated may still be false.
			onComplete.Invoke();
		}

		public override void SignIn(Action onComplete)
		{
			if (!_authenticated)
			{
				// A new sign-in starts only when not already authenticated, and onComplete then
				// runs from the authentication callback whatever the result.
				PlayGamesPlatform.Instance.Authenticate(success =>
				{
					_authenticated = success;
					Debug.Log($"[AndroidManager] Authenticate success: {success}");
					onComplete.Invoke();
				});
			}
		}

		public override string Locale => LanguageUtils.GetSystemLanguage();

		public override void Moregames()
		{
			Application.OpenURL("market://search?q=pub:IxviTix");
		}
	}
}

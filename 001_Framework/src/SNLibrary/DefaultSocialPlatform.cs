/*
 * Fallback platform with no native service: it counts the user as signed in at once and takes its
 * locale and more-games link from the device and the sponsor settings.
 */
using System;
using Framework.Utils;
using Framework.Localization;
using UnityEngine;
using Beebyte.Obfuscator;

namespace SNLibrary
{
	public class DefaultSocialPlatform : SocialPlatform
	{
		protected override void InternalInit(Action onComplete)
		{
			// Completing synchronously lets SocialPlatform.Init go straight on to module
			// initialization.
			_authenticated = true;
			onComplete?.Invoke();
		}
		
		public override string Locale => LanguageUtils.GetSystemLanguage();

		public override void Moregames()
		{
			Framework.Utils.Domains.OpenUrlWithAnalytics(Module<InitializationDataModule>().sponsorUrl, "moregames");
		}
	}
}

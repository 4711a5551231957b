/*
 * Abstract base for social platforms. Init picks the implementation for platformType from each
 * active module definition, runs the subclass's InternalInit, and once that reports completion
 * initializes the modules one after another before calling the caller's callback. Module<T> later
 * finds modules by class, and the download-link helpers combine configured ids with ones fetched
 * at run time.
 */
using System;
using System.Collections.Generic;
using Beebyte.Obfuscator;
using SNLibrary.Secure;
using UnityEngine;

namespace SNLibrary
{
	public abstract class SocialPlatform
	{
		public PlatformType platformType;
		public SocialSettings settings;

		protected bool _authenticated;
		protected Action _onInitComplete;

		string _alternativeAndroidBundleId;
		string _alternativeIOSAppID;

		readonly List<SocialModule> _modules = new List<SocialModule>();

		public void Init(Action onComplete)
		{
			_onInitComplete = onComplete;

			foreach (var module in settings.activeModulesDefinition)
			{
				var moduleImpl = module.GetPlatformImplementation(platformType);

				// A null implementation, or one reporting IsSupported false, is left out, so
				// Module<T> returns null for it.
				if (moduleImpl == null || !moduleImpl.IsSupported)
					continue;

				_modules.Add(moduleImpl);
			}

			// The module list is filled before this call because InternalInit may complete
			// synchronously.
			InternalInit(() => { InitModules(0); });

			if (ShowAndroidDownloadLink())
				LoadAlternativeMobileAppBundleId();
		}

		private void LoadAlternativeMobileAppBundleId()
		{
			if (!string.IsNullOrEmpty(settings.globalSettings.alternativeAndroidAppPackageUrl))
			{
				SimpleWebLoader.Load(settings.globalSettings.alternativeAndroidAppPackageUrl, (string data) =>
				{
					_alternativeAndroidBundleId = data;
				}, data => { });
			}

			if (!string.IsNullOrEmpty(settings.globalSettings.alternativeIOSAppIDUrl))
			{
				SimpleWebLoader.Load(settings.globalSettings.alternativeIOSAppIDUrl, (string data) =>
				{
					_alternativeIOSAppID = data;
				}, data => { });
			}
		}

		public T As<T>() where T : SocialPlatform
		{
			return this as T;
		}

		protected abstract void InternalInit(Action onComplete);

		void InitModules(int index)
		{
			if (index < _modules.Count)
			{
				_modules[index].manager = this;
				// Each module's completion callback starts the next, so modules initialize
				// strictly in list order. With no modules, the stored init callback runs at once.
				_modules[index].Init(() => { InitModules(index + 1); });
			}
			else
			{
				_onInitComplete();
			}
		}

		public T Module<T>() where T : SocialModule
		{
			var searchType = typeof(T);
			foreach (var module in _modules)
			{
				for (
					var derived = module.GetType();
					derived != null;
					derived = derived.BaseType
				)
				{
					// This walks the base-type chain, so asking for a base class such as
					// ScoreModule returns the first module derived from it. Interfaces are not
					// matched.
					if (derived == searchType)
						return module as T;
				}
			}

			return null;
		}

		public bool Authenticated()
		{
			return _authenticated;
		}

		public virtual void SignIn(Action onComplete)
		{
		}

		public virtual void Moregames()
		{
		}

		public virtual string Locale => "en_US";

		public virtual bool CanInvite()
		{
			return false;
		}

		public virtual void Invite()
		{
		}

		public bool ShowSponsorLogo()
		{
			// This needs an InitializationDataModule among the loaded modules, otherwise it
			// dereferences null.
			return Module<InitializationDataModule>().showSponsorLogo;
		}

		public string GetSponsorUrl()
		{
			return Module<InitializationDataModule>().sponsorUrl;
		}

		public bool ShowAndroidDownloadLink()
		{
			return false;
		}

		public string GetAndroidDownloadLink()
		{
			// A non-empty id fetched from alternativeAndroidAppPackageUrl takes precedence over
			// the configured package, which is decrypted through SecuredString.ToString.
			string androidPackageId = string.IsNullOrEmpty(_alternativeAndroidBundleId)
				? settings.globalSettings.androidAppPackage.ToString()
				: _alternativeAndroidBundleId;
			return "market://details?id=" + androidPackageId;
		}

		public string GetIOSDownloadLink()
		{
			string iosAppId = string.IsNullOrEmpty(_alternativeIOSAppID)
				? settings.globalSettings.iosAppID.ToString()
				: _alternativeIOSAppID;
			return "https://itunes.apple.com/us/app/id" + iosAppId;
		}
	}
}

/*
 * Base for feature modules: each gets its owning platform in manager before Init, and reaches
 * sibling modules and the platform type through it.
 */
using System;
using Beebyte.Obfuscator;

namespace SNLibrary
{
	[Skip]
	public abstract class SocialModule
	{
		public SocialPlatform manager;

		public virtual bool IsSupported => true;

		public T Module<T>() where T : SocialModule
		{
			return manager.Module<T>();
		}

		public T ManagerAs<T>() where T : SocialPlatform
		{
			return manager.As<T>();
		}

		public PlatformType Platform => manager.platformType;

		public abstract void Init(Action onComplete);
	}
}

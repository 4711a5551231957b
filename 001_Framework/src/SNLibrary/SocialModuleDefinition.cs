/*
 * One feature slot in the settings, mapping each platform type to the module instance that
 * implements it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.Serialization;
using Beebyte.Obfuscator;

namespace SNLibrary
{
	[Serializable]
	public class SocialModuleDefinition
	{
		public Type moduleType;

		private static Dictionary<Type, List<Type>> _derivedClasses;
		private static List<Type> _socialModuleDerivedClasses;

		public Dictionary<PlatformType, SocialModule> networkModuleMap;

		public SocialModuleDefinition(Type moduleType)
		{
		}

		public SocialModule GetPlatformImplementation(PlatformType platform)
		{
			SocialModule implementation;
			// Platforms with no entry fall back to the Default entry, and if that is absent too,
			// the indexer throws KeyNotFoundException.
			if (networkModuleMap.TryGetValue(platform, out implementation))
				return implementation;

			//return the default implementation.
			return networkModuleMap[PlatformType.Default];
		}
	}
}

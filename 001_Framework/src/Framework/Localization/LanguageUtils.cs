/*
 * Converts between Language values and their two-letter codes, and asks Android's java.util.Locale
 * for the device language.
 */
using System;
using UnityEngine;

namespace Framework.Localization
{
	public class LanguageUtils
	{
		public static Language FromString(string locale)
		{
			switch (locale)
			{
			case "en": return Language.EN;
			case "es": return Language.ES;
			case "ru": return Language.RU;
			case "ua": return Language.UA;
			case "fr": return Language.FR;
			case "de": return Language.DE;
			case "ch": return Language.CH;
			case "kr": return Language.KR;
			// Any unknown code, null included, maps to EN, so this never throws.
			default: return Language.EN;
			}
		}

		public static string ToString(Language lang)
		{
			switch (lang)
			{
			case Language.EN: return "en";
			case Language.ES: return "es";
			case Language.RU: return "ru";
			case Language.UA: return "ua";
			case Language.FR: return "fr";
			case Language.DE: return "de";
			case Language.CH: return "ch";
			case Language.KR: return "kr";
			default: return "en";
			}
		}

		public static string GetSystemLanguage()
		{
			try
			{
				using (AndroidJavaClass cls_Locale = new AndroidJavaClass("java.util.Locale"))
				using (AndroidJavaObject obj_Locale = cls_Locale.CallStatic<AndroidJavaObject>("getDefault"))
				{
					return obj_Locale.Call<string>("getLanguage");
				}
			}
			catch (System.Exception)
			{
				// Any exception from the Java calls is caught, and "en" is returned instead.
				return "en";
			}
		}
	}
}

using System;
using System.Collections;
using Framework.Utils;
using UnityEngine;

namespace SNLibrary
{
	/// <summary>
	/// Downloads text through WWW on a hidden persistent object, so plain classes can load too.
	/// </summary>
	public class SimpleWebLoader : PersistentAutoSingleton<SimpleWebLoader>
	{
		/// <summary>
		/// Calls ok with the text, or fail with the error, once the request ends.
		/// </summary>
		public static void Load(string url, Action<string> ok, Action<string> fail)
		{
			Get.StartCoroutine(LoadCoroutine(url, ok, fail));
		}

		private static IEnumerator LoadCoroutine(string url, Action<string> ok, Action<string> fail)
		{
			WWW www = new WWW(url);
			yield return www;

			if (string.IsNullOrEmpty(www.error))
			{
				ok(www.text);
			}
			else
			{
				fail(www.error);
			}
		}
	}
}

/*
 * Parses the page URL's query once into a static key/value table for lookups. Initialize guards
 * the one-time parse. Later AddValue or SetRequestParameters calls only add keys that are not yet
 * present.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Framework.Utils
{
	public class GETParameters
	{
		private static Dictionary<string, string> _parameters = new Dictionary<string, string>();
		private static bool _initialized = false;

		public static void Initialize()
		{
			if(_initialized)
			{
				return;
			}
			_initialized = true;
			SetRequestParameters(Application.absoluteURL);
		}

		/// <summary>
		/// Empties the table but leaves _initialized set, so Initialize will not parse the URL
		/// again.
		/// </summary>
		public static void Clear()
		{
			_parameters.Clear();
		}

		public static bool HasKey(string key)
		{
			return _parameters.ContainsKey(key);
		}

		public static string GetValue(string key, string defaultValue = "")
		{
			if(HasKey(key))
			{
				return _parameters[key];
			}
			return defaultValue;
		}

		public static void AddValue(string key, string value)
		{
			if(!HasKey(key))
			{
				_parameters.Add(key, value);
			}
		}

		// parametersString : ?utm1=val1&utm2=val2
		public static void SetRequestParameters(string parametersString)
		{
			char[] firstLvlSep = new char[2];
			firstLvlSep[0] = '?'; firstLvlSep[1] = '&';

			string[] parametersList = parametersString.Split(firstLvlSep, System.StringSplitOptions.RemoveEmptyEntries);

			char[] secondLvlSep = new char[1];
			secondLvlSep[0] = '=';

			for(int i = 0; i < parametersList.Length; ++i)
			{
				// Only the first two '=' parts are used, so "x=1=2" stores x as "1". Text without
				// '=' becomes a key with an empty value, including any text before the first '?'.
				string[] parameterPair = parametersList[i].Split(secondLvlSep, System.StringSplitOptions.None);
				if(parameterPair.Length >= 2)
				{
					// A key seen twice, or already added, keeps its first value.
					AddValue(WWW.UnEscapeURL(parameterPair[0]), WWW.UnEscapeURL(parameterPair[1]));
				}
				else if(parameterPair.Length == 1)
				{
					AddValue(WWW.UnEscapeURL(parameterPair[0]), string.Empty);
				}
			}
		}
	}

}

/*
 * Small URL helpers: a fixed current domain of "localhost", matching domains against it, and
 * appending utm_campaign, utm_source and utm_medium parameters before opening a URL.
 */
using System;

using UnityEngine;

namespace Framework.Utils
{
	public class Domains
	{
		static string _currentDomain = null;
		public static string analyticsCampaign = string.Empty;

		public static void OpenUrl(string url) 
		{
			Application.OpenURL(url);
		}

		/// <summary>
		/// A domain matches when it appears at the start of the current domain or right after a
		/// dot. For example, "host" is found in "localhost" at index 5 after 'l', so it does not
		/// match.
		/// </summary>
		public static bool MatchDomains(params string[] domains)
		{
			string url = CurrentDomain;

			foreach (string domain in domains)
			{
				int index = url.IndexOf(domain.ToLower());
				if (index != -1)
				{
					if (index == 0)
					{
						return true;
					}
					else if (url[index-1] == '.')
					{
						return true;
					}
				}
			}

			return false;
		}

		public static string CurrentDomain 
		{
			get
			{
				// for local use
				_currentDomain = "localhost";

				return _currentDomain;
			}
		}

		public static string GetAnalyticsUrl(string url, string metric)
		{
			var fullUrl = url;
			if (analyticsCampaign != string.Empty)
				fullUrl += "?utm_campaign=" + analyticsCampaign + "&";
			else
				fullUrl += "?";

			fullUrl += "utm_source=" + CurrentDomain + "&utm_medium=" + metric;
			return fullUrl;
		}

		public static void OpenUrlWithAnalytics(string url, string metric)
		{
			OpenUrl(GetAnalyticsUrl(url, metric));
		}
	}
}

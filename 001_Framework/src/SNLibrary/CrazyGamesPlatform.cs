/*
 * Opens a "more games" site chosen by the host the game is running on, overriding
 * DefaultSocialPlatform's sponsor link.
 */
using Framework.Utils;
using UnityEngine;

namespace SNLibrary
{
	public class CrazyGamesPlatform : DefaultSocialPlatform
	{
		public override void Moregames()
		{
			var url = Domains.CurrentDomain.ToLower();
			string moreGamesUrl = string.Empty;

			// IndexOf is a substring test on the lowercased domain, so subdomains also match.
			// Checks run in order, the first hit wins, and the final else is the fallback.
			if (url.IndexOf("1001juegos.com") >= 0)
			{
				moreGamesUrl = "http://1001juegos.com";
			}
			else if (url.IndexOf("gioca.re") >= 0)
			{
				moreGamesUrl = "http://gioca.re";
			}
			else if (url.IndexOf("speelspelletjes.nl") >= 0)
			{
				moreGamesUrl = "http://speelspelletjes.nl";
			}
			else if (url.IndexOf("onlinegame.co.id") >= 0)
			{
				moreGamesUrl = "http://onlinegame.co.id";
			}
			else
			{
				moreGamesUrl = "http://crazygames.com";
			}

			if (!string.IsNullOrEmpty(moreGamesUrl))
			{
				Domains.OpenUrl(moreGamesUrl);
			}
		}
	}
}

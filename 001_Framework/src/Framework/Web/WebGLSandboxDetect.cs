/*
 * Fixed answers: popups allowed, never sandboxed, and the unsandbox step does nothing.
 */
using Framework.Utils;

namespace Framework.Web
{
	public class WebGLSandboxDetect
	{
		public static bool externalLinksBlocked = false;

		public static bool PopupsAllowed()
		{
			return true;
		}

		public static bool IsSandboxed()
		{
			return false;
		}

		public static void UnsandboxAndReloadIfNeeded()
		{
		}
	}
}

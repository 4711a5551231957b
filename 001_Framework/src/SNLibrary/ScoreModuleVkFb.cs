/*
 * Score module for the Vk and Fb platform types that only adds two share settings, shown in the
 * inspector when canShareScore is true.
 */
using Beebyte.Obfuscator;
using Sirenix.OdinInspector;

namespace SNLibrary
{
	[Skip]
	[SocialModuleImpl(PlatformType.Vk, PlatformType.Fb)]
	public class ScoreModuleVkFb : ScoreModule
	{
		[ShowIfOr("canShareScore", true)]
		[Indent]
		public string shareScoreText;

		[ShowIfOr("canShareScore", true)]
		[Indent]
		public string sharePhotoId;
	}
}

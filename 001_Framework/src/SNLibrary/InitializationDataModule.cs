/*
 * InitializationDataModule holds per-platform setup values edited in the inspector, and its Init
 * completes at once. Platform subclasses add their own credential fields and are bound through
 * SocialModuleImpl. The ShowIf and ShowIfOr attributes only control which fields the inspector
 * shows.
 */
using System;
using Sirenix.OdinInspector;
using Beebyte.Obfuscator;
using SNLibrary.Secure;

namespace SNLibrary {
  [Skip]
  public class InitializationDataModule : SocialModule {
    public bool showSponsorLogo = false;
    [Indent(1), ShowIf("showSponsorLogo", true)]
    public SecuredString sponsorUrl = "https://www.sponsor.example";

    /// <summary>
    /// Shown only when inEditorPlatform is Fb, Vk or Ok. The false argument is the animate flag.
    /// </summary>
    [ShowIfOr("inEditorPlatform", false, PlatformType.Fb, PlatformType.Vk, PlatformType.Ok)]
    public string serverApiSalt = string.Empty;

    public override void Init(Action onComplete) {
      onComplete();
    }
  }

  [Skip, SocialModuleImplAttribute(PlatformType.Newgrounds)]
  public class InitializationDataModuleNewgrounds : InitializationDataModule {
    public string apiId = string.Empty;
    public string encryptionKey = string.Empty;
    public string backupSessionId = string.Empty;
  }

  [Skip, SocialModuleImplAttribute(PlatformType.GameDistribution)]
  public class InitializationDataModuleGD : InitializationDataModule {
    public string gameKey = string.Empty;
    public string userId = string.Empty;
  }
}

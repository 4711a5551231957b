/*
 * InitializeModule finishes initialization immediately by calling onComplete. Its Vk and Fb
 * subclasses add nothing beyond binding to those platforms.
 */
using System;
using Beebyte.Obfuscator;
using Framework;

namespace SNLibrary {
  [Skip]
  public class InitializeModule : SocialModule {
    public override void Init(Action onComplete) {
      onComplete();
    }
  }

  [Skip, SocialModuleImplAttribute(PlatformType.Vk)]
  public class InitializeModuleVk : InitializeModule {
  }

  [Skip, SocialModuleImplAttribute(PlatformType.Fb)]
  public class InitializeModuleFb : InitializeModule {
  }
}

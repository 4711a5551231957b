/*
 * AdsModule throttles interstitial requests and leaves the actual showing to platform subclasses,
 * which are picked by their SocialModuleImpl platform list. ShowInterstitial counts every call and
 * reports whether the ad path ran. The Default subclass returns control to the game at once, and
 * the mobile subclass marks itself unsupported.
 */
using System;
using Sirenix.OdinInspector;
using Beebyte.Obfuscator;

namespace SNLibrary {
  [Skip]
  public class AdsModule : SocialModule {
    [LabelText("Skip First N Interstitial Calls")]
    public int skipFirstNCalls = default;
    public int showInterstitialEveryNCall = 2;

    /// <summary>
    /// Starts at -1 so the first ShowInterstitial call brings it to 0.
    /// </summary>
    protected int _interstitialCallCounter = -1;

    public override void Init(Action onComplete) {
      onComplete();
    }

    public bool ShowInterstitial(Action onReturnToGame = null) {
      ++_interstitialCallCounter;

      // Example with skip 1 and every 2: call index 0 returns false, 1 shows, 2 returns false, 3
      // shows. With every 0, all calls past the skip show.
      if (_interstitialCallCounter >= skipFirstNCalls) {
        if (showInterstitialEveryNCall != 0 && (_interstitialCallCounter - skipFirstNCalls) % showInterstitialEveryNCall != 0) {
          return false;
        }

        InterstitialImplementation(onReturnToGame);

        return true;
      }

      return false;
    }

    /// <summary>
    /// Called only when the throttle lets a call through. Overrides decide whether and when
    /// onReturnToGame runs.
    /// </summary>
    protected virtual void InterstitialImplementation(Action onReturnToGame) {
    }
  }

  [Skip]
  [SocialModuleImplAttribute(PlatformType.Default)]
  public class AdsModuleDefault : AdsModule {
    public int cpmstarPid = default;
    public int cpmstarSubPid = default;

    protected override void InterstitialImplementation(Action onReturnToGame) {
      onReturnToGame?.Invoke();
    }
  }

  [SocialModuleImplAttribute(PlatformType.Vk, PlatformType.Fb)]
  [Skip]
  public class AdsModuleVkFb : AdsModule {
  }

  [Skip]
  [SocialModuleImplAttribute(PlatformType.GameDistribution)]
  public class AdsModuleGd : AdsModule {
  }

  [Skip]
  [SocialModuleImplAttribute(PlatformType.GooglePlay, PlatformType.IOS)]
  public class AdsModuleMobile : AdsModule {
    public override bool IsSupported => false;
  }
}

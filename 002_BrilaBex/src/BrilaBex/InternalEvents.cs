/*
 * Static delegates used as an event bus inside the library; each one is null until something
 * subscribes, so invokers check first, as EnablePremium does.
 */
using System;

namespace BrilaBex
{
  internal class InternalEvents
  {
    public static Action<int, bool> OnGamePlayed;
    public static Action OnGameStarted;
    public static Action OnInterstitialShown;
    public static Action OnRewardedVideoShown;
    public static Action<string> onCrossPromoBannerClick;
    public static Action<string> onCrossPromoPopupClick;
    public static Action onPremiumEnabled;
  }
}

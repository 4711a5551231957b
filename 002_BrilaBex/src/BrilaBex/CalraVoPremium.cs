/*
 * Keeps a premium flag in PlayerPrefs under one key: EnablePremium writes 1, saves at once and
 * fires onPremiumEnabled, while IsPremium reads it back with 0 as the default.
 */
using UnityEngine;

namespace BrilaBex
{
  public class CalraVoPremium
  {
    private const string PREFS_PREMIUM = "CalraVo.IsPremium";

    public void EnablePremium()
    {
      if (IsPremium)
      {
        Debug.LogError("[CalraVoPremium] User is already premium, you should not be calling this method more than once, when the user bought your NO ADS in-app product");
        return;
      }

      Debug.Log("[CalraVoPremium] User is now PREMIUM");
      PlayerPrefs.SetInt(PREFS_PREMIUM, 1);
      PlayerPrefs.Save();

      if (InternalEvents.onPremiumEnabled != null)
        InternalEvents.onPremiumEnabled();
    }

    public bool IsPremium
    {
      get
      {
        return PlayerPrefs.GetInt(PREFS_PREMIUM, 0) == 1;
      }
    }
  }
}

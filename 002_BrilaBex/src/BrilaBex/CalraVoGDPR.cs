/*
 * Decides at startup whether personal data may be collected and reports the outcome through one
 * stored callback. Init either answers at once, when GDPR does not apply or MoPubAndroid already
 * allows collection, or instantiates the consent popup from CalraVo._instance and waits for its
 * onConsentGiven event. ConsentDialogCallback then passes the choice to the partner API, updates
 * CanCollectPii and invokes the stored callback. ShowSettingsDialog reuses the same popup in
 * settings mode and swaps the stored callback for one that only signals that the dialog closed.
 */
using System;
using UnityEngine;

namespace BrilaBex
{
  public class CalraVoGDPR
  {
    internal delegate void OnConsentDelegate(bool gdprApplicable, bool explicitConsent);

    private OnConsentDelegate _onConsentCallback;
    private CalraVoGDPRPopup _popupInstance;

    public CalraVoGDPR()
    {
      CanCollectPii = false;
    }

    public bool ConsentDialogVisible { get; private set; }

    internal void Init(OnConsentDelegate onConsent)
    {
      ConsentDialogVisible = false;
      _onConsentCallback = onConsent;

      // IsApplicable treats an unknown (null) applicability as not applicable, so that case takes
      // the no-dialog branch below.
      if (IsApplicable)
      {
        Debug.Log("[CalraVoGDPR] GDPR is applicable");
        
        if (!MoPubAndroid.CanCollectPersonalInfo)
        {
          ShowConsentDialog();
        }
        else
        {
          Debug.Log("[CalraVoGDPR] Consent is already given");
          CanCollectPii = true;
          onConsent(true, true);
        }
      }
      else
      {
        Debug.Log("[CalraVoGDPR] GDPR is not applicable");
        CanCollectPii = true;
        // Outside GDPR collection is allowed, yet both flags are reported false: gdprApplicable
        // false, explicitConsent false.
        _onConsentCallback(false, false);
      }
    }

    private void ShowConsentDialog()
    {
      Debug.Log("[CalraVoGDPR] Show consent dialog");
      ConsentDialogVisible = true;

      // Needs CalraVo._instance and its consent prefab to exist first.
      var popup = GameObject.Instantiate(CalraVo._instance._gdprConsentPrefab, Vector3.zero, Quaternion.identity);
      _popupInstance = popup.GetComponent<CalraVoGDPRPopup>();
      _popupInstance.onConsentGiven += ConsentDialogCallback;
    }

    private void ConsentDialogCallback(bool consentGiven)
    {
      Debug.Log("[CalraVoGDPR] Consent status " + consentGiven);
      ConsentDialogVisible = false;

      if (consentGiven)
        MoPubAndroid.PartnerApi.GrantConsent();
      else
        MoPubAndroid.PartnerApi.RevokeConsent();

      CanCollectPii = consentGiven;
      // The consent dialog is shown only where GDPR applies.
      _onConsentCallback(true, consentGiven);

      GameObject.Destroy(_popupInstance.gameObject);
    }

    public void ShowSettingsDialog(Action onSettingsClosed)
    {
      Debug.Log("[CalraVoGDPR] Show GDPR settings dialog");
      ConsentDialogVisible = true;

      var popup = GameObject.Instantiate(CalraVo._instance._gdprConsentPrefab, Vector3.zero, Quaternion.identity);
      _popupInstance = popup.GetComponent<CalraVoGDPRPopup>();
      _popupInstance.Initialize(true);

      // This replacement is never reset, so any later ConsentDialogCallback call reaches
      // onSettingsClosed rather than the callback given to Init.
      _onConsentCallback = (gdprApplicable, explicitConsent) => onSettingsClosed();

      _popupInstance.onConsentGiven += ConsentDialogCallback;
    }

    public bool IsApplicable { get { return (MoPubAndroid.IsGdprApplicable != null) ? MoPubAndroid.IsGdprApplicable.Value : false; } }
    public bool CanCollectPii { get; private set; }
  }
}

/*
 * Consent popup UI: each toggle change recomputes whether the play button is enabled, and a click
 * with the conditions met raises onConsentGiven(true) and destroys the popup. In settings mode the
 * age panel is hidden and only the consent toggle is required.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace BrilaBex
{

  public class CalraVoGDPRPopup : MonoBehaviour
  {
    public GDPRPlayButton playButton;
    public RectTransform agePanel;
    public Toggle ageToggle;
    public Toggle consentToggle;
    public RectTransform content;

    public Action<bool> onConsentGiven;
    private bool _isSettings;

    private void Start()
    {
      // A landscape device or a screen wider than tall gets large insets, for example 500 px left
      // and 300 px bottom through offsetMin.
      if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft || Input.deviceOrientation == DeviceOrientation.LandscapeRight || Screen.width > Screen.height)
      {
        content.offsetMin = new Vector2(500f, 300f);
        content.offsetMax = new Vector2(-500f, -250f);
      }

      playButton.ButtonEnabled = false;
    }

    public void Initialize(bool isSettingsPopup)
    {
      _isSettings = isSettingsPopup;
      playButton.RefreshButton(isSettingsPopup);
      if (isSettingsPopup)
        agePanel.gameObject.SetActive(false);
      else
        agePanel.gameObject.SetActive(true);
    }

    private void RefreshButtonState()
    {
      playButton.ButtonEnabled = (_isSettings || ageToggle.isOn) && consentToggle.isOn;
    }

    public void OnPlayClick()
    {
      // The same condition as RefreshButtonState is checked again, so a click does nothing unless
      // it holds.
      if ((_isSettings || ageToggle.isOn) && consentToggle.isOn)
      {
        if (onConsentGiven != null)
          onConsentGiven(true);
        Destroy(this.gameObject);
      }
    }

    public void OnAgeToggle(bool state)
    {
      RefreshButtonState();
    }

    public void OnConsentToggle(bool state)
    {
      RefreshButtonState();
    }
  }
}

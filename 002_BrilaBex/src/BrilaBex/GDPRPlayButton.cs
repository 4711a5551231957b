/*
 * Wraps the popup's Button so that enabling it also dims its label: enabled gives full alpha,
 * disabled uses disabledTextAlpha, 0.35 by default. RefreshButton switches the label between Play
 * and Close.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrilaBex
{
  public class GDPRPlayButton : MonoBehaviour
  {
    public Text text;
    private Button _btn;

    public float disabledTextAlpha = 0.35f;

    private void Awake()
    {
      _btn = GetComponent<Button>();
      ButtonEnabled = false;
    }

    public bool ButtonEnabled
    {
      get
      {
        return _btn.interactable;
      }
      set
      {
        _btn.interactable = value;
        Color col = text.color;
        col.a = value ? 1f : disabledTextAlpha;
        text.color = col;
      }
    }

    public void RefreshButton(bool isSettingsPopup)
    {
      if (isSettingsPopup)
        text.text = "Close";
      else
        text.text = "Play";
    }
  }
}

/*
 * Two-state toggle whose checked state shows disabledMark. MainMenu uses checked to mean the sound
 * or music is off.
 */
using UnityEngine;

public class CheckableButton : MonoBehaviour
{
    public GameObject disabledMark;

    #region code
    bool _checked;
    public bool Checked
    {
        get { return _checked; }
        set
        {
            _checked = value;
            disabledMark.SetActive(_checked);
        }
    }

    public void Toogle()
    {
        Checked = !Checked;
    }
    #endregion
}

/*
 * Shows one of two icon objects. The parameterless SwitchIcon moves to the second icon, and the
 * bool overload selects either.
 */
using UnityEngine;

public class SwitchableIconButton : MonoBehaviour
{
    public GameObject mainIcon;
    public GameObject secondIcon;

    public void SwitchIcon()
    {
        mainIcon.SetActive(false);
        secondIcon.SetActive(true);
    }

    public void SwitchIcon(bool state)
    {
        mainIcon.SetActive(!state);
        secondIcon.SetActive(state);
    }
}

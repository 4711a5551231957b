/*
 * Draws a column of four menu buttons, centered on screen, with Unity's immediate-mode GUI;
 * pressing Play attaches a component that is looked up by its type name to this object.
 */
using UnityEngine;

public class MainMenu : MonoBehaviour
{
    void Awake()
    {
        Debug.Log("[MainMenu] Awake");
    }

    private void OnGUI()
    {
        GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height));
        GUILayout.BeginHorizontal();
        // Flexible spaces on both sides of the horizontal and vertical groups push the button
        // column to the screen's center.
        GUILayout.FlexibleSpace();
        GUILayout.BeginVertical();
        GUILayout.FlexibleSpace();
        // Button returns true only on the frame of a click, so each click adds one more component.
        if (GUILayout.Button("Play", GUILayout.MinWidth(200))) {
            gameObject.AddComponent(System.Type.GetType("PlayGame"));
        }
        GUILayout.Button("Options", GUILayout.MinWidth(200));
        GUILayout.Button("About", GUILayout.MinWidth(200));
        GUILayout.Button("Exit", GUILayout.MinWidth(200));
        GUILayout.FlexibleSpace();
        GUILayout.EndVertical();
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        GUILayout.EndArea();
    }
}

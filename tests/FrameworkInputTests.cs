/*
 * Shared scene helpers for the framework tests, together with the input tests that use them. Fw
 * boots on the default portrait screen, builds an overlay canvas whose units are screen pixels,
 * places UI squares at pixel positions, makes sprites, compares vectors and sets private
 * serialized fields. InputProbe records one string per Update, so a test can read what a script
 * saw in each frame. The tests cover InputManager's virtual axes and buttons, touch reading and
 * its world-space delta, the VirtualButton component, and components that make a Button fire on
 * pointer down.
 */
using System;
using System.Collections.Generic;
using Framework.Input;
using Framework.States;
using Framework.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using InputManager = Framework.Input.InputManager;

// Scenes built in code for the framework tests, and the helpers they share.
static class Fw
{
    // On the default portrait screen.
    public static void Boot(Action build)
    {
        // The screen size carries over from one test to the next, so it is set before every boot.
        Host.SetScreen(1080, 1920);
        FwTest.Boot(build);
    }

    // A root overlay canvas whose scaler's reference is the default screen: canvas units are screen pixels.
    public static Canvas Canvas()
    {
        var canvas = new GameObject("Canvas").AddComponent<Canvas>();
        var scaler = canvas.gameObject.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1080, 1920);
        return canvas;
    }

    // A UI object centred on screen pixel (x, y), under a root canvas that fills the default screen.
    public static RectTransform Ui(string name, Component parent, float x, float y, float size = 100)
    {
        var rt = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
        rt.SetParent(parent.transform, false);
        rt.sizeDelta = new Vector2(size, size);
        // Position is set after parenting with worldPositionStays false, so it is the final world
        // position. On the canvas filling the default screen, that puts the rect's centre on pixel
        // (x, y).
        rt.position = new Vector3(x, y, 0);
        return rt;
    }

    /// <summary>
    /// With the pivot in the centre and the default 100 pixels per unit, a w×h sprite measures
    /// w/100 by h/100 units.
    /// </summary>
    public static Sprite Sprite(int w, int h) { return UnityEngine.Sprite.Create(new Texture2D(w, h), new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f)); }

    public static void Near(Vector3 expected, Vector3 actual)
    {
        // The tolerance is a distance of 0.001, enough for positions computed in floats.
        Assert.True(Vector3.Distance(expected, actual) < 1e-3f, "Expected " + expected + ", got " + actual);
    }

    // Sets a serialized field as the editor would.
    public static void Set(object target, string field, object value)
    {
        // DeclaredOnly lookups do not see private fields declared on a base class, so each type up
        // the chain is searched in turn; the most derived declaring type wins.
        for (var t = target.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
            if (f != null) { f.SetValue(target, value); return; }
        }
        // An unknown name throws, so a renamed field fails the test instead of leaving the object
        // unchanged.
        throw new ArgumentException(field);
    }
}

// Records, in each Update, what a script would read from the input.
class InputProbe : MonoBehaviour
{
    public Func<string> read;
    public readonly List<string> seen = new List<string>();
    /// <summary>
    /// read runs inside the probe's own Update, so it sees the input as a script would in that
    /// frame. It has to be assigned before the first Update runs.
    /// </summary>
    void Update() { seen.Add(read()); }
}

public class ClickTarget : MonoBehaviour
{
    public int hits;
    public void Hit() { hits++; }
    // An overload under the same name, which the Inspector would not bind.
    public void Hit(int count) { hits += count; }
}

public class FrameworkInputTests
{
    [Fact]
    public void VirtualAxisHoldsForTheFrameItIsSetAndButtonEdgesLastOneFrame()
    {
        Fw.Boot(() => {});
        Assert.Same(InputManager.RegisterVirtualAxis("Mouse X"), InputManager.RegisterVirtualAxis("Mouse X"));
        // The set value holds for the current frame: 0.5 reads back, SetAxisNegative then gives −1
        // raw, and one frame later the axis is back at 0.
        InputManager.SetAxis("Mouse X", 0.5f);
        Assert.Equal(0.5f, InputManager.GetAxis("Mouse X"));
        InputManager.SetAxisNegative("Mouse X");
        Assert.Equal(-1f, InputManager.GetAxisRaw("Mouse X"));
        Host.Frame();
        Assert.Equal(0f, InputManager.GetAxis("Mouse X"));

        // A button set down reads as down and held in that frame. The next frame it is held but no
        // longer down. After SetButtonUp the up edge likewise lasts one frame, and the button is
        // released.
        InputManager.SetButtonDown("Fire3");
        Assert.True(InputManager.GetButtonDown("Fire3"));
        Assert.True(InputManager.GetButton("Fire3"));
        Host.Frame();
        Assert.False(InputManager.GetButtonDown("Fire3"));
        Assert.True(InputManager.GetButton("Fire3"));
        InputManager.SetButtonUp("Fire3");
        Assert.True(InputManager.GetButtonUp("Fire3"));
        Host.Frame();
        Assert.False(InputManager.GetButtonUp("Fire3"));
        Assert.False(InputManager.GetButton("Fire3"));
    }

    [Fact]
    public void TouchesAreReadOncePerFrameAndTheirDeltaScalesToWorld()
    {
        InputProbe probe = null;
        Fw.Boot(() =>
        {
            var cam = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            cam.orthographic = true;
            cam.transform.position = new Vector3(0, 0, -10);
            var canvas = Fw.Canvas();
            // The pad is a 1080-pixel square centred at (540, 960), so the scripted touch
            // positions fall on it.
            Fw.Ui("Pad", canvas, 540, 960, 1080).gameObject.AddComponent<Image>();
            probe = new GameObject("Probe").AddComponent<InputProbe>();
            probe.read = () =>
            {
                var t = InputManager.GetTouch();
                return t.HasValue ? t.Value.phase + " " + t.Value.position + " " + InputManager.GetFixedTouchDeltaPosition(t.Value) : "none";
            };
        });

        // The last four probed frames hold the touch beginning, moving by 96 px, ending, and then
        // no touch after the wait.
        TestHost.Run("down Canvas/Pad 100 200", "drag Canvas/Pad 196 200", "up Canvas/Pad 196 200", "wait 0.02");

        Assert.Equal(new[] { "Began (100.00, 200.00) (0.00, 0.00)", "Moved (196.00, 200.00) (96.00, 0.00)", "Ended (196.00, 200.00) (0.00, 0.00)", "none" }, probe.seen.GetRange(probe.seen.Count - 4, 4));
        // An orthographic camera at Unity's default size of 5 shows 10 units over the 1920-pixel
        // screen height. One pixel is therefore 10/1920 units, and 96 px is 0.5 units.
        var world = InputManager.GetWorldSpaceTouchDeltaPosition(new Vector2(96, 0), Vector3.zero);
        Assert.Equal(96f * 10f / 1920f, world.x, 4);
        Assert.Empty(Host.Exceptions);
    }

    [Theory]
    [InlineData(VirtualButton.VirtualButtonType.Button, "Jump")]
    [InlineData(VirtualButton.VirtualButtonType.Axis, "Vertical")]
    public void VirtualButtonPressesAndReleasesItsInput(VirtualButton.VirtualButtonType type, string name)
    {
        VirtualButton button = null;
        InputProbe probe = null;
        Fw.Boot(() =>
        {
            button = Fw.Ui("Button", Fw.Canvas(), 300, 300).gameObject.AddComponent<VirtualButton>();
            button.type = type;
            // With positive off, an Axis button drives its axis to −1 while held.
            button.positive = false;
            button.virtualButtonName = name;
            probe = new GameObject("Probe").AddComponent<InputProbe>();
            probe.read = () => type == VirtualButton.VirtualButtonType.Axis ? InputManager.GetAxis(name).ToString()
                : InputManager.GetButtonDown(name) + "/" + InputManager.GetButton(name) + "/" + InputManager.GetButtonUp(name) + "/" + button.Down + "/" + button.Up;
        });

        TestHost.Run("down Canvas/Button/TouchZone 300 300", "wait 0.02", "up Canvas/Button/TouchZone 300 300", "wait 0.02");

        // The button string reads GetButtonDown/GetButton/GetButtonUp/Down/Up. The press shows
        // down and held for one frame, then only held, then the up edge for one frame, then
        // nothing. The axis reads −1 until the release, then 0.
        var expected = type == VirtualButton.VirtualButtonType.Axis ? new[] { "-1", "-1", "0", "0" }
            : new[] { "True/True/False/True/False", "False/True/False/False/False", "False/False/True/False/True", "False/False/False/False/False" };
        Assert.Equal(expected, probe.seen.GetRange(probe.seen.Count - 4, 4));
        // The TouchZone child that receives the touches has the same rect as the button.
        Assert.Equal(button.GetComponent<RectTransform>().rect, Host.Find("Canvas/Button/TouchZone").GetComponent<RectTransform>().rect);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void ReplacedButtonRunsItsOnClickTargetsOnPointerDownOnly()
    {
        ClickTarget target = null;
        Fw.Boot(() =>
        {
            var canvas = Fw.Canvas();
            target = canvas.gameObject.AddComponent<ClickTarget>();
            foreach (var name in new[] { "Manual", "Auto", "WebGLOnly" })
            {
                var button = Fw.Ui(name, canvas, 300, 300).gameObject.AddComponent<Button>();
                // Bound to UnityAction, the method group resolves to the parameterless Hit.
                button.onClick.AddPersistentListener(target.Hit);
                if (name == "Manual") button.gameObject.AddComponent<ReplaceButtonClickToDown>();
                else button.gameObject.AddComponent<AutoReplaceButtonClickToDown>().onlyInWebGLBuild = name == "WebGLOnly";
            }
        });
        Host.Frame();

        // A down then up on Manual counts one hit: the click at release adds nothing more.
        TestHost.Run("down Canvas/Manual 300 300", "up Canvas/Manual 300 300");
        Assert.Equal(1, target.hits);
        // A click on Manual and one on Auto add one hit each, 1 + 2 = 3.
        TestHost.Run("click Canvas/Manual", "click Canvas/Auto");
        Assert.Equal(3, target.hits);
        // With onlyInWebGLBuild set, no ReplaceButtonClickToDown is added, yet the click still
        // counts once, for 4.
        TestHost.Run("click Canvas/WebGLOnly");
        Assert.Equal(4, target.hits);
        Assert.Null(Host.Find("Canvas/WebGLOnly").GetComponent<ReplaceButtonClickToDown>());
        // A button that is not interactable gets no hit from a down or an up.
        Host.Find("Canvas/Manual").GetComponent<Button>().interactable = false;
        TestHost.Run("down Canvas/Manual 300 300", "up Canvas/Manual 300 300");
        Assert.Equal(4, target.hits);
        Assert.Empty(Host.Exceptions);
    }
}

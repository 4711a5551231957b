/*
 * Exercises UI components in scenes built through Fw.Boot. A virtual joystick is driven by
 * scripted touch commands, a full-screen fader runs over time, a UI line renderer's vertex output
 * is checked under each texture mode, and a grid controller sizes its cells. Each test steps
 * frames or waits with Host, then asserts on positions, alpha, UV coordinates and recorded
 * per-frame strings. FloatEq lets float sequences compare within a tolerance.
 */
using System.Linq;
using Framework.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using InputManager = Framework.Input.InputManager;

public class FrameworkUiTests
{
    // Joystick at (300, 265), knob and background children; a touch goes down at (300, 300) and drags 35 px right.
    [Theory]
    [InlineData(VirtualJoystick.PositionBehaviour.StaticAll, 0.7071f, 0.7071f, 0.7071f, 335, 300)]
    [InlineData(VirtualJoystick.PositionBehaviour.Floating, 1f, 0f, 0.5f, 335, 300)]
    [InlineData(VirtualJoystick.PositionBehaviour.StaticGraphics, 1f, 0f, 0.5f, 335, 265)]
    public void JoystickGivesAxisDistanceAndEdgesPerBehaviour(VirtualJoystick.PositionBehaviour behaviour, float ax, float ay, float distance, float knobX, float knobY)
    {
        VirtualJoystick stick = null;
        InputProbe probe = null;
        Fw.Boot(() =>
        {
            var root = Fw.Ui("Joystick", Fw.Canvas(), 300, 265, 400);
            stick = root.gameObject.AddComponent<VirtualJoystick>();
            stick.background = Fw.Ui("Background", root, 300, 265);
            stick.knob = Fw.Ui("Knob", stick.background, 300, 265);
            stick.behaviour = behaviour;
            probe = new GameObject("Probe").AddComponent<InputProbe>();
            // Each string starts with "on " on the activation frame and "off " on the deactivation
            // frame. It ends with the horizontal axis read through InputManager, to two decimals.
            // Release is checked against the last five strings recorded in probe.seen.
            probe.read = () => (stick.Activated ? "on " : stick.Deactivated ? "off " : "") + InputManager.GetAxis("Horizontal").ToString("0.00");
        });
        // Floating keeps the knob hidden until a touch. The other behaviours show it from the
        // start.
        Assert.Equal(behaviour != VirtualJoystick.PositionBehaviour.Floating, stick.knob.gameObject.activeSelf);

        TestHost.Run("down Canvas/Joystick/TouchZone 300 300", "drag Canvas/Joystick/TouchZone 335 300");

        // StaticAll measures from the centre (300, 265): the drag point is 35 right and 35 up, so
        // each axis is 0.7071. Floating and StaticGraphics measure from the touch-down point (300,
        // 300): the offset is (35, 0), so the axis is (1, 0). Both distances equal the offset
        // length over 70: 49.5/70 ≈ 0.7071 and 35/70 = 0.5.
        Assert.Equal(ax, stick.Axis.x, 3);
        Assert.Equal(ay, stick.Axis.y, 3);
        Assert.Equal(distance, stick.DistanceValue, 3);
        // Only StaticGraphics leaves the knob on the background's row, at (335, 265). The others
        // place it at the finger.
        Assert.Equal(new Vector3(knobX, knobY, 0), stick.knob.position);
        // Floating moves the background to the touch-down point.
        if (behaviour == VirtualJoystick.PositionBehaviour.Floating) Assert.Equal(new Vector3(300, 300, 0), stick.background.position);

        TestHost.Run("wait 0.02", "up Canvas/Joystick/TouchZone 335 300", "wait 0.02");
        var axis = ax.ToString("0.00");
        // The activation frame still reads axis 0. The axis is then seen on two frames, release
        // reads "off 0.00", and the next frame reads 0.00.
        Assert.Equal(new[] { "on 0.00", axis, axis, "off 0.00", "0.00" }, probe.seen.Skip(probe.seen.Count - 5));
        Assert.Equal(Vector2.zero, stick.Axis);
        // Floating hides the background again on release.
        Assert.Equal(behaviour != VirtualJoystick.PositionBehaviour.Floating, stick.background.gameObject.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void FaderFadesToItsAlphaThenCallsBackAndDestroysItself()
    {
        Fw.Boot(() => Fw.Canvas());
        int done = 0;
        // The fader's image is 1080x1920, the default screen size. Halfway through the 0.5 s fade,
        // alpha is 0.5 and the callback has not run.
        var fadeIn = FullScreenFader.Create(Color.black).FadeIn(0.5f, onComplete: () => done++);
        var image = fadeIn.GetComponent<Image>();
        Assert.Equal(new Vector2(1080, 1920), image.rectTransform.sizeDelta);
        Host.Wait(0.25f);
        Assert.Equal(0.5f, image.color.a, 2);
        Assert.Equal(0, done);
        Host.Wait(0.3f);
        Assert.Equal(1, done);
        // Unity's overloaded == reports the destroyed fader as null.
        Assert.True(fadeIn == null);

        // The asserts show this fade-out calls back once, keeps its object alive and ends at alpha
        // 0.25.
        var fadeOut = FullScreenFader.Create(Color.white).FadeOut(0.2f, 0.25f, false, () => done++);
        Host.Wait(0.5f);
        Assert.Equal(2, done);
        Assert.False(fadeOut == null);
        Assert.Equal(0.25f, fadeOut.QuadColor.a, 3);
        Assert.Empty(Host.Exceptions);
    }

    // Points (0,0) (10,0) (20,0), a gap at (30,0), then (40,0): three quads of half-width 1, the last from the gap point.
    [Theory]
    [InlineData(UILineRenderer.TextureMode.Fill, false, new[] { 0f, 10f, 10f, 20f, 30f, 40f })]
    [InlineData(UILineRenderer.TextureMode.Stretch, false, new[] { 0f, 1 / 4f, 1 / 4f, 2 / 4f, 3 / 4f, 1f })]
    [InlineData(UILineRenderer.TextureMode.PerSection, false, new[] { 0f, 1f, 0f, 1f, 0f, 1f })]
    [InlineData(UILineRenderer.TextureMode.StretchBetweenGaps, true, new[] { 1 / 3f, 2 / 3f, 2 / 3f, 1f, 0f, 1 / 3f })]
    [InlineData(UILineRenderer.TextureMode.StretchBetweenGaps, false, new[] { 0f, 0.5f, 0.5f, 1f, 0f, 1f })]
    public void LineRendererBuildsAQuadPerSegmentWithTheModesTextureCoordinates(UILineRenderer.TextureMode mode, bool loop, float[] u)
    {
        UILineRenderer line = null;
        Fw.Boot(() =>
        {
            line = Fw.Ui("Line", Fw.Canvas(), 540, 960).gameObject.AddComponent<UILineRenderer>();
            line.textureMode = mode;
            line.loopEndStartStreak = loop;
        });
        line.AddPoint(0, 0);
        line.AddPoint(10, 0);
        line.AddPoint(new Vector2(20, 0));
        line.AddGap(30, 0);
        line.AddPoint(40, 0);
        line.Redraw();

        var vh = line.vertexHelper;
        // Three quads of 4 vertices and 6 indices each.
        Assert.Equal(12, vh.currentVertCount);
        Assert.Equal(18, vh.currentIndexCount);
        var v = new UIVertex[12];
        for (int i = 0; i < 12; i++) vh.PopulateUIVertex(ref v[i], i);
        // Corners of the first segment, (0,0) to (10,0), widened by 1 on each side: bottom-left,
        // bottom-right, top-right, top-left.
        Assert.Equal(new[] { new Vector3(0, -1), new Vector3(10, -1), new Vector3(10, 1), new Vector3(0, 1) }, v.Take(4).Select(x => x.position));
        // The third quad's first vertex comes from the gap point (30, 0).
        Assert.Equal(new Vector3(30, -1), v[8].position);
        // u holds the start and end U of each quad, spread over its corners as start, end, end,
        // start. For example, Stretch divides distance by the total length 40, so the last quad
        // runs 30/40 = 0.75 to 1. With loop, StretchBetweenGaps joins the 10-long tail to the
        // 20-long head: the tail covers 0 to 1/3 and the head 1/3 to 1.
        var expected = Enumerable.Range(0, 3).SelectMany(q => new[] { u[2 * q], u[2 * q + 1], u[2 * q + 1], u[2 * q] });
        Assert.Equal(expected, v.Select(x => x.uv0.x), new FloatEq());

        // Clearing empties the vertex helper without calling Redraw.
        line.ClearPoints();
        Assert.Equal(0, line.vertexHelper.currentVertCount);
        Assert.Empty(Host.Exceptions);
    }

    // A tail streak of two segments, gap (30,0) to (50,0), runs on into the head streak (0,0) to (20,0): one span of 40.
    [Fact]
    public void LineRendererCarriesALongTailStreakIntoTheHeadStreak()
    {
        UILineRenderer line = null;
        Fw.Boot(() => line = Fw.Ui("Line", Fw.Canvas(), 540, 960).gameObject.AddComponent<UILineRenderer>());
        line.textureMode = UILineRenderer.TextureMode.StretchBetweenGaps;
        line.AddPoint(0, 0);
        line.AddPoint(10, 0);
        line.AddPoint(20, 0);
        line.AddGap(30, 0);
        line.AddPoint(40, 0);
        line.AddPoint(50, 0);
        line.Redraw();

        var v = new UIVertex[16];
        for (int i = 0; i < 16; i++) line.vertexHelper.PopulateUIVertex(ref v[i], i);
        // The tail, 30 to 50 (20 long), and the head, 0 to 20 (20 long), share a span of 40. The
        // tail's quads take 0 to 0.5 and the head's take 0.5 to 1. Vertices come in point order,
        // so the head's values come first.
        var u = new[] { 0.5f, 0.75f, 0.75f, 1f, 0f, 0.25f, 0.25f, 0.5f };
        Assert.Equal(Enumerable.Range(0, 4).SelectMany(q => new[] { u[2 * q], u[2 * q + 1], u[2 * q + 1], u[2 * q] }), v.Select(x => x.uv0.x), new FloatEq());
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void FlexibleGridSizesCellsToFillItsColumnsOrRows()
    {
        GridLayoutGroup columns = null, rows = null;
        Fw.Boot(() =>
        {
            var canvas = Fw.Canvas();
            columns = Fw.Ui("Columns", canvas, 540, 960).gameObject.AddComponent<GridLayoutGroup>();
            ((RectTransform)columns.transform).sizeDelta = new Vector2(500, 800);
            columns.padding = new RectOffset(10, 10, 0, 0);
            columns.spacing = new Vector2(20, 0);
            columns.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            columns.constraintCount = 4;
            // A ratio of 1.5 gives cells 1.5 times as tall as wide, so 100 wide gives 150.
            columns.gameObject.AddComponent<UIFlexibleGridController>().cellAspectRatio = 1.5f;

            rows = Fw.Ui("Rows", canvas, 540, 960).gameObject.AddComponent<GridLayoutGroup>();
            ((RectTransform)rows.transform).sizeDelta = new Vector2(500, 470);
            rows.constraint = GridLayoutGroup.Constraint.FixedRowCount;
            rows.constraintCount = 4;
            var grid = rows.gameObject.AddComponent<UIFlexibleGridController>();
            // Cells are twice as tall as wide. With four rows in a height of 470, the cells are
            // 117 tall and 58.5 wide. Because default spacing is not kept, the leftover 470 −
            // 4·117 = 2 is split over 3 gaps, giving 2/3.
            grid.cellAspectRatio = 2f;
            grid.keepDefaultSpacing = false;
        });
        Host.Frame();

        Assert.Equal(new Vector2(100, 150), columns.cellSize);
        Assert.Equal(new Vector2(58.5f, 117f), rows.cellSize);
        Assert.Equal(2f / 3f, rows.spacing.y, 4);
        Assert.Empty(Host.Exceptions);
    }
}

/// <summary>
/// Treats floats within 1e-4 as equal. GetHashCode returns 0 so that any two values counted as
/// equal also share a hash.
/// </summary>
class FloatEq : System.Collections.Generic.IEqualityComparer<float>
{
    public bool Equals(float a, float b) { return System.Math.Abs(a - b) < 1e-4f; }
    public int GetHashCode(float f) { return 0; }
}

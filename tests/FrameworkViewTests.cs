/*
 * Exercises camera and view components against a main camera from MainCamera: an orthographic
 * camera at z −10 fitting a 1080x1920 design. Tests change the screen with Host.SetScreen and then
 * wait, so resize-driven components update before the asserts. Dispose puts the screen back to
 * 1080x1920, which keeps one test's size out of the next.
 */
using Framework.View;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class FrameworkViewTests : System.IDisposable
{
    // The screen outlives Host.Reset: put back the default for the next test.
    public void Dispose() { Host.SetScreen(1080, 1920); }

    // The main camera, orthographic at (0,0,-10) with a resize detector, fitting a 1080x1920 design at 100 pixels per unit.
    static CameraEx MainCamera()
    {
        var go = new GameObject("Main Camera") { tag = "MainCamera" };
        go.AddComponent<Camera>().orthographic = true;
        go.transform.position = new Vector3(0, 0, -10);
        go.AddComponent<ScreenResizeDetector>();
        var ex = go.AddComponent<CameraEx>();
        ex.designSize = new Vector2(1080, 1920);
        return ex;
    }

    /// <summary>
    /// Fw.Sprite is given the size in pixels. The scale asserts read a 200x100 sprite as 2x1 units.
    /// </summary>
    static SpriteRenderer SpriteObject(string name, int w, int h)
    {
        var sr = new GameObject(name).AddComponent<SpriteRenderer>();
        sr.sprite = Fw.Sprite(w, h);
        return sr;
    }

    [Fact]
    public void CameraFitsTheDesignZoomsAndGivesAndSetsItsEdges()
    {
        CameraEx cam = null;
        Fw.Boot(() =>
        {
            cam = MainCamera();
            cam.designSize = new Vector2(1280, 720);
            cam.transform.position = new Vector3(1, 2, -10);
        });
        Assert.Same(cam, CameraEx.Get);
        // The 1280-wide design has a half width of 6.4 units. Dividing by the screen aspect
        // 1080/1920 = 0.5625 gives the orthographic size that fits the width.
        Assert.Equal(6.4f / 0.5625f, cam.camera.orthographicSize, 4);

        cam.fitWidthOrHeight = 1;
        cam.Zoom = 2;
        Host.Frame();
        // Fitting the height of 720 gives a half height of 3.6, and zoom 2 halves it to 1.8. The
        // visible half width is then 1.8 × 0.5625 = 1.0125 around (1, 2).
        Assert.Equal(1.8f, cam.camera.orthographicSize, 4);
        Assert.Equal(7.2f, cam.ScreenHeight, 4);
        Assert.Equal(3.6f * 0.5625f, cam.ScreenWidthZoomed, 4);
        var rect = cam.VisibleRect;
        Fw.Near(new Vector3(1 - 1.0125f, 2 - 1.8f), rect.min);
        Fw.Near(new Vector3(1 + 1.0125f, 2 + 1.8f), rect.max);

        cam.transform.position = new Vector3(3, 0, -10);
        Assert.Equal(3 + 1.0125f, cam.Right, 4);
        Assert.Equal(3 - 1.0125f, cam.Left, 4);
        Assert.Equal(1.8f, cam.Top, 4);
        Assert.Equal(-1.8f, cam.Bottom, 4);
        // Setting an edge moves the camera: Left = 0 puts its centre at x = 1.0125.
        cam.Left = 0;
        Assert.Equal(0f, cam.Left, 4);
        Assert.Equal(1.0125f, cam.transform.position.x, 4);
        cam.Right = 5;
        Assert.Equal(5f, cam.Right, 4);
        cam.Top = 1;
        Assert.Equal(1f, cam.Top, 4);
        cam.Bottom = -2;
        Assert.Equal(-2f, cam.Bottom, 4);

        Host.SetScreen(1920, 1080);
        Host.Frame();
        // In landscape the height fit keeps 1.8, and the zoomed width grows to 3.6 × 16/9 = 6.4.
        Assert.Equal(1.8f, cam.camera.orthographicSize, 4);
        Assert.Equal(3.6f * 16f / 9f, cam.ScreenWidthZoomed, 3);
        Assert.Empty(Host.Exceptions);
    }

    [Theory]
    [InlineData(UpdateMethod.LateUpdate, 30f, 6)]
    [InlineData(UpdateMethod.FixedUpdate, 25f, 5)]
    public void FollowMovesTheCameraTowardItsTargetsEachUpdate(UpdateMethod method, float smoothness, int steps)
    {
        CameraFollow follow = null;
        Fw.Boot(() =>
        {
            follow = MainCamera().gameObject.AddComponent<CameraFollow>();
            follow.updateMethod = method;
            follow.smoothness = smoothness;
            // The asserts expect the camera to head for (6, 3), keeping z at −10. The null target
            // is accepted without an exception.
            follow.AddTarget(new GameObject("A") { transform = { position = new Vector3(4, 2, 5) } }.transform);
            follow.AddTarget(new GameObject("B") { transform = { position = new Vector3(8, 2, 5) } }.transform, 0, 2);
            follow.AddTarget((Transform)null);
        });

        Host.Wait(0.1f);

        // Matches updates that each close half the remaining gap: 6 LateUpdates in 0.1 s give k =
        // 1 − 1/64, and 5 FixedUpdates give 1 − 1/32.
        float k = 1 - Mathf.Pow(0.5f, steps);
        Fw.Near(new Vector3(6 * k, 3 * k, -10), follow.transform.position);

        // A disabled axis holds the camera where it is while the other one keeps following.
        follow.followHorizontal = false;
        Vector3 held = follow.transform.position;
        Host.Wait(0.1f);
        Assert.Equal(held.x, follow.transform.position.x);
        Assert.True(follow.transform.position.y > held.y);
        follow.followVertical = false;
        held = follow.transform.position;
        Host.Wait(0.1f);
        Assert.Equal(held, follow.transform.position);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void PerspectiveCameraMovesToItsZoomAndDepthEvenWhenItsRectIsReadFirst()
    {
        CameraEx cam = null;
        Fw.Boot(() =>
        {
            var go = new GameObject("Main Camera") { tag = "MainCamera" };
            go.AddComponent<Camera>();
            cam = go.AddComponent<CameraEx>();
        });
        // depth is how far the camera starts beyond the default depth of 1.
        float depth = -cam.transform.position.z - 1;
        Assert.True(depth > 0);

        cam.Zoom = 2;
        _ = cam.VisibleRect;
        Host.Frame();
        // Zoom 2 halves the part beyond the default depth, and reading VisibleRect before the
        // frame does not stop the move. Raising DefaultDepth to 3 moves the base while the zoomed
        // part stays the same.
        Assert.Equal(-(1 + depth / 2), cam.transform.position.z, 4);
        cam.DefaultDepth = 3;
        _ = cam.VisibleRect;
        Host.Frame();
        Assert.Equal(-(3 + depth / 2), cam.transform.position.z, 4);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void ShakerMovesTheCameraThenRestoresIt()
    {
        CameraShaker shaker = null;
        Fw.Boot(() =>
        {
            shaker = MainCamera().gameObject.AddComponent<CameraShaker>();
            shaker.restorePositionWhenFinished = true;
        });
        Assert.Same(shaker, CameraShaker.Get);

        // A shake from 20 units away leaves the camera in place. One from 4 units away moves it,
        // but only in x and y. After it ends, the position is restored.
        shaker.ShakeFromPoint(new Vector3(20, 0, 0), 10, 1, 0.1f);
        Host.Frame();
        Assert.Equal(new Vector3(0, 0, -10), shaker.transform.position);

        shaker.ShakeFromPoint(new Vector3(4, 0, 0), 10, 1, 0.1f);
        Host.Wait(0.05f);
        Assert.NotEqual(new Vector3(0, 0, -10), shaker.transform.position);
        Assert.Equal(-10f, shaker.transform.position.z);
        Host.Wait(0.2f);
        Assert.Equal(new Vector3(0, 0, -10), shaker.transform.position);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void ZoomToFitKeepsTheFarthestTargetInsideTheMargin()
    {
        CameraEx cam = null;
        Fw.Boot(() =>
        {
            cam = MainCamera();
            cam.gameObject.AddComponent<CameraFollow>().AddTarget(new GameObject("Far") { transform = { position = new Vector3(-8, 0, 0) } }.transform);
            var zoom = cam.gameObject.AddComponent<CameraZoomToFitTargets>();
            zoom.minZoom = 0.1f;
            zoom.zoomOutSmoothness = 0.5f;
        });

        Host.Frame();

        // The half width 5.4 times a 0.9 margin, over the target's distance 8, gives the zoom
        // needed. One frame with smoothness 0.5 covers half the way from 1.
        float target = 5.4f * 0.9f / 8f;
        Assert.Equal(1 + (target - 1) * 0.5f, cam.Zoom, 4);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void ResizeDetectorTellsOnceWhenTheScreenSizeChanges()
    {
        ScreenResizeDetector detector = null;
        Fw.Boot(() => detector = MainCamera().GetComponent<ScreenResizeDetector>());
        int calls = 0;
        detector.screenResized.AddListener(() => calls++);

        // A second with an unchanged screen fires nothing. One change fires exactly once.
        Host.Wait(1f);
        Assert.Equal(0, calls);
        Host.SetScreen(1920, 1080);
        Host.Wait(1f);
        Assert.Equal(1, calls);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void MinMaxSizeScalesTheElementToItsPhysicalLimitsOnResize()
    {
        RectTransform panel = null;
        Fw.Boot(() =>
        {
            MainCamera();
            panel = Fw.Ui("Panel", Fw.Canvas(), 540, 960, 1000);
            panel.sizeDelta = new Vector2(1000, 200);
            var limits = panel.gameObject.AddComponent<CanvasElementMinMaxSize>();
            limits.maxWidth = 152;
            limits.proportionalScale = true;
        });
        Host.SetScreen(2160, 3840);
        Host.Wait(1f);
        // Proportional scaling applies the same factor to x and y. On the small screen the element
        // goes back to scale one.
        Assert.Equal(0.42f, panel.localScale.x, 4);
        Assert.Equal(0.42f, panel.localScale.y, 4);

        Host.SetScreen(540, 960);
        Host.Wait(1f);
        Assert.Equal(Vector3.one, panel.localScale);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void CanvasPositionsMapToWorldAndBack()
    {
        Canvas canvas = null;
        CameraEx cam = null;
        Fw.Boot(() => { cam = MainCamera(); canvas = Fw.Canvas(); });

        // The default overlay canvas maps canvas positions straight to world. With a camera, world
        // (2.7, −4.8) maps to (270, −480), which is 100 pixels per unit.
        Assert.Equal(new Vector3(100, 200, 0), CanvasUtils.CanvasPositionToWorld(canvas, null, new Vector2(100, 200)));
        Assert.Equal("(270.00, -480.00)", CanvasUtils.WorldToCanvasPosition(canvas, cam.camera, new Vector3(2.7f, -4.8f, 0)).ToString());
        canvas.renderMode = RenderMode.ScreenSpaceCamera;
        Assert.Equal(new Vector3(100, 200, 0), CanvasUtils.CanvasPositionToWorld(canvas, cam.camera, new Vector2(100, 200)));
        canvas.worldCamera = cam.camera;
        // Once the canvas has a world camera, (100, 200) becomes ((100 − 540)/100, (200 −
        // 960)/100) = (−4.4, −7.6), so canvas space is centred on the screen middle. WorldSpace
        // gives the same result.
        Fw.Near(new Vector3(-4.4f, -7.6f, 0), CanvasUtils.CanvasPositionToWorld(canvas, cam.camera, new Vector2(100, 200)));
        canvas.renderMode = RenderMode.WorldSpace;
        Fw.Near(new Vector3(-4.4f, -7.6f, 0), CanvasUtils.CanvasPositionToWorld(canvas, cam.camera, new Vector2(100, 200)));
    }

    [Fact]
    public void FullscreenSpriteCoversTheViewAndFollowsAResize()
    {
        SpriteRenderer stretch = null, proportional = null;
        Fw.Boot(() =>
        {
            MainCamera();
            stretch = SpriteObject("Stretch", 200, 100);
            stretch.gameObject.AddComponent<SpriteFullscreenResize>();
            proportional = SpriteObject("Proportional", 200, 100);
            proportional.gameObject.AddComponent<SpriteFullscreenResize>().resizeType = SpriteResizeType.Proportional;
        });
        // The view is 10.8 by 19.2 units. Stretch scales the 2x1 sprite to 5.4 by 19.2.
        // Proportional uses one factor for both axes.
        Fw.Near(new Vector3(5.4f, 19.2f, 1), stretch.transform.localScale);
        Fw.Near(new Vector3(19.2f, 19.2f, 1), proportional.transform.localScale);

        Host.SetScreen(1920, 1080);
        Host.Wait(1f);

        // In landscape the view height is 10.8 × 1080/1920 = 6.075, so stretch becomes 5.4 by
        // 6.075.
        Fw.Near(new Vector3(5.4f, 6.075f, 1), stretch.transform.localScale);
        Fw.Near(new Vector3(5.4f, 5.4f, 1), proportional.transform.localScale);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void StretchedSpriteGrowsByItsShareOfTheScreenChange()
    {
        SpriteRenderer sprite = null;
        Fw.Boot(() =>
        {
            MainCamera();
            sprite = SpriteObject("Sprite", 100, 100);
            var stretch = sprite.gameObject.AddComponent<SpriteStretchWithScreen>();
            // Each axis gets its own share of the screen change: full for x and half for y.
            stretch.xAxisStretch = 1;
            stretch.yAxisStretch = 0.5f;
        });

        Host.SetScreen(1080, 2160);
        Host.Wait(1f);

        Fw.Near(new Vector3(2, 3.2f, 1), sprite.transform.localScale);
        Assert.Empty(Host.Exceptions);
    }
}

/*
 * Builds tile scrollers, their camera-driven resizer, the bounds helpers and the mesh trail
 * renderer in code, then checks the transforms, child counts and mesh data they produce. Scroller
 * makes a TileScroller for a tile object and an area in world units. The tests change its offsets,
 * tiling flags, scale, sorting order and tile, then run a frame so the changes take effect. The
 * trail tests move the object over several frames and read the mesh it generates.
 */
using System.Linq;
using Framework.Graphics;
using Framework.View;
using UnityEngine;
using Xunit;

public class FrameworkGraphicsTests : System.IDisposable
{
    // The screen outlives Host.Reset: put back the default for the next test.
    public void Dispose() { Host.SetScreen(1080, 1920); }

    static TileScroller Scroller(Object tile, float width, float height)
    {
        var scroller = new GameObject("Tiles").AddComponent<TileScroller>();
        scroller.TileObject = tile;
        scroller.Width = width;
        scroller.Height = height;
        return scroller;
    }

    [Fact]
    public void ScrollerCoversItsAreaWithTilesAndWrapsItsOffset()
    {
        TileScroller scroller = null;
        // A 100×100 sprite at the default 100 pixels per unit is a 1×1 tile, laid over a 3×2 area.
        Fw.Boot(() => scroller = Scroller(Fw.Sprite(100, 100), 3, 2));
        var container = scroller.transform.Find("Container");

        // The area gets 20 tiles in five columns at x −2 to 2, which makes four rows; the first
        // tile sits at (−2, −1).
        Assert.Equal(20, container.childCount);
        var xs = Enumerable.Range(0, 20).Select(i => container.GetChild(i).localPosition.x).Distinct().OrderBy(x => x);
        Assert.Equal(new[] { -2f, -1f, 0f, 1f, 2f }, xs);
        Assert.Equal(new Vector3(-2, -1, 0), container.GetChild(0).localPosition);

        scroller.OffsetX = 0.3f;
        scroller.OffsetY = -0.25f;
        Host.Frame();
        Fw.Near(new Vector3(0.3f, -0.25f, 0), container.localPosition);
        // An X offset of 0.7 wraps by one whole tile, 0.7 − 1 = −0.3, while Y keeps its −0.25.
        scroller.OffsetX = 0.7f;
        Host.Frame();
        Fw.Near(new Vector3(-0.3f, -0.25f, 0), container.localPosition);

        // With horizontal tiling off and a tile scale of 2, three tiles remain, each scaled to 2.
        scroller.TileX = false;
        scroller.TileScale = 2;
        Host.Frame();
        Assert.Equal(3, container.childCount);
        Assert.Equal(new Vector3(2, 2, 1), container.GetChild(0).localScale);

        // The tiles left in the pool take the new order when they come back; a new sprite replaces them.
        scroller.OrderInLayer = 5;
        scroller.TileX = true;
        Host.Frame();
        // Tiling both ways again at scale 2 gives 12 tiles, all on sorting order 5, including
        // those that come back out of the pool.
        Assert.Equal(12, container.childCount);
        Assert.All(container.Cast<Transform>(), t => Assert.Equal(5, t.GetComponent<SpriteRenderer>().sortingOrder));
        var other = Fw.Sprite(100, 100);
        scroller.TileObject = other;
        Host.Frame();
        Assert.All(container.Cast<Transform>(), t => Assert.Same(other, t.GetComponent<SpriteRenderer>().sprite));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void ResizerSizesTheScrollerToTheCameraView()
    {
        TileScroller scroller = null;
        Fw.Boot(() =>
        {
            var cam = new GameObject("Main Camera") { tag = "MainCamera" };
            cam.AddComponent<Camera>().orthographic = true;
            cam.AddComponent<ScreenResizeDetector>();
            cam.AddComponent<CameraEx>().designSize = new Vector2(1080, 1920);
            scroller = Scroller(Fw.Sprite(100, 100), 1, 1);
            // The resizer takes its size from the main camera, whose CameraEx has a 1080×1920
            // design size.
            scroller.gameObject.AddComponent<TileScrollerResizer>();
        });
        Host.Frame();
        // On the default 1080×1920 portrait screen the scroller becomes 10.8 by 19.2 world units,
        // 100 pixels to a unit.
        Assert.Equal(10.8f, scroller.Width, 4);
        Assert.Equal(19.2f, scroller.Height, 4);

        // Turned to a 1920×1080 landscape screen, the width stays 10.8 and the height becomes 10.8
        // × 1080 / 1920 = 6.075, picked up within the one-second wait. The rebuilt grid holds 13 ×
        // 9 = 117 tiles.
        Host.SetScreen(1920, 1080);
        Host.Wait(1f);
        Assert.Equal(10.8f, scroller.Width, 4);
        Assert.Equal(6.075f, scroller.Height, 3);
        Assert.Equal(13 * 9, scroller.transform.Find("Container").childCount);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void UtilsGiveTheTileBoxWithItsPivotOffsetFromTheCorner()
    {
        Fw.Boot(() => {});
        var sprite = Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), Vector2.zero, 32);
        // A 64-pixel sprite at 32 pixels per unit gives a 2×2 box. The box is reported centred on
        // the origin even though the pivot is at the corner.
        var b = TileScrollerUtils.GetObjectBounds(sprite);
        Assert.Equal(new Bounds(Vector3.zero, new Vector3(2, 2, 0)), b);

        var root = new GameObject("Tile");
        root.transform.position = new Vector3(10, 0, 0);
        var child = new GameObject("Art").AddComponent<SpriteRenderer>();
        child.sprite = Fw.Sprite(200, 200);
        child.transform.SetParent(root.transform);
        child.transform.localPosition = new Vector3(1, 0, 0);
        var hidden = new GameObject("Hidden").AddComponent<SpriteRenderer>();
        hidden.sprite = child.sprite;
        hidden.transform.SetParent(root.transform);
        hidden.transform.localPosition = new Vector3(50, 0, 0);
        hidden.gameObject.SetActive(false);
        // An empty holder and a disabled renderer add nothing to the box.
        new GameObject("Holder").transform.SetParent(root.transform);
        var off = new GameObject("Off").AddComponent<SpriteRenderer>();
        off.sprite = child.sprite;
        off.transform.SetParent(root.transform);
        off.transform.localPosition = new Vector3(50, 0, 0);
        off.enabled = false;

        // Only the active, enabled child counts, a 2×2 sprite (200 px at 100 px per unit). Both
        // helpers give that size but differ on the centre: TileScrollerUtils gives (0, 1, 0),
        // while GoUtils gives (1, 0, 0), the child's offset from the root at x 10.
        b = TileScrollerUtils.GetObjectBounds(root);
        Fw.Near(new Vector3(0, 1, 0), b.center);
        Fw.Near(new Vector3(2, 2, 0), b.size);
        b = Framework.Utils.GoUtils.GetBounds(root);
        Fw.Near(new Vector3(1, 0, 0), b.center);
        Fw.Near(new Vector3(2, 2, 0), b.size);
        // A material gives the default, empty Bounds.
        Assert.Equal(new Bounds(), TileScrollerUtils.GetObjectBounds(new Material((Shader)null)));
    }

    static TrailRendererEx Trail()
    {
        var trail = new GameObject("Trail").AddComponent<TrailRendererEx>();
        // Both private serialized fields are set through Fw.Set. Smoothing is off, so the vertex
        // checks below use the positions the trail actually passed through.
        Fw.Set(trail, "_colorOverLife", new Gradient());
        Fw.Set(trail, "_enableSmoothing", false);
        return trail;
    }

    [Fact]
    public void TrailAddsSectionsWhileEmittingAndFadesOrClearsThem()
    {
        TrailRendererEx trail = null;
        Fw.Boot(() => trail = Trail());
        var mesh = trail.GetComponent<MeshFilter>().sharedMesh;

        for (int i = 1; i <= 4; i++)
        {
            trail.transform.position = new Vector3(0.5f * i, 0, 0);
            Host.Frame();
        }

        // Four moves of 0.5 give ten vertices, two per section. They also give 24 triangle
        // indices: two triangles for each of the four gaps between sections, the first gap being
        // 0,1,3 and 0,3,2. Vertices are in the trail's local space, so the newest pair is centred
        // on the origin and the oldest on −1.5.
        Assert.Equal(10, mesh.vertexCount);
        Assert.Equal(24, mesh.triangles.Length);
        Assert.Equal(new[] { 0, 1, 3, 0, 3, 2 }, mesh.triangles.Take(6));
        var v = mesh.vertices;
        Fw.Near(new Vector3(-1.5f, 0, 0), (v[0] + v[1]) * 0.5f);
        Fw.Near(new Vector3(-1f, 0, 0), (v[2] + v[3]) * 0.5f);
        Fw.Near(Vector3.zero, (v[8] + v[9]) * 0.5f);
        Assert.False(trail.IsEmpty());

        trail.Emitting = false;
        // Once emitting stops, all sections fade out within one second and the mesh is left empty.
        Host.Wait(1f);
        Assert.Equal(0, mesh.vertexCount);
        Assert.True(trail.IsEmpty());

        trail.Emitting = true;
        Host.Wait(0.1f);
        Assert.True(mesh.vertexCount > 0);
        // Clear empties the trail at once, without waiting for the sections to fade.
        trail.Clear();
        Assert.True(trail.IsEmpty());
        Assert.Empty(Host.Exceptions);
    }

    // A filter already on the object gets the trail's mesh; the tail, where the width curve ends at 0, keeps a finite U.
    [Fact]
    public void TrailDrawsIntoAnExistingFilterWithFiniteSectionUvs()
    {
        TrailRendererEx trail = null;
        Fw.Boot(() =>
        {
            trail = new GameObject("Trail", typeof(MeshFilter)).AddComponent<TrailRendererEx>();
            Fw.Set(trail, "_colorOverLife", new Gradient());
            Fw.Set(trail, "_textureMode", TrailRendererEx.TextureMode.FixedPerSection);
        });
        for (int i = 1; i <= 4; i++)
        {
            trail.transform.position = new Vector3(0.5f * i, 0, 0);
            Host.Frame();
        }

        var mesh = trail.GetComponent<MeshFilter>().sharedMesh;
        Assert.Equal(10, mesh.vertexCount);
        Assert.All(mesh.uv, uv => Assert.True(float.IsFinite(uv.x), "u " + uv.x));
        Assert.Empty(Host.Exceptions);
    }
}

// Stand-in for the Unity player's touch input to the UI: the host's click/down/drag/up commands, and the canvases' per-frame screen sizing.
using System.Globalization;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    internal static class UIHost
    {
        static bool _touching;
        static Vector2 _last, _press;

        // Called once from Host's static constructor.
        internal static void Init()
        {
            Host.Commands["click"] = a => Click(string.Join(" ", a.Skip(1)));
            Host.Commands["down"] = a => Touch(a, TouchPhase.Began);
            Host.Commands["drag"] = a => Touch(a, TouchPhase.Moved);
            Host.Commands["up"] = a => Touch(a, TouchPhase.Ended);
            Host.ResetHooks += () => _touching = false;
            Engine.BeforeUpdate += RefreshCanvases;
            IMGUI.Init();
        }

        static void RefreshCanvases()
        {
            foreach (Canvas c in Engine.FindLive(typeof(Canvas), false).ToArray())
            {
                var scaler = c.GetComponent<CanvasScaler>();
                if (scaler != null && scaler.enabled) scaler.Handle();
                c.Refresh();
            }
        }

        internal static string Quote(string text) { return "\"" + text.Replace("\n", "\\n") + "\""; }

        // False if a CanvasGroup on go or a parent has interactable (when asked) or blocksRaycasts (when asked) off.
        internal static bool GroupsAllow(GameObject go, bool interactable, bool raycasts)
        {
            for (var t = go.transform; t != null; t = t.parent)
                foreach (var g in t.GetComponents<CanvasGroup>())
                    if (g.enabled && ((interactable && !g.interactable) || (raycasts && !g.blocksRaycasts))) return false;
            return true;
        }

        // Whether a tap presses go: its Selectable (if any) is interactable and no enclosing CanvasGroup blocks it.
        internal static bool Tappable(GameObject go)
        {
            var s = go.GetComponent<Selectable>();
            return (s == null || s.interactable) && GroupsAllow(go, true, true);
        }

        static GameObject ActiveAt(string command, string path)
        {
            var go = Host.Find(path);
            if (go == null || !go.activeInHierarchy) Host.Print("[Host] " + command + ": no active object at " + path);
            return go != null && go.activeInHierarchy ? go : null;
        }

        // A tap on the object at path: pointer down, up and click to it (or its nearest parent handling each), then one frame.
        static void Click(string path)
        {
            var go = ActiveAt("click", path);
            if (go == null) return;
            if (!Tappable(go)) { Host.Print("[Host] click: " + path + " is not interactable"); return; }
            var rt = go.transform as RectTransform;
            Vector2 at = rt != null ? rt.TransformPoint(rt.rect.center) : go.transform.position;
            var data = new PointerEventData { position = at, pressPosition = at };
            bool handled = ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler) != null;
            handled |= ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerUpHandler) != null;
            handled |= ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerClickHandler) != null;
            if (!handled) { Host.Print("[Host] click: nothing to press at " + path); return; }
            Host.Frame();
        }

        // down/drag/up PATH X Y: finger 0 at screen pixel X,Y; the pointer handler on the object (or its nearest parent
        // handling it) and Input.touches for one frame.
        static void Touch(string[] a, TouchPhase phase)
        {
            if (a.Length < 4) { Host.Print("[Host] usage: " + a[0] + " PATH X Y"); return; }
            var go = ActiveAt(a[0], string.Join(" ", a, 1, a.Length - 3));
            if (go == null) return;
            var pos = new Vector2(float.Parse(a[a.Length - 2], CultureInfo.InvariantCulture), float.Parse(a[a.Length - 1], CultureInfo.InvariantCulture));
            if (phase == TouchPhase.Began)
            {
                if (!GroupsAllow(go, false, true)) { Host.Print("[Host] down: a CanvasGroup blocks touches at " + Engine.PathOf(go)); return; }
                _touching = true;
                _press = _last = pos;
            }
            else if (!_touching) _press = _last = pos;
            var data = new PointerEventData { position = pos, delta = pos - _last, pressPosition = _press };
            _last = pos;
            if (phase == TouchPhase.Ended) _touching = false;
            Input.Touches.Clear();
            Input.Touches.Add(new Touch { position = pos, deltaPosition = data.delta, deltaTime = Engine.FrameLength, phase = phase });
            // As Unity's event system, the handler runs inside the touch's frame (before Update), so Time.frameCount matches.
            System.Action send = () =>
            {
                if (phase == TouchPhase.Began) ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler);
                else if (phase == TouchPhase.Moved) ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.dragHandler);
                else ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerUpHandler);
            };
            Engine.BeforeUpdate += send;
            try { Host.Frame(); }
            finally { Engine.BeforeUpdate -= send; Input.Touches.Clear(); }
        }
    }
}

// Stand-in for Unity UI's controls: Selectable, Button (onClick on a tap), Toggle (isOn flips on a tap), GridLayoutGroup's settings (no layout is computed), RectOffset.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [Serializable]
    public class RectOffset
    {
        public RectOffset() {}
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }

        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
    }
}

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        bool _interactable = true;

        public bool interactable { get { return _interactable; } set { _interactable = value; } }

        internal override void OnAttached() { gameObject.MakeRectTransform(); }

        // Unity's rule: interactable itself and no enclosing CanvasGroup has interactable off.
        public virtual bool IsInteractable() { return _interactable && UIHost.GroupsAllow(gameObject, true, false); }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent {}

        ButtonClickedEvent _onClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return _onClick; } set { _onClick = value; } }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Any pointer button triggers onClick here, while Unity's Button reacts only to the
            // left button.
            if (isActiveAndEnabled && IsInteractable()) _onClick.Invoke();
        }

        internal override string ShowText() { return UIHost.Tappable(gameObject) ? "[Button]" : "[Button, not interactable]"; }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> {}

        bool _isOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get { return _isOn; }
            set
            {
                if (_isOn == value) return;
                _isOn = value;
                onValueChanged.Invoke(value);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // As with Button, Unity's Toggle flips only on a left-button click, while any button
            // flips it here.
            if (isActiveAndEnabled && IsInteractable()) isOn = !isOn;
        }

        internal override string ShowText() { return _isOn ? "[Toggle on]" : "[Toggle off]"; }
    }

    public class GridLayoutGroup : MonoBehaviour
    {
        public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }

        public RectOffset padding { get; set; } = new RectOffset();
        public Vector2 cellSize { get; set; } = new Vector2(100, 100);
        public Vector2 spacing { get; set; }
        public Constraint constraint { get; set; }
        public int constraintCount { get; set; } = 2;

        internal override void OnAttached() { gameObject.MakeRectTransform(); }
    }
}

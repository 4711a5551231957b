/*
 * Turns a drag on a touch zone into a direction, written to two InputManager virtual axes, and a
 * distance value, and moves a knob graphic to follow. Pointer down records the canvas-space touch
 * point and sets Active. Down and drag both run ProcessDrag, which measures the offset from a
 * center chosen by behaviour, clamps it to movementRange and updates the axes and knob. Pointer up
 * resets the knob and zeroes the axis. Positions are converted between screen and canvas units
 * using the parent CanvasScaler's reference resolution. LateUpdate snapshots _active, so Activated
 * and Deactivated hold for one frame.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using Framework.Input;

namespace Framework.UI
{
    [ExecutionOrder(-10000)]
    [ExecuteInEditMode]
    public class VirtualJoystick : MonoBehaviour
    {
        /// <summary>
        /// Set the movement relative to one of the graphics of the joystick
        /// </summary>
        public enum PositionBehaviour
        {
            /// <summary>
            /// Values, and the knob, are measured from this object's own position.
            /// </summary>
            StaticAll,
            /// <summary>
            /// Measured from the touch-down point; the graphics are hidden until a touch and the
            /// background moves under the finger.
            /// </summary>
            Floating,
            /// <summary>
            /// Values are measured from the touch-down point, but the knob is drawn around this
            /// object's position.
            /// </summary>
            StaticGraphics
        }

        [Space(10f)]
        public RectTransform background = null;
        public RectTransform knob = null;

        /// <summary>
        /// Radius, in canvas units, that the offset is clamped to and that DistanceValue is divided
        /// by.
        /// </summary>
        [Space(5f)]
        public float movementRange = 70;

        [Space(5f)]
        public PositionBehaviour behaviour = PositionBehaviour.StaticAll;

        public string horizontalAxisName = "Horizontal";
        public string verticalAxisName = "Vertical";

        /// <summary>
        /// _axis holds the drag direction, clamped to -1..1 per component; how far the drag reaches
        /// is kept apart in _distanceValue as a fraction of movementRange.
        /// </summary>
        [SerializeField]
        protected Vector2 _axis;
        [SerializeField]
        protected float _distanceValue;
        public Vector2 Axis
        {
            get { return _axis; }
        }

        public float DistanceValue
        {
            get { return _distanceValue; }
        }

        protected bool _active = false;
        public bool Active
        {
            get { return _active; }
        }

        /// <summary>
        /// Copy of _active from the last LateUpdate, or from ResetDeactivationFlag while disabled,
        /// for one-frame edge detection.
        /// </summary>
        protected bool _lastActive = false;
        public bool Activated
        {
            get { return (_active && !_lastActive); }
        }

        public bool Deactivated
        {
            get
            {
                return (!_active && _lastActive);
            }
        }

        protected VirtualButtonTouchZone _touchZone = null;

        protected Framework.Input.InputManager.VirtualAxis _horizontalVirtualAxis = null;
        protected Framework.Input.InputManager.VirtualAxis _verticalVirtualAxis = null;

        /// <summary>
        /// _touchDownCanvas is the press point in canvas units and is the center for Floating and
        /// StaticGraphics; _canvasDragPosition is the latest drag point.
        /// </summary>
        protected Vector2 _touchDownCanvas = new Vector2();
        protected Vector2 _canvasDragPosition = new Vector2();

        protected virtual void Awake()
        {
            var touchZoneTransform = transform.Find("TouchZone");

            if (touchZoneTransform == null)
            {
                var templateTouchZone = new GameObject("TouchZone");

                _touchZone = templateTouchZone.AddComponent<VirtualButtonTouchZone>();

                var rect = templateTouchZone.GetComponent<RectTransform>();
                rect.SetParent(transform);
                rect.localPosition = Vector3.zero;
            }
            else
            {
                _touchZone = touchZoneTransform.GetComponent<VirtualButtonTouchZone>();
            }

            // An axis whose name is empty is never registered and remains null, so Update and
            // ProcessDrag skip it.
            RegisterVirtualAxes();

            // Handlers are attached once here and never detached; OnPointerDown and OnDrag check
            // enabled, so input is ignored while the component is disabled.
            _touchZone.OnPointerDownHandler = OnPointerDown;
            _touchZone.OnPointerUpHandler = OnPointerUp;
            _touchZone.OnPointerDragHandler = OnDrag;

            // Deactivate graphics on start when the behaviour is Floating
            if (behaviour == PositionBehaviour.Floating)
            {
                // In edit mode the Floating graphics stay visible so they can be positioned; in
                // play mode they stay hidden until the first touch.
                bool showGraphics = !Application.isPlaying;

                if (knob)
                {
                    knob.gameObject.SetActive(showGraphics);
                }

                if (background)
                {
                    background.gameObject.SetActive(showGraphics);
                }
            }
            else
            {
                if (knob)
                {
                    knob.gameObject.SetActive(true);
                }

                if (background)
                {
                    background.gameObject.SetActive(true);
                }
            }
        }

        private void RegisterVirtualAxes()
        {
            if (!string.IsNullOrEmpty(horizontalAxisName))
            {
                _horizontalVirtualAxis = InputManager.RegisterVirtualAxis(horizontalAxisName);
            }

            if (!string.IsNullOrEmpty(verticalAxisName))
            {
                _verticalVirtualAxis = InputManager.RegisterVirtualAxis(verticalAxisName);
            }
        }

        protected void OnDisable()
        {
            // The base OnPointerUp reads nothing from the event data, so null is passed.
            OnPointerUp(null);
            // stop LateUpdate to be called before disabling components
            // so that Activated and Deactivated events can be detected

            if (gameObject.activeSelf && gameObject.activeInHierarchy)
            {
                StartCoroutine(ResetDeactivationFlag());
            }
        }

        /// <summary>
        /// LateUpdate does not run on a disabled component, so without this _lastActive would stay
        /// true and Deactivated would keep reading true. Waiting for the end of frame leaves it
        /// true for the rest of this frame only.
        /// </summary>
        IEnumerator ResetDeactivationFlag()
        {
            yield return new WaitForEndOfFrame();
            _lastActive = _active;
        }


        protected virtual void OnPointerDown(PointerEventData eventData)
        {
            if (!enabled)
                return;

            if (knob)
            {
                knob.gameObject.SetActive(true);
            }

            if (background)
            {
                background.gameObject.SetActive(true);
            }

            // Stored before ProcessDrag, which reads it as the center in the Floating and
            // StaticGraphics modes.
            _touchDownCanvas = ScreenToCanvas(eventData.position);
            _canvasDragPosition = _touchDownCanvas;

            if (behaviour == PositionBehaviour.Floating && background)
            {
                // Moves the background under the finger using the raw screen position, not the
                // canvas-converted one.
                background.position = eventData.position;
            }

            _active = true;

            ProcessDrag(_touchDownCanvas);
        }

        protected virtual void OnPointerUp(PointerEventData eventData)
        {
            if (knob)
            {
                // Puts the knob back on this object's position, the rest point in every mode.
                knob.position = base.transform.position;
            }

            if (behaviour == PositionBehaviour.Floating)
            {
                if (knob)
                {
                    knob.gameObject.SetActive(false);
                }

                if (background)
                {
                    background.gameObject.SetActive(false);
                }
            }

            _active = false;
            _axis.Set(0f, 0f);
        }

        protected Vector2 ScreenToCanvas(Vector2 screenPoint)
        {
            // Scale is a linear blend of reference-to-screen ratios by matchWidthOrHeight.
            // Example: reference 1920x1080 on a 960x540 screen gives 2 for both ratios, so screen
            // (100, 50) becomes canvas (200, 100). The lookup runs on every call.
            var scaler = GetComponentInParent<CanvasScaler>();

            var rw = scaler.referenceResolution.x / Screen.width;
            var rh = scaler.referenceResolution.y / Screen.height;

            var scale = Mathf.Lerp(rw, rh, scaler.matchWidthOrHeight);
            return new Vector2(screenPoint.x * scale, screenPoint.y * scale);
        }

        protected Vector2 CanvasToScreen(Vector2 canvasPoint)
        {
            // Exact inverse of ScreenToCanvas: the same blended scale, divided instead of
            // multiplied.
            var scaler = GetComponentInParent<CanvasScaler>();

            var rw = scaler.referenceResolution.x / Screen.width;
            var rh = scaler.referenceResolution.y / Screen.height;

            var scale = Mathf.Lerp(rw, rh, scaler.matchWidthOrHeight);
            return new Vector2(canvasPoint.x / scale, canvasPoint.y / scale);
        }

        protected virtual void OnDrag(PointerEventData eventData)
        {
            if (!enabled)
                return;

            _canvasDragPosition = ScreenToCanvas(eventData.position);
            ProcessDrag(_canvasDragPosition);
        }

        void Update()
        {
            // Drag events arrive only when the pointer moves, so the current values are pushed
            // each frame while held.
            if (_active)
            {
                if (_horizontalVirtualAxis != null)
                {
                    _horizontalVirtualAxis.Update(_axis.x);
                }

                if (_verticalVirtualAxis != null)
                {
                    _verticalVirtualAxis.Update(_axis.y);
                }
            }
        }

        protected void ProcessDrag(Vector2 touchCanvas)
        {
            Vector2 center;

            // StaticAll measures from this object's position, converted as if it were a screen
            // point; the other modes measure from the touch-down point.
            if (behaviour == PositionBehaviour.StaticAll)
            {
                center = ScreenToCanvas(transform.position);
            }
            else
            {
                center = _touchDownCanvas;
            }
            var targetVector = (touchCanvas - center);

            // Get the length of the vector
            float magnitude = targetVector.magnitude;
            float edgeMag = movementRange - 1;

            // Clamp the vector if the mouse is outside the range
            if (magnitude > movementRange)
            {
                // The vector is held to the range circle so the knob cannot leave it. Example with
                // range 70 and offset (0, 140): the vector becomes (0, 70), magnitude 69, axis y =
                // 70/69 clamped to 1, distance 69/70.
                magnitude = edgeMag;
                targetVector.Normalize();
                targetVector *= movementRange;
            }

            // Calculate the direction based on how far our mouse from center
            _axis.x = 0.0f;
            _axis.y = 0.0f;
            // Dividing by the magnitude leaves the direction only. Example: range 70 and offset
            // (30, 40) give magnitude 50, axis (0.6, 0.8) and a distance of 50/70 = 0.71.
            // Near-zero offsets leave the axis at zero, which avoids dividing by almost nothing.
            if (magnitude > 0.001f)
            {
                _axis.x = Mathf.Clamp(targetVector.x / magnitude, -1.0f, 1.0f);
                _axis.y = Mathf.Clamp(targetVector.y / magnitude, -1.0f, 1.0f);
            }

            _distanceValue = magnitude / movementRange;

            if (_horizontalVirtualAxis != null)
            {
                _horizontalVirtualAxis.Update(_axis.x);
            }

            if (_verticalVirtualAxis != null)
            {
                _verticalVirtualAxis.Update(_axis.y);
            }

            // StaticGraphics keeps its values relative to the touch point but draws the knob
            // around this object's position.
            if (behaviour == PositionBehaviour.StaticGraphics)
            {
                center = ScreenToCanvas(transform.position);
            }

            if (knob)
            {
                // The clamped offset is added to the center in canvas units and converted back to
                // screen units before it is assigned to the knob.
                var screenPosition = CanvasToScreen(center + targetVector);
                knob.position = screenPosition;
            }
        }

        protected virtual void LateUpdate()
        {
            // Runs after this frame's Update work, so Activated and Deactivated are true for
            // exactly the frame in which _active changed.
            _lastActive = _active;
        }
    }
}

/*
 * Turns presses on a child touch zone into named InputManager input and mirrors them on child UI
 * Buttons. Awake finds the "TouchZone" child or builds one that covers this rect, and collects the
 * child Buttons. OnEnable attaches the pointer handlers and OnDisable detaches them after
 * releasing any press. A press sends button-down, or an axis value of +1 or -1 set by positive,
 * and Update re-sends that axis value every frame while held. LateUpdate copies _down into
 * _lastDown, so Down and Up each read true only until the end of the frame in which the state
 * changed.
 */
using Framework.Input;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Framework.UI
{
    [ExecutionOrder(-10000)]
    [ExecuteInEditMode]
    public class VirtualButton : MonoBehaviour
    {
        [FormerlySerializedAs("virtualButtonName")]
        public string virtualButtonName = string.Empty;

        [Space]
        public VirtualButtonType type = VirtualButtonType.Button;

        public bool positive = true;

        /// <summary>
        /// Handlers are set in OnEnable and OnDisable, which both need Awake to have found or built
        /// this zone.
        /// </summary>
        private VirtualButtonTouchZone _touchZone;

        private Button[] _childrenButtons;

        /// <summary>
        /// _down is the live pressed state; _lastDown is its value as of the previous LateUpdate,
        /// used for edge detection.
        /// </summary>
        private bool _down;
        private bool _lastDown;

        [System.Serializable]
        public enum VirtualButtonType
        {
            Axis,
            Button
        }

        private void Awake()
        {
            // A child named exactly "TouchZone" is reused, and it is expected to carry a
            // VirtualButtonTouchZone.
            var touchZoneTransform = transform.Find("TouchZone");

            if (touchZoneTransform == null)
            {
                var templateTouchZone = new GameObject("TouchZone");
                _touchZone = templateTouchZone.AddComponent<VirtualButtonTouchZone>();

                // The component added above is a UI Graphic, and the code relies on that to give
                // the new object a RectTransform.
                var zoneTransform = templateTouchZone.GetComponent<RectTransform>();

                zoneTransform.anchorMax = new Vector2(1, 1);
                zoneTransform.anchorMin = new Vector2(0, 0);
                // With anchors at 0..1, sizeDelta is added to the parent size, so zero makes the
                // zone exactly this rect.
                zoneTransform.sizeDelta = Vector2.zero;

                zoneTransform.SetParent(transform);
                zoneTransform.localPosition = Vector3.zero;
                zoneTransform.localScale = new Vector3(1f, 1f, 1f);
            }
            else
            {
                _touchZone = touchZoneTransform.GetComponent<VirtualButtonTouchZone>();
            }

            // Collected once here, so Buttons added later, or inactive at this point, never get
            // the forwarded pointer events.
            _childrenButtons = GetComponentsInChildren<Button>();
        }

        private void OnEnable()
        {
            _touchZone.OnPointerDownHandler = OnPointerDown;
            _touchZone.OnPointerUpHandler = OnPointerUp;
        }

        void Update()
        {
            // Axis values are pushed every frame while held, not only once on the press.
            if (_down && !string.IsNullOrEmpty(virtualButtonName)
                && type == VirtualButtonType.Axis)
            {
                InputManager.SetAxis(virtualButtonName, positive ? 1 : -1);
            }
        }

        private void LateUpdate()
        {
            // Runs after the frame's other Update work, so Down and Up stay true for the whole
            // frame in which the change happened.
            _lastDown = _down;
        }

        public bool Pressed
        {
            get { return _down; }
        }

        public bool Down
        {
            get { return _down && !_lastDown; }
        }


        public bool Up
        {
            get { return !_down && _lastDown; }
        }

        private void OnDisable()
        {
            // Releasing here means a press held while the component is disabled still sends
            // button-up or a zero axis. Clearing _lastDown keeps Up from reading true on
            // re-enable.
            MakeButtonUp();
            _lastDown = false;

            _touchZone.OnPointerDownHandler = null;
            _touchZone.OnPointerUpHandler = null;
        }

        private void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
        {
            _down = true;

            if (!string.IsNullOrEmpty(virtualButtonName))
            {
                if (type == VirtualButtonType.Button)
                {
                    InputManager.SetButtonDown(virtualButtonName);
                }
                else
                {
                    InputManager.SetAxis(virtualButtonName, positive ? 1 : -1);
                }
            }

            // Sends pointer enter and down to each child Button, so it shows its pressed state
            // even though the touch zone received the event.
            foreach (var button in _childrenButtons)
            {
                UnityEngine.EventSystems.ExecuteEvents.Execute(button.gameObject, eventData,
                    UnityEngine.EventSystems.ExecuteEvents.pointerEnterHandler);
                UnityEngine.EventSystems.ExecuteEvents.Execute(button.gameObject, eventData,
                    UnityEngine.EventSystems.ExecuteEvents.pointerDownHandler);
            }
        }

        private void MakeButtonUp()
        {
            // The guard makes a second release, from pointer-up followed by disable, send nothing.
            if (_down)
            {
                _down = false;
                if (!string.IsNullOrEmpty(virtualButtonName))
                {
                    if (type == VirtualButtonType.Button)
                    {
                        InputManager.SetButtonUp(virtualButtonName);
                    }
                    else
                    {
                        InputManager.SetAxis(virtualButtonName, 0);
                    }
                }
            }
        }

        private void OnPointerUp(UnityEngine.EventSystems.PointerEventData eventData)
        {
            MakeButtonUp();

            foreach (var button in _childrenButtons)
            {
                UnityEngine.EventSystems.ExecuteEvents.Execute(button.gameObject, eventData,
                    UnityEngine.EventSystems.ExecuteEvents.pointerUpHandler);
                UnityEngine.EventSystems.ExecuteEvents.Execute(button.gameObject, eventData,
                    UnityEngine.EventSystems.ExecuteEvents.pointerExitHandler);
            }
        }
    }
}

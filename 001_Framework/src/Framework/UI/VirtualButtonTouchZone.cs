/*
 * Receives pointer events for the virtual controls and passes them to delegates that the owning
 * component assigns. It is a Graphic whose drawing, tinting and rebuild overrides are all empty,
 * and whose rendering material is null, so it produces no visible output. It tracks a single
 * pointer: the first down stores that pointer's id, and up or drag from any other pointer is
 * ignored until the tracked pointer is released.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Framework.UI
{
    public class VirtualButtonTouchZone : Graphic, IPointerDownHandler, IDragHandler, IPointerUpHandler
    {
        public delegate void OnPointerDelegate(PointerEventData eventData);

        public OnPointerDelegate OnPointerDownHandler;
        public OnPointerDelegate OnPointerUpHandler;
        public OnPointerDelegate OnPointerDragHandler;

        /// <summary>
        /// TouchId holds the pointer that began the current press and is only compared while
        /// IsPressed is true.
        /// </summary>
        public bool IsPressed { get; private set; }
        public int TouchId { get; private set; }


        public void OnPointerDown(PointerEventData eventData)
        {
            // While already pressed, further downs, such as a second finger, are ignored, so one
            // press maps to one down and one up.
            if (!IsPressed)
            {
                TouchId = eventData.pointerId;
                
                if(OnPointerDownHandler != null)
                {
                    // The handler runs before IsPressed is set, so inside the callback IsPressed
                    // still reads false.
                    OnPointerDownHandler(eventData);
                }

                IsPressed = true;
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            // Only the pointer that started the press can end it; IsPressed is cleared after the
            // handler runs.
            if (IsPressed && TouchId == eventData.pointerId)
            {
                if(OnPointerUpHandler != null)
                {
                    OnPointerUpHandler(eventData);
                }

                IsPressed = false;
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if(IsPressed && TouchId == eventData.pointerId)
            {
                if(OnPointerDragHandler != null)
                {
                    OnPointerDragHandler(eventData);
                }
            }
        }

        /// <summary>
        /// These overrides do nothing, so the zone builds no mesh, sets no material and ignores
        /// colour and alpha fades.
        /// </summary>
        public override void Rebuild(CanvasUpdate update)
        { }

        public override void GraphicUpdateComplete()
        { }

        public override void LayoutComplete()
        { }

        public override void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        { }

        public override void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        { }

        public override void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        { }

        protected override void OnPopulateMesh(VertexHelper vh)
        { }

        protected override void UpdateGeometry()
        { }

        protected override void UpdateMaterial()
        { }

        public override void SetMaterialDirty()
        { }

        public override Material materialForRendering
        {
            get { return null; }
        }
    }
}

/*
 * Keeps a Unity camera fitted to a design resolution and reports its visible area in world units
 * on one of three planes, chosen by axis. CalculateFitSize turns designSize and pixelsPerUnit
 * (orthographic) or designFrustumSize (perspective) into a base size at zoom 1, blending width-fit
 * and height-fit by fitWidthOrHeight. It then applies zoom to the orthographic size, to the camera
 * depth, or to the field of view. Update refits when the screen size changes or zoom is marked
 * changed. It rebuilds the cached visible rect (orthographic) or frustum planes (perspective) when
 * zoom changes or the camera moves beyond a small tolerance. _zoomChanged and _lastCameraPosition
 * are the dirty state shared by both rebuild methods and the lazy edge getters.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Framework.View
{
	using Math = System.Math; // Framework.Math would otherwise hide System.Math here.
	[ExecuteInEditMode]
	[RequireComponent(typeof(Camera))]
	[ExecutionOrder(-100)]
	public class CameraEx : MonoBehaviour
	{
		/// <summary>
		/// Per-axis moves at or below this count as no movement, so tiny float drift does not
		/// rebuild the cached rect or planes.
		/// </summary>
		const float FLOAT_EQUALS_TOLERANCE = 0.0001f;
		/// <summary>
		/// Orthographic half-height at zoom 1 from the last CalculateFitSize; the camera's actual
		/// orthographicSize is this times InvZoom.
		/// </summary>
		float _fitedOrthoSize;

		/// <summary>
		/// Design resolution in pixels, read only by the orthographic fit together with
		/// pixelsPerUnit.
		/// </summary>
		public Vector2 designSize = new Vector2(1280.0f, 720.0f);
		public int pixelsPerUnit = 100;
		public CameraAxis axis = CameraAxis.XY;

		/// <summary>
		/// World size the perspective fit targets; the default equals the default designSize
		/// divided by 100 units per pixel.
		/// </summary>
		public Vector2 designFrustumSize = new Vector2(12.8f, 7.2f);

		/// <summary>
		/// Perspective visible size at zoom 1, written by CalculateFitSize; the Zoomed getters
		/// scale it by InvZoom.
		/// </summary>
		private Vector2 _frustumSize = new Vector2();

		[UnityEngine.SerializeField]
		private float _zoom = 1;
		private float _invZoom = 1;
		/// <summary>
		/// Set by Zoom and DefaultDepth and cleared only when the rect or planes are rebuilt; while
		/// it is set, Update also refits.
		/// </summary>
		private bool _zoomChanged = true;
		[SerializeField]
		private PerspectiveZoomType _perspectiveZoomType = PerspectiveZoomType.Fov;

		/// <summary>
		/// This variable is used in perspective techniques. When Zoom = 1, we are at un-scaled position
		/// Position = _defaultDepth, for example:
		/// Perspective Camera viewing XY plane, pos = (0, 0, -1)
		/// Perspective Camera viewing XZ plane pos = (0, 1, 0)
		/// </summary>
		[UnityEngine.SerializeField]
		private float _defaultDepth = 1;

		/// <summary>
		/// Screen size at the last fit; Update refits when either value differs from the current
		/// screen.
		/// </summary>
		private int _lastScreenWidth;
		private int _lastScreenHeight;
		/// <summary>
		/// Camera position at the last rect or plane rebuild, which IsMovedHorizontally and
		/// IsMovedVertically compare against.
		/// </summary>
		private Vector3 _lastCameraPosition;

	#region Serialized fields
		/// <summary>
		/// Fit blend: 0 fits the design width, 1 fits the design height, and values in between
		/// interpolate linearly.
		/// </summary>
		public float fitWidthOrHeight = 0.0f;
	#endregion

		/// <summary>
		/// Setting zero gives an infinite InvZoom and orthographic size. Orthographic cameras
		/// resize at once; perspective ones refit at once through CalculateFitSize.
		/// </summary>
		public float Zoom
		{
			get { return _zoom; }
			set
			{
				_zoomChanged = true;
				_zoom = value;
				_invZoom = 1.0f / _zoom;
				if(InternalCamera.orthographic)
				{
					InternalCamera.orthographicSize = _fitedOrthoSize * _invZoom;
				}
				else
				{
					CalculateFitSize();
				}
			}
		}

		public float InvZoom
		{
			get { return _invZoom; }
		}


		static CameraEx _instance;
		/// <summary>
		/// Lazily caches the CameraEx on Camera.main and returns null when there are no cameras or
		/// the main camera has none; while null it retries on every read. Awake also claims it in
		/// play mode.
		/// </summary>
		public static CameraEx Get
		{
			get
			{
				if(_instance == null)
				{
					if (Camera.allCamerasCount == 0)
						return null;
	
					if (Camera.main)
					{
						_instance = Camera.main.GetComponent<CameraEx>();
					}
				}
				return _instance;
			}
		}

		public new Camera camera
		{
			get { return InternalCamera; }
		}

		/// <summary>
		/// Static property callable from any other script
		/// </summary>
		public static Camera Camera
		{
			get { return Get.camera; }
		}

		private Camera _camera;
		/// <summary>
		/// Caches the Camera component so later reads skip GetComponent; also fills the _camera
		/// field that other methods use directly.
		/// </summary>
		private Camera InternalCamera
		{
			get
			{
				if (_camera == null)
				{
					_camera = GetComponent<Camera>();
				}

				return _camera;
			}
		}

        /// <summary>
        /// Unzoomed width: orthographic uses the fitted half-height times aspect, so 3.6 at 16:9
        /// gives 3.6 * 1.777 * 2 = 12.8; perspective uses the fitted frustum size.
        /// </summary>
        public float ScreenWidth
        {
            get
            {
                if (camera.orthographic)
                {
                    return _fitedOrthoSize * InternalCamera.aspect * 2;
                }
                else
                {
                    return _frustumSize.x;
                }
            }
        }

        /// <summary>
        /// Reads the camera's current orthographicSize, which already includes InvZoom.
        /// </summary>
        public float ScreenWidthZoomed
        {
            get
            {
                if (camera.orthographic)
                {
                    return InternalCamera.orthographicSize * InternalCamera.aspect * 2;
                }
                else
                {
                    return _frustumSize.x * _invZoom;
                }
            }
        }

        public float ScreenHeight
        {
            get
            {
                if (camera.orthographic)
                {
                    return _fitedOrthoSize * 2;
                }
                else
                {
                    return _frustumSize.y;
                }
            }
        }

        public float ScreenHeightZoomed
        {
            get
            {
                if (camera.orthographic)
                {
                    return InternalCamera.orthographicSize * 2;
                }
                else
                {
                    return _frustumSize.y * _invZoom;
                }
            }
        }

        public float HalfScreenWidth { get
            {
                if (camera.orthographic)
                {
                    return _fitedOrthoSize * InternalCamera.aspect;
                }
                else
                {
                    return _frustumSize.x * 0.5f;
                }
            }
        }

        public float HalfScreenWidthZoomed
        {
            get
            {
                if (camera.orthographic)
                {
                    return InternalCamera.orthographicSize * InternalCamera.aspect;
                }
                else
                {
                    return _frustumSize.x * 0.5f * _invZoom;
                }
            }
        }

        public float HalfScreenHeight { get
            {
                if (camera.orthographic)
                {
                    return _fitedOrthoSize;
                }
                else
                {
                    return _frustumSize.y * 0.5f;
                }
            }
        }

        public float HalfScreenHeightZoomed
        {
            get
            {
                if (camera.orthographic)
                {
                    return InternalCamera.orthographicSize;
                }
                else
                {
                    return _frustumSize.y * 0.5f * _invZoom;
                }
            }
        }

        /// <summary>
        /// Centres the rect on the camera using zoomed half sizes. Horizontal is y for YZ and x
        /// otherwise; vertical is y for XY and z otherwise. For example, camera x 5 with half width
        /// 6.4 gives xMin -1.4 and xMax 11.4. Recording the position and clearing the flag stops
        /// the getters from recomputing until the next change.
        /// </summary>
        private void CalculateVisibleRect()
		{
			Vector3 pos = InternalCamera.transform.position;

			var hh = HalfScreenHeightZoomed;
			var hw = HalfScreenWidthZoomed;

			if (axis == CameraAxis.YZ)
			{
				_visibleRectOrtho.xMin = pos.y - hw;
				_visibleRectOrtho.xMax = pos.y + hw;
			}
			else
			{
				_visibleRectOrtho.xMin = pos.x - hw;
				_visibleRectOrtho.xMax = pos.x + hw;
			}
			if (axis == CameraAxis.XY)
			{
				_visibleRectOrtho.yMin = pos.y - hh;
				_visibleRectOrtho.yMax = pos.y + hh;
			}
			else
			{
				_visibleRectOrtho.yMin = pos.z - hh;
				_visibleRectOrtho.yMax = pos.z + hh;
			}

			_lastCameraPosition = pos;
			_zoomChanged = false;
		}
		
		private Rect _visibleRectOrtho;
		public Rect VisibleRect
		{
			get
			{
				// Rebuilds only when dirty or moved beyond tolerance, so repeated reads reuse the
				// cached rect.
				if(_zoomChanged || IsMovedHorizontally() || IsMovedVertically())
				{
					CalculateVisibleRect();
				}
				return _visibleRectOrtho;
			}
		}

		public float Right
		{
			get
			{
				// Only horizontal movement is checked, because only the x range depends on it.
				if(_zoomChanged || IsMovedHorizontally())
				{
					CalculateVisibleRect();
				}
				return _visibleRectOrtho.xMax;
			}
			set
			{
				// The centre sits half a zoomed width left of the right edge: value 10 with half
				// width 6.4 puts the camera at 3.6. _lastCameraPosition is left unchanged, so the
				// next edge read still sees the move and rebuilds the whole rect.
				Vector3 pos = InternalCamera.transform.position;
				if(axis == CameraAxis.YZ)
				{
					pos.y = value - HalfScreenWidthZoomed;
				}
				else
				{
					pos.x = value - HalfScreenWidthZoomed;
				}
				_visibleRectOrtho.xMax = value;
				InternalCamera.transform.position = pos;
			}
		}

		public float Left
		{
			get
			{
				if(_zoomChanged || IsMovedHorizontally())
				{
					CalculateVisibleRect();
				}
				return _visibleRectOrtho.xMin;
			}
			set
			{
				// Mirrors Right: the centre sits half a zoomed width right of the left edge.
				Vector3 pos = InternalCamera.transform.position;
				if(axis == CameraAxis.YZ)
				{
					pos.y = value + HalfScreenWidthZoomed;
				}
				else
				{
					pos.x = value + HalfScreenWidthZoomed;
				}
				_visibleRectOrtho.xMin = value;
				InternalCamera.transform.position = pos;
			}
		}
		
		public float Top
		{
			get
			{
				if(_zoomChanged || IsMovedVertically())
				{
					CalculateVisibleRect();
				}
				return _visibleRectOrtho.yMax;
			}
			set
			{
				// The vertical world axis is y for XY and z for XZ and YZ.
				Vector3 pos = InternalCamera.transform.position;
				if(axis == CameraAxis.XY)
				{
					pos.y = value - HalfScreenHeightZoomed;
				}
				else
				{
					pos.z = value - HalfScreenHeightZoomed;
				}
				_visibleRectOrtho.yMax = value;
				InternalCamera.transform.position = pos;
			}
		}

		public float Bottom
		{
			get
			{
				if(_zoomChanged || IsMovedVertically())
				{
					CalculateVisibleRect();
				}
				return _visibleRectOrtho.yMin;
			}
			set
			{
				Vector3 pos = InternalCamera.transform.position;
				if(axis == CameraAxis.XY)
				{
					pos.y = value + HalfScreenHeightZoomed;
				}
				else
				{
					pos.z = value + HalfScreenHeightZoomed;
				}
				_visibleRectOrtho.yMin = value;
				InternalCamera.transform.position = pos;
			}
		}

		public float OrthoUnitsPerPixel
		{
			get {
				// Measures the world distance between screen pixel (0,0) and the next pixel along
				// the horizontal screen axis (up for YZ).
				Vector3 A = InternalCamera.ScreenToWorldPoint(Vector3.zero);
				Vector3 B;
				if(axis == CameraAxis.YZ)
				{
					B = InternalCamera.ScreenToWorldPoint(Vector3.up);
				}
				else
				{
					B = InternalCamera.ScreenToWorldPoint(Vector3.right);
				}
				return Vector3.Distance(A, B);
			}
		}

		public float OrthoPixelsPerUnit
		{
			get
			{
				// With a 100 pixels-per-unit fit on a 720-pixel-high screen at zoom 1, this gives
				// 7.2 / 720 = 0.01 units per pixel, so 100.
				return 1.0f / OrthoUnitsPerPixel;
			}
		}

		/// <summary>
		/// In order to avoid GC triggering we only re-calculate/reassign visible rect when zooming, or setting/modifying screen resolution
		/// </summary>
		private void CalculateFrustumPlanes()
		{
			// Uses _camera, which is filled only after InternalCamera has been read; Awake and
			// Update always read it first.
			_frustumPlanes = GeometryUtility.CalculateFrustumPlanes(_camera);
			_zoomChanged = false;
			_lastCameraPosition = _camera.transform.position;
		}

        /// <summary>
        /// Height at distance d from the camera along the depth axis is 2·d·tan(fov/2), and width
        /// follows from aspect. For example, d 10 at 60° gives 11.55. The InternalCamera read fills
        /// _camera before the aspect line uses it.
        /// </summary>
        public Vector2 GetFrustumSize(float depthPositionWorld)
        {
            Vector2 size = new Vector2();
            float distance = Mathf.Abs(depthPositionWorld-Depth);
            size.y = 2.0f * distance * Mathf.Tan(InternalCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
            size.x = size.y * _camera.aspect;
            return size;
        }

		private Plane[] _frustumPlanes;
		/// <summary>
		/// Callers share the returned array; a rebuild assigns the new array that GeometryUtility
		/// returns.
		/// </summary>
		public Plane[] GetFrustumPlanes()
		{
			if (_zoomChanged || IsMovedHorizontally() || IsMovedVertically())
			{
				CalculateFrustumPlanes();
			}
			return _frustumPlanes;
		}

        /// <summary>
        /// Returns the visible rect in world coords at the given depthPositionWorld
        /// </summary>
        /// <param name="depthPositionWorld"></param>
        /// <returns></returns>
        public Rect GetVisibleFrustumRect(float depthPositionWorld)
        {
            // Halved so the rect extends that far on each side of the camera centre.
            Vector2 frustumSize = GetFrustumSize(depthPositionWorld) * 0.5f;

            Rect rect = new Rect();

            Vector3 pos = _camera.transform.position;
            if (axis == CameraAxis.YZ)
            {
                rect.xMin = pos.y - frustumSize.x;
                rect.xMax = pos.y + frustumSize.x;
            }
            else
            {
                rect.xMin = pos.x - frustumSize.x;
                rect.xMax = pos.x + frustumSize.x;
            }

            if (this.axis == CameraAxis.XY)
            {
                rect.yMin = pos.y - frustumSize.y;
                rect.yMax = pos.y + frustumSize.y;
            }
            else
            {
                rect.yMin = pos.z - frustumSize.y;
                rect.yMax = pos.z + frustumSize.y;
            }

            return rect;
        }
        
		/// <summary>
		/// Horizontal coordinate on the plane: y for YZ, x otherwise. The setter leaves the caches
		/// alone, and the next cached read detects the move.
		/// </summary>
		public float PositionHorizontal
		{
			get
			{
				if(axis == CameraAxis.YZ)
				{
					return InternalCamera.transform.position.y;
				}
				else
				{
					return InternalCamera.transform.position.x;
				}
			}
			set
			{
				Vector3 pos = InternalCamera.transform.position;
				if(axis == CameraAxis.YZ)
				{
					pos.y = value;
				}
				else
				{
					pos.x = value;
				}
				InternalCamera.transform.position = pos;
			}
		}
		
		public float PositionVertical
		{
			get
			{
				if(this.axis == CameraAxis.XY)
				{
					return InternalCamera.transform.position.y;
				}
				else
				{
					return InternalCamera.transform.position.z;
				}
			}
			set
			{
				Vector3 pos = InternalCamera.transform.position;
				if(this.axis == CameraAxis.XY)
				{
					pos.y = value;
				}
				else
				{
					pos.z = value;
				}
				InternalCamera.transform.position = pos;
			}
		}
		
		/// <summary>
		/// The Zoom setter computes InvZoom first. In orthographic mode the size it sets from the
		/// still-zero fitted size is overwritten by CalculateFitSize right after. The initial
		/// rebuild then matches the projection type.
		/// </summary>
		void Awake()
		{
			// The singleton is claimed only in play mode; in edit mode Get finds the instance
			// through Camera.main.
			if(Application.isPlaying)
				_instance = this;

			_lastScreenWidth = Screen.width;
			_lastScreenHeight = Screen.height;
			Zoom = _zoom;
			_lastCameraPosition = InternalCamera.transform.position;
			CalculateFitSize();
			if(InternalCamera.orthographic)
			{
				CalculateVisibleRect();
			}
			else
			{
				CalculateFrustumPlanes();
			}
		}
		
		void OnDestroy()
		{
			if (Application.isPlaying)
				_instance = null;
		}

		private bool IsMovedHorizontally()
		{
			if(axis == CameraAxis.YZ)
			{
				return Math.Abs(_lastCameraPosition.y - InternalCamera.transform.position.y) > FLOAT_EQUALS_TOLERANCE;
			}
			else
			{
				return Math.Abs(_lastCameraPosition.x - this.InternalCamera.transform.position.x) > FLOAT_EQUALS_TOLERANCE;
			}
		}
		
		private bool IsMovedVertically()
		{
			if(this.axis == CameraAxis.XY)
			{
				return Math.Abs(_lastCameraPosition.y - this.InternalCamera.transform.position.y) > FLOAT_EQUALS_TOLERANCE;
			}
			else
			{
				return Math.Abs(_lastCameraPosition.z - this.InternalCamera.transform.position.z) > FLOAT_EQUALS_TOLERANCE;
			}
		}

		private void Update()
		{
			// CalculateFitSize does not clear _zoomChanged, so the rebuild below always runs in
			// the same frame and clears it.
			if (_zoomChanged || _lastScreenWidth != Screen.width || _lastScreenHeight != Screen.height)
			{
				CalculateFitSize();
				_lastScreenWidth = Screen.width;
				_lastScreenHeight = Screen.height;
			}

			//Reassign rect
			if (_zoomChanged || IsMovedHorizontally() || IsMovedVertically())
			{
				if (InternalCamera.orthographic)
				{
					CalculateVisibleRect();
				}
				else
				{
					CalculateFrustumPlanes();
				}
			}
		}
		
		/// <summary>
		/// Orthographic example with design 1280x720 at 100 pixels per unit: dh 3.6, dw 6.4. On
		/// 16:9, dhh = 6.4 / 1.777 = 3.6, so both fits agree. On 4:3, dhh = 4.8, so 0 keeps the
		/// full design width (4.8) and 1 keeps the height (3.6).
		/// </summary>
		public void CalculateFitSize()
		{
			Camera camera = InternalCamera;
			
			if(camera.orthographic)
			{
				// Half a unit per pixel, so dh, dw and dhh are half sizes, matching
				// orthographicSize.
				float pix = 0.5f / this.pixelsPerUnit;
				float dh = designSize.y * pix;
				float aspect = (float)Screen.width/Screen.height;
				float dw = designSize.x * pix;
				
				// Fitting world space units in width
				// result based on width size
				
				float dhh = dw / aspect;
				
				float h = Mathf.Lerp(dhh, dh, fitWidthOrHeight);
				camera.orthographicSize = h * _invZoom;
				_fitedOrthoSize = h;
			}
			else
			{
				// P = aspect (float)(screenheight/screenwidth)
				float a0 = (designFrustumSize.x/Screen.width) * Screen.height;

				//aspect= w0 / h1
				// h1 = w0 / aspect
				// P = w1/h1  = w1 / (w0 / aspect) = (w1 * aspect) / w0
				float a1 = designFrustumSize.y / Screen.height * Screen.width / camera.aspect;
				
				// a0 is the height that makes the view designFrustumSize.x wide at screen aspect;
				// a1 is designFrustumSize.y scaled by screen aspect over camera aspect. For
				// example, 12.8x7.2 on 1024x768 gives a0 = 9.6 and a1 = 7.2.
				float final = Mathf.Lerp(a0, a1, fitWidthOrHeight);
				
				_frustumSize.y = final;
				_frustumSize.x = _frustumSize.y * camera.aspect;
				
				if(_perspectiveZoomType == PerspectiveZoomType.Fov)
				{

					//tan = opp/adj -> adj = opp/tan
					float depthFinal = final * 0.5f / Mathf.Tan(0.5f * camera.fieldOfView * Mathf.Deg2Rad);
					
					Vector3 newPos = camera.transform.position;
					// Depth at which the frustum is final tall, shortened by InvZoom and offset by
					// _defaultDepth. For example, final 7.2 at 60° gives 6.235; at zoom 2 it gives
					// 3.118 + 1 = 4.118. XY places the camera at negative z; XZ and YZ place it at
					// positive y or x.
					float newDepth = this._defaultDepth + depthFinal * _invZoom;
		
					if(this.axis == CameraAxis.XY)
					{
						newPos.z = -newDepth;
					}
					else if (this.axis == CameraAxis.XZ)
					{
						newPos.y = newDepth;
					}
					else
					{
						newPos.x = newDepth;
					}
					transform.position = newPos;
				}
				else //fov zoom
				{
					// The camera keeps its position, and the field of view is set so the view is
					// final·InvZoom tall at distance |Depth| from world depth 0. For example, 7.2
					// at depth 10 gives 2·atan(0.36) ≈ 39.6°.
					float depth = Mathf.Abs(this.Depth);
					
					//0.5(fovRad) = ARCTAN(P / 2 * depth)
					//fovRad = ARCTAN(P / 2 * depth) * 2
					
					float fovDeg = 2.0f * Mathf.Atan(final * _invZoom * 0.5f / depth) * Mathf.Rad2Deg;
					
					camera.fieldOfView = fovDeg;
				}
			}
		}


        /// <summary>
        /// Coordinate along the viewing axis: z for XY, y for XZ, x for YZ.
        /// </summary>
        public float Depth{
			get
			{
				if(this.axis == CameraAxis.XY)
				{
					return InternalCamera.transform.position.z;
				}
				else if(this.axis == CameraAxis.XZ)
				{
					return InternalCamera.transform.position.y;
				}
				else
				{
					return InternalCamera.transform.position.x;
				}
			}
		}

		public float DefaultDepth { 
			get { 
				return _defaultDepth; 
			} 
			// Refits the camera at the new depth at once; marking zoom as changed rebuilds the
			// rect or planes on their next read.
			set {
				_defaultDepth = value; 
				_zoomChanged = true; 
				CalculateFitSize();
			} 
		}

		/// <summary>
		/// Sets both plane coordinates and leaves depth unchanged; with no arguments the camera
		/// moves to the plane's origin.
		/// </summary>
		public void SetPosition(float horizontal = 0.0f, float vertical = 0.0f)
		{
			Vector3 pos = InternalCamera.transform.position;
			if(axis == CameraAxis.XY)
			{
				pos.x = horizontal;
				pos.y = vertical;
			}
			else if(axis == CameraAxis.XZ)
			{
				pos.x = horizontal;
				pos.z = vertical;
			}
			else
			{
				pos.y = horizontal;
				pos.z = vertical;
			}
			InternalCamera.transform.position = pos;
		}
	}
}

using System;
using System.Collections.Generic;
using UnityEngine;

namespace Framework.Input
{
	/// <summary>
	/// Wrapper for Unity Input class.
	/// Uses emulated inputs when applicable.
	/// </summary>
	public static class InputManager
	{
		///<summary>
		/// Helper class for passing virtual input axis from scene to scene.
		///</summary>
		public class VirtualAxis
		{
			public string name;

			private float _value;
			/// <summary>
			/// Starts below any frame number Unity reports, so a new axis never counts as set in
			/// the current frame.
			/// </summary>
			private int _updatedInFrame = -5;

			/// <summary>
			/// Constructor
			/// </summary>
			/// <param name="name">
			/// Name of the virtual axis.
			/// </param>
			public VirtualAxis(string name)
			{
				this.name = name;
			}

			/// <summary>
			/// Remove this instance.
			/// </summary>
			public void Remove()
			{
				InputManager.UnRegisterVirtualAxis(name);
			}

			/// <summary>
			/// Updates the axis.
			/// </summary>
			/// <param name="value">
			/// Current axis value.
			/// </param>
			public void Update(float value)
			{
				// The virtual value only overrides Unity's axis during the frame it was written.
				// Callers must call this every frame to keep it in effect; after that, GetAxis
				// reads UnityEngine.Input again.
				_updatedInFrame = Time.frameCount;
				_value = value;
			}

			/// <summary>
			/// Get the axis value.
			/// </summary>
			/// <value>
			/// The axis value.
			/// </value>
			public float GetValue
			{
				get { return _value; }
			}

			/// <summary>
			/// Get the axis value.
			/// </summary>
			/// <value>
			/// The axis value.
			/// </value>
			public float GetValueRaw
			{
				// Virtual values have no smoothing, so the raw and smoothed reads are the same.
				get { return _value; }
			}

			/// <summary>
			/// Check if the virtual axis has been set in the current frame.
			/// </summary>
			/// <returns>True if the virtual axes was last set in the current frame.</returns>
			internal bool UpdatedInTheCurrentFrame()
			{
				return _updatedInFrame == Time.frameCount;
			}
		}

		///<summary>
		/// Helper class for passing virtual input buttons from scene to scene.
		///</summary>
		public class VirtualButton
		{
			public string name;

			private bool _pressed;
			/// <summary>
			/// Starts below any frame number, so none of the frame checks match a button that was
			/// never pressed or released.
			/// </summary>
			private int _pressedFrame = -5;
			private int _lastPressedFrame = -5;
			private int _releasedFrame = -5;

			/// <summary>
			/// Constructor
			/// </summary>
			/// <param name="name">
			/// Name of the virtual button.
			/// </param>
			public VirtualButton(string name)
			{
				this.name = name;
			}

			/// <summary>
			/// Pressed this instance.
			/// </summary>
			public void Pressed()
			{
				// Set on every call, even while the button is already held, so PressedInThisFrame
				// is true in every frame Pressed runs. _lastPressedFrame only changes when the
				// button goes from up to down, so GetButtonDown is true once per press.
				_pressedFrame = Time.frameCount;
				if (_pressed)
					return;
				_pressed = true;
				_lastPressedFrame = Time.frameCount;
				// A release frame in the future keeps StillDownInThisFrame's "release is still
				// ahead" test true until Released runs.
				_releasedFrame = int.MaxValue; // reset release frame (hopefully there are no games running for int.MaxValue frames....)
			}

			/// <summary>
			/// Released this instance.
			/// </summary>
			public void Released()
			{
				// _pressedFrame is left as it was. StillDownInThisFrame turns false because the
				// release frame is no longer ahead.
				_pressed = false;
				_releasedFrame = Time.frameCount;
			}

			/// <summary>
			/// Remove this instance.
			/// </summary>
			public void Remove()
			{
				InputManager.UnRegisterVirtualButton(name);
			}

			/// <summary>
			/// Gets a value indicating whether this button is get button.
			/// </summary>
			/// <value>
			/// <c>true</c> if button is pressed; otherwise, <c>false</c>.
			/// </value>
			public bool GetButton
			{
				get { return _pressed; }
			}

			/// <summary>
			/// Returns true during the frame the user pressed down the virtual button.
			/// </summary>
			/// <value>
			/// <c>true</c> if button is pressed this frame; otherwise, <c>false</c>.
			/// </value>
			public bool GetButtonDown
			{
				get { return _lastPressedFrame == Time.frameCount; }
			}

			/// <summary>
			/// Returns true the first frame the user releases the virtual button.
			/// </summary>
			/// <value>
			/// <c>true</c> if button released this frame; otherwise, <c>false</c>.
			/// </value>
			public bool GetButtonUp
			{
				get { return _releasedFrame == Time.frameCount; }
			}

			/// <summary>
			/// Check if the virtual button has been pressed this frame.
			/// </summary>
			/// <returns>True if the button was pressed this frame.</returns>
			internal bool PressedInThisFrame()
			{
				return _pressedFrame == Time.frameCount;
			}

			/// <summary>
			/// Check if the virtual button has been released this frame.
			/// </summary>
			/// <returns>True if the button was released this frame.</returns>
			internal bool ReleasedInThisFrame()
			{
				return _releasedFrame == Time.frameCount;
			}

			/// <summary>
			/// Check if the virtual button is still pressed down.
			/// </summary>
			/// <returns>True if the button was pressed down this frame or earlier and has not been released this frame.</returns>
			internal bool StillDownInThisFrame()
			{
				// True when the press happened in this or an earlier frame and the release frame is
				// later than now.
				return _pressedFrame <= Time.frameCount && _releasedFrame > Time.frameCount;
			}
		}

		/// <summary>
		/// Dictionary containing all the active input axes.
		/// </summary>
		static System.Collections.Generic.Dictionary<string, VirtualAxis> _virtualAxes = new System.Collections.Generic.Dictionary<string, VirtualAxis>();

		/// <summary>
		/// Dictionary containing all the active input buttons.
		/// </summary>
		static System.Collections.Generic.Dictionary<string, VirtualButton> _virtualButtons = new System.Collections.Generic.Dictionary<string, VirtualButton>();

		/// <summary>
		/// Callers check ButtonExists first, because RegisterVirtualButton logs an error for a name
		/// that is already taken.
		/// </summary>
		static void AddButton(string name)
		{
			RegisterVirtualButton(new VirtualButton(name));
		}

		/// <summary>
		/// Checks if this virtual axis exists.
		/// </summary>
		/// <param name="name">
		/// Name of the virtual axis
		/// </param>
		/// <returns>
		/// If the virtual axis exist returns true
		/// </returns>
		public static bool AxisExists(string name)
		{
			return _virtualAxes.ContainsKey( name );
		}

		/// <summary>
		/// Checks if this virtual button exists.
		/// </summary>
		/// <param name="name">
		/// Name of the virtual button
		/// </param>
		/// <returns>
		/// If the virtual button exist returns true
		/// </returns>
		public static bool ButtonExists(string name)
		{
			return _virtualButtons.ContainsKey(name);
		}

		/// <summary>
		/// Registers a virtual axis.
		/// </summary>
		/// <param name="name">
		/// Name of the new virtual axis.
		/// </param>
		/// <returns>Returns a reference to the newly registered virtual axis</returns>
		public static VirtualAxis RegisterVirtualAxis(string name)
		{
			// if the axis is already registred just return it
			if (_virtualAxes.ContainsKey(name))
				return _virtualAxes[name];

			// add new entry to the dictionary
			VirtualAxis v = new VirtualAxis(name);
			_virtualAxes.Add(name, v);

			return v;
		}
		
		/// <summary>
		/// Registers a virtual button.
		/// </summary>
		/// <param name="button">
		/// The new virtual button.
		/// </param>
		public static void RegisterVirtualButton(VirtualButton button)
		{
			// if the button is already registred log an error and return 
			if (_virtualButtons.ContainsKey(button.name))
			{
				// The existing entry is kept. The instance passed in is not stored, so pressing it
				// does not affect lookups by name.
				Debug.LogError("There is already a virtual button named " + button.name + " registered.");
			}
			else
			{
			// add new entry to the dictionary
				_virtualButtons.Add(button.name, button);
			}
		}
		
		/// <summary>
		/// Unregisters the virtual axis.
		/// </summary>
		/// <param name="name">
		/// Name of the virtual axis.
		/// </param>
		public static void UnRegisterVirtualAxis(string name)
		{
			if ( name == null ) 
			{
				throw new ArgumentNullException( "name" );
			}
			
			// if we have an axis with that name then remove it from our dictionary of registred axes
			if ( _virtualAxes.ContainsKey( name ) )
			{
				_virtualAxes.Remove( name );
			}
		}

		/// <summary>
		/// Unregisters the virtual button.
		/// </summary>
		/// <param name="name">
		/// Name of the virtual button.
		/// </param>
		public static void UnRegisterVirtualButton(string name)
		{
			// if we have a button with that name then remove it from our dictionary of registred buttons
			if (_virtualButtons.ContainsKey(name))
			{
				_virtualButtons.Remove(name);
			}
		}

		/// <summary>
		/// Returns a reference to a virtual axis if one exists.
		/// </summary>
		/// <returns>The axis referense.</returns>
		/// <param name="name">Name.</param>
		public static VirtualAxis VirtualAxisReference(string name)
		{
			// return the axis reference or null
			return _virtualAxes.ContainsKey(name) ? _virtualAxes[name] : null;
		}

		/// <summary>
		/// Returns the value of the virtual axis identified by axisName.
		/// </summary>
		/// <returns>
		/// The axis value.
		/// </returns>
		/// <param name='name'>
		/// The name of the axis.
		/// </param>
		public static float GetAxis( string name )
		{
			//if the virtual axes has the axis registered lets use that
			if ( _virtualAxes.ContainsKey( name ) )
			{
				VirtualAxis axis = _virtualAxes[ name ];
				// Falls back to Unity's axis of the same name. That name must also be defined in
				// Unity's input settings, because UnityEngine.Input.GetAxis throws for unknown
				// axes.
				if ( axis.UpdatedInTheCurrentFrame() )
				{
					return axis.GetValue;
				}
				return UnityEngine.Input.GetAxis( name );
			}
			
			// when axis was not registered first time register it now.
			RegisterVirtualAxis( name );
			return UnityEngine.Input.GetAxis( name );
		}
		
		/// <summary>
		/// Returns the value of the virtual axis identified by axisName with no smoothing filtering applied.
		/// </summary>
		/// <returns>
		/// The axis value.
		/// </returns>
		/// <param name='name'>
		/// The name of the axis.
		/// </param>
		public static float GetAxisRaw( string name )
		{
			//if the virtual axes has the axis registered lets use that
			if ( _virtualAxes.ContainsKey( name ) )
			{
				VirtualAxis axis = _virtualAxes[ name ];
				if ( axis.UpdatedInTheCurrentFrame() )
				{
					return axis.GetValueRaw;
				}
				return UnityEngine.Input.GetAxisRaw( name );
			}
			
			// when the axis is not registered register it now
			RegisterVirtualAxis( name );
			return UnityEngine.Input.GetAxisRaw( name );
		}
		
		/// <summary>
		/// Returns true while the virtual button identified by buttonName is held down.
		/// </summary>
		/// <returns>
		/// If button was held down returns true; otherwise, <c>false</c>.
		/// </returns>
		/// <param name='name'>
		/// Name.
		/// </param>
		public static bool GetButton( string name )
		{
			// if we have a registered virtual button entry with the key 
			if ( _virtualButtons.ContainsKey( name ) )
			{
				VirtualButton button = _virtualButtons[ name ];
				// The virtual state is used while held, from the frame of the press on. Otherwise
				// the real button is read.
				if ( button.StillDownInThisFrame() )
				{
					return button.GetButton;
				}
				return UnityEngine.Input.GetButton( name );
			}
			
			// when the button is not registered register it now
			AddButton( name );
			return UnityEngine.Input.GetButton( name );
		}
		
		/// <summary>
		/// Returns true during the frame the user pressed down the virtual button identified by buttonName.
		/// </summary>
		/// <returns>
		/// <c>true</c> if get button down was pressed the specified name; otherwise, <c>false</c>.
		/// </returns>
		/// <param name='name'>
		/// Name.
		/// </param>
		public static bool GetButtonDown(string name)
		{
			//if we have a registered button with the key
			if ( _virtualButtons.ContainsKey( name ) )
			{
				VirtualButton button = _virtualButtons[ name ];
				// PressedInThisFrame is true for any Pressed call this frame. GetButtonDown is
				// true only on the up-to-down change, so a repeated Pressed while held returns
				// false here instead of reading Unity input.
				if ( button.PressedInThisFrame() )
				{
					return button.GetButtonDown;
				}
				return UnityEngine.Input.GetButtonDown( name );
			}
			
			// not registered
			AddButton( name );
			return UnityEngine.Input.GetButtonDown( name );
		}
		
		/// <summary>
		/// Returns true the first frame the user releases the virtual button identified by buttonName.
		/// </summary>
		/// <returns>
		/// <c>true</c> if button up was pressed the specified name; otherwise, <c>false</c>.
		/// </returns>
		/// <param name='name'>
		/// Name.
		/// </param>
		public static bool GetButtonUp(string name)
		{
			// if there is a registered wrapper for the virtual button
			if ( _virtualButtons.ContainsKey( name ) )
			{
				VirtualButton button = _virtualButtons[ name ];
				// GetButtonUp uses the same frame test as ReleasedInThisFrame, so this returns
				// true whenever this branch is taken.
				if ( button.ReleasedInThisFrame() )
				{
					return button.GetButtonUp;
				}
				return UnityEngine.Input.GetButtonUp( name );
			}
			
			// when not registered
			AddButton( name );
			return UnityEngine.Input.GetButtonUp( name );
		}

		/// <summary>
		/// Emulates the pressing of the virtual button.
		/// </summary>
		/// <param name='name'>
		/// Name of the virtual button.
		/// </param>
		public static void SetButtonDown(string name)
		{
			//if we dont have a registered wrapper then register one
			if ( !_virtualButtons.ContainsKey( name ) )
			{
				AddButton( name );
			}
			// get the virtual button and emulate the pressing
			_virtualButtons[ name ].Pressed();
		}

		/// <summary>
		/// Emulates the releasing of the virtual button.
		/// </summary>
		/// <param name='name'>
		/// Name of the virtual button.
		/// </param>
		public static void SetButtonUp( string name )
		{
			// if the virtual button dictionary does not contain the button 
			if ( !_virtualButtons.ContainsKey( name ) )
			{
				AddButton( name );
			}
			// emulate the releasing of the virtual button
			_virtualButtons[ name ].Released();
		}
		
		/// <summary>
		/// Emulates the full(1.0f) use of the virtual axis.
		/// </summary>
		/// <param name='name'>
		/// Name of the axis.
		/// </param>
		public static void SetAxisPositive( string name )
		{
			// if the virtual axes dictionary has no registered virtual axis with that key then register one
			if ( !_virtualAxes.ContainsKey( name ) )
			{
				RegisterVirtualAxis( name );
			}
			// emulate the axis
			_virtualAxes[ name ].Update( 1.0f );
		}

		/// <summary>
		/// Emulates the full(-1.0f) use of the virtual axis.
		/// </summary>
		/// <param name='name'>
		/// Name of the axis.
		/// </param>
		public static void SetAxisNegative( string name )
		{
			// if the virtual axes dictionary has no registered virtual axis with that key then register one
			if ( !_virtualAxes.ContainsKey( name ) )
			{
				RegisterVirtualAxis( name );
			}
			// emulate the axis
			_virtualAxes[ name ].Update( -1.0f );
		}
		
		/// <summary>
		/// Sets the axis  to 0.
		/// </summary>
		/// <param name='name'>
		/// Name of the axis.
		/// </param>
		public static void SetAxisZero( string name )
		{
			// if the virtual axes dictionary has no registered virtual axis with that key then register one.
			if ( !_virtualAxes.ContainsKey( name ) )
			{
				RegisterVirtualAxis( name );
			}
			// emulate the axis
			_virtualAxes[ name ].Update( 0.0f );
		}
		
		/// <summary>
		/// Emulates the use of the virtual axis.
		/// </summary>
		/// <param name='name'>
		/// Name of the axis.
		/// </param>
		/// <param name='value'>
		/// The amount.
		/// </param>
		public static void SetAxis( string name, float value )
		{
			// if the virtual axes dictionary has no registered virtual axis with that key then register one
			if ( !_virtualAxes.ContainsKey( name ) )
			{
				RegisterVirtualAxis( name );
			}
			// emulate the axis
			_virtualAxes[ name ].Update( value );
		}


		#region Mobile Input support

		/// <summary>
		/// Property for checking the first active touch
		/// </summary>
		/// <returns> The touch or null if no active touches in the current frame</returns>
		public static Touch? GetTouch()
		{
			var touches = GetTouches();
			return touches.Count == 0 ? (Touch?)null : touches[0];
		}

		/// <summary>
		/// Returns the touches values
		/// </summary>
		/// <returns>The touches or empty list if there are none.</returns>
		public static System.Collections.Generic.List<Touch> GetTouches()
		{
			// Copies Unity's touch array at most once per frame. The returned list is shared and
			// is refilled next frame, so callers should not keep or edit it.
			if (_lastFrameCount != Time.frameCount)
			{
				_lastFrameCount = Time.frameCount;
				_touches.Clear();
				_touches.AddRange(UnityEngine.Input.touches);
			}
			return _touches;
		}

		private static int _lastFrameCount = -1;
		private static readonly System.Collections.Generic.List<Touch> _touches = new System.Collections.Generic.List<Touch>(1);

		/// <summary>
		/// Returns the fixed touch deltaPosition.
		/// </summary>
		/// <param name="touch">Touch.</param>
		/// <returns>Fixed delta position</returns>
		public static Vector2 GetFixedTouchDeltaPosition(Touch touch)
		{
			// Scales the touch delta to this frame's duration. Example: touch.deltaTime 0.032,
			// Time.deltaTime 0.016, deltaPosition (10,0) gives k 0.5 and (5,0). A zero
			// touch.deltaTime gives Infinity or NaN, and k falls back to 1.
			float k = (Time.deltaTime / touch.deltaTime);
			if (float.IsNaN(k) || float.IsInfinity(k))
			{
				k = 1f;
			}
			return touch.deltaPosition * k;
		}

		/// <summary>
		/// Returns the touches delta position in worldspace on a plane
		/// </summary>
		/// <param name="touchDeltaPosition">Touch.deltaPosition</param>
		/// <param name="planePoint">Some point in world space on the desired plane</param>
		/// <returns>Delta position in world space on that point plane</returns>
		public static Vector3 GetWorldSpaceTouchDeltaPosition(Vector2 touchDeltaPosition, Vector3 planePoint, Camera camera = null)
		{
			if (camera == null)
			{
				// Camera.main is null when no camera is tagged MainCamera, and the next line would
				// then throw.
				camera = Camera.main;
			}
			// The plane passes through planePoint and faces the camera. Its distance to the camera
			// is used as the screen z, so both converted points land at that depth.
			var plane = new Plane(Vector3.Normalize(camera.transform.position - planePoint), planePoint);
			var distance = plane.GetDistanceToPoint(camera.transform.position);
			// Measuring from the screen centre makes the result independent of where the touch is
			// on screen. Only the offset is converted.
			var originCenterScreenPos = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, distance);
			var deltaScreenPos = new Vector3(touchDeltaPosition.x + originCenterScreenPos.x, touchDeltaPosition.y + originCenterScreenPos.y, distance);
			var originCenterWorld = camera.ScreenToWorldPoint(originCenterScreenPos);
			var deltaWorld = camera.ScreenToWorldPoint(deltaScreenPos);
			return deltaWorld - originCenterWorld;
		}

		#endregion
	}
}

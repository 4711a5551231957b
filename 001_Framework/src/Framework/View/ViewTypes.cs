namespace Framework.View
{
	/// <summary>
	/// Which update phase a camera script moves in.
	/// </summary>
	public enum UpdateMethod
	{
		FixedUpdate,
		LateUpdate
	}

	/// <summary>
	/// The world plane the camera looks at; the third axis is its depth.
	/// </summary>
	public enum CameraAxis
	{
		XY,
		XZ,
		YZ
	}

	/// <summary>
	/// How a perspective CameraEx zooms: Fov moves the camera along its depth axis, FixedDepth
	/// changes the field of view instead.
	/// </summary>
	public enum PerspectiveZoomType
	{
		Fov,
		FixedDepth
	}

	public enum SpriteResizeType
	{
		Stretch,
		Proportional
	}
}

using UnityEngine;

namespace Framework.View
{
	public static class SpriteRendererExtensions
	{
		/// <summary>
		/// Scales the renderer's transform so its sprite covers width x height world units; the z
		/// scale is kept. Does nothing without a sprite.
		/// </summary>
		public static void SetWidthHeight(this SpriteRenderer renderer, float width, float height)
		{
			if (renderer.sprite == null)
			{
				return;
			}

			Vector3 size = renderer.sprite.bounds.size;
			Vector3 scale = renderer.transform.localScale;
			scale.x = width / size.x;
			scale.y = height / size.y;
			renderer.transform.localScale = scale;
		}
	}
}

using System;

namespace Framework.Audio
{
	/// <summary>
	/// A float range for randomized audio parameters.
	/// </summary>
	[Serializable]
	public struct RangedFloat
	{
		public float minValue;
		public float maxValue;

		/// <summary>
		/// A random value between minValue and maxValue, both inclusive.
		/// </summary>
		public float GetRandom()
		{
			return UnityEngine.Random.Range(minValue, maxValue);
		}
	}
}

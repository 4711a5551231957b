/*
 * Sound asset that forwards every call to one child AudioEvent, chosen by weight on each call, so
 * two calls may reach different children. With no entries, or a picked entry that has no event,
 * calls return null or do nothing.
 */
using System;
using Framework.Utils;
using UnityEngine;

namespace Framework.Audio
{
	[CreateAssetMenu(menuName = "Audio/Events/Composite")]
	public class CompositeAudioEvent : AudioEvent
	{
		[Serializable]
		public struct CompositeEntry
		{
			public AudioEvent Event;
			public float Weight;
		}

		public CompositeEntry[] Entries;

		public override AudioClip GetRandomClip()
		{
			var evt = GetRandomAudioEvent();
			if (evt != null)
			{
				return evt.GetRandomClip();
			}

			return null;
		}

		private AudioEvent GetRandomAudioEvent()
		{
			// Sums the weights, rolls in [0, total], and subtracts each weight in turn until the
			// roll fits. With weights 1 and 3 and a roll of 2.5, 1.5 is left after the first entry
			// and the second is picked. A total near zero picks uniformly.
			float totalWeight = 0f;
			for (int i = 0; i < Entries.Length; i++)
			{
				totalWeight += Entries[i].Weight;
			}

			if (Mathf.Approximately(totalWeight, 0f))
			{
				// An empty Entries array has no event to pick.
				return Entries.Length == 0 ? null : Entries[UnityEngine.Random.Range(0, Entries.Length)].Event;
			}

			float remaining = UnityEngine.Random.Range(0f, totalWeight);
			for (int i = 0; i < Entries.Length; i++)
			{
				var entry = Entries[i];

				if (remaining > entry.Weight)
				{
					remaining -= entry.Weight;
					continue;
				}

				return entry.Event;
			}

			// Reached only when float rounding leaves the roll just above the last cumulative
			// weight, which belongs to the last entry.
			return Entries[Entries.Length - 1].Event;
		}

		/// <summary>
		/// The returned source is whatever the child returns, null included.
		/// </summary>
		public override AudioSourceEx Play3D(Transform parent = null)
		{
			AudioEvent evt = GetRandomAudioEvent();
			if (evt != null)
			{
				return evt.Play3D(parent);
			}
			return null;
		}

		public override void Play3D(AudioSourceEx source, Transform parent = null)
		{
			AudioEvent evt = GetRandomAudioEvent();
			if (evt != null)
			{
				evt.Play3D(source, parent);
			}
		}

		public override void Play(AudioSourceEx source)
		{
			AudioEvent evt = GetRandomAudioEvent();
			if (evt != null)
			{
				evt.Play(source);
			}
		}

		public override void Play(UnityEngine.AudioSource source)
		{
			AudioEvent evt = GetRandomAudioEvent();
			if (evt != null)
			{
				evt.Play(source);
			}
		}

		public override AudioSourceEx Play()
		{
			AudioEvent evt = GetRandomAudioEvent();
			if (evt != null)
			{
				return evt.Play();
			}
			return null;
		}
	}
}

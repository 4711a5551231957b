/*
 * Weighted form of the sequence event: each item carries a clip, a weight for random picks and a
 * loop cap. Every play draws a loop count below that cap, along with volume, pan and pitch from
 * their ranges. Plays pass the same clip-count and playInterval gate and stamp the time. They then
 * configure the given source, or get one from the player for the item's clip and group name. Items
 * are chosen only through GetRandomItem, and the selection state lives on the asset.
 */
using System.Collections.Generic;
using Framework.Utils;
using UnityEngine;
using UnityEngine.Audio;

namespace Framework.Audio
{
	[CreateAssetMenu(menuName = "Audio/Events/WeighedSequence", order = 100)]
	public class WeighedSequenceAudioEvent : AudioEvent
	{
		[System.Serializable]
		public class WeighedItem
		{
			public AudioClip clip;
			/// <summary>
			/// Exclusive upper bound for the per-play loop count: 3 draws 0, 1 or 2, while 0 or 1
			/// always draws 0.
			/// </summary>
			public int maxRandomLoopsCount;
			public float weight = 1;
		}

		public List<WeighedItem> clips = new List<WeighedItem>();
		public bool playRandomly = true;
		[System.NonSerialized]
		public int sequencePlayClipIndex = 0;

		[MinMaxRange(-1f, 1f)]
		[Space]
		public RangedFloat pan = new RangedFloat { minValue = 0, maxValue = 0 };

		[MinMaxRange(0f, 1f)]
		public RangedFloat volume = new RangedFloat { minValue = 1f, maxValue = 1f };

		[MinMaxRange(0.001f, 2f)]
		public RangedFloat pitch = new RangedFloat { minValue = 1f, maxValue = 1f };

		public float playInterval = 0f;
		[System.NonSerialized]
		private float _lastPlayTime = 0f;

		public AudioMixerGroup audioMixerGroup;

		[Space]
		public string audioGroup = "sound";

		/// <summary>
		/// Same cumulative weighted pick as CompositeAudioEvent, returning an index; a float rounding
		/// overshoot past the last weight picks the last item.
		/// </summary>
		private int GetRandomIndex()
		{
			float totalWeight = 0f;
			for (int i = 0; i < clips.Count; i++)
			{
				totalWeight += clips[i].weight;
			}

			// Weights that sum to about zero fall back to a uniform pick. Otherwise, with weights
			// 2, 1, 1 (total 4), a roll of 2.5 passes the first item, leaving 0.5, and lands on
			// index 1.
			if (Mathf.Approximately(totalWeight, 0f))
			{
				return UnityEngine.Random.Range(0, clips.Count);
			}

			float remaining = UnityEngine.Random.Range(0f, totalWeight);
			for (int i = 0; i < clips.Count; i++)
			{
				var entry = clips[i];

				if (remaining > entry.weight)
				{
					remaining -= entry.weight;
					continue;
				}

				return i;
			}

			return clips.Count - 1;
		}

		/// <summary>
		/// Always returns null, so a CompositeAudioEvent asking this event for a clip gets none.
		/// </summary>
		public override AudioClip GetRandomClip()
		{
			return null;
		}

		public WeighedItem GetRandomItem()
		{
			if (clips.Count == 0)
			{
				return null;
			}

			if (playRandomly)
			{
				return clips[GetRandomIndex()];
			}

			// In order mode the index advances before it is read and the weights are ignored, so
			// three items play 1, 2, 0 and onward.
			sequencePlayClipIndex++;
			if (sequencePlayClipIndex > clips.Count - 1)
			{
				sequencePlayClipIndex = 0;
			}
			return clips[sequencePlayClipIndex];			
		}

		private bool CanPlay()
		{
			if (playInterval > 0.0f)
			{
				if (Time.time - _lastPlayTime < playInterval)
				{
					return false;
				}
			}
			return true;

		}
		public override AudioSourceEx Play3D(Transform parent = null)
		{
			if (clips.Count == 0) return null;
			if (!CanPlay()) return null;

			_lastPlayTime = Time.time;

			WeighedItem item = GetRandomItem();
			AudioSourceEx source = PersistentAutoSingleton<AudioPlayer>.Get.GetAudioSource(item.clip, audioGroup, true);
			// The loop count comes from the picked item; under AudioSourceEx counting, a drawn 2
			// plays the clip twice.
			source.Play3D(volume.GetRandom(), UnityEngine.Random.Range(0, item.maxRandomLoopsCount), 0f, pitch.GetRandom(), 0f, audioMixerGroup);
			source.AttachTo(parent);
			return source;
		}

		public override void Play3D(AudioSourceEx source, Transform parent = null)
		{
			if (clips.Count == 0) return;
			if (!CanPlay()) return;

			_lastPlayTime = Time.time;

			WeighedItem item = GetRandomItem();
			source.Clip = item.clip;
			source.Play3D(volume.GetRandom(), UnityEngine.Random.Range(0, item.maxRandomLoopsCount), 0f, pitch.GetRandom(), 0f, audioMixerGroup);
			source.AttachTo(parent);
		}
			
		public override void Play(AudioSourceEx source)
		{
			if (clips.Count == 0) return;
			if (!CanPlay()) return;

			_lastPlayTime = Time.time;

			WeighedItem item = GetRandomItem();			
			source.Clip = item.clip;
			source.Play(volume.GetRandom(), pan.GetRandom(), UnityEngine.Random.Range(0, item.maxRandomLoopsCount), 0f, pitch.GetRandom(), 0f, audioMixerGroup);
		}

		/// <summary>
		/// The plain AudioSource path uses only the item's clip, with no loop count, mixer or group
		/// applied.
		/// </summary>
		public override void Play(AudioSource source)
		{
			if (clips.Count == 0) return;
			if (!CanPlay()) return;

			_lastPlayTime = Time.time;

			WeighedItem item = GetRandomItem();	
			source.clip = item.clip;
			source.volume = volume.GetRandom();
			source.pitch = pitch.GetRandom();
			source.panStereo = pan.GetRandom();
			source.Play();
		}

		public override AudioSourceEx Play()
		{
			if (clips.Count == 0) return null;
			if (!CanPlay()) return null;

			_lastPlayTime = Time.time;

			WeighedItem item = GetRandomItem();	
			AudioSourceEx source = PersistentAutoSingleton<AudioPlayer>.Get.GetAudioSource(item.clip, audioGroup, true);
			source.Play(volume.GetRandom(), pan.GetRandom(), UnityEngine.Random.Range(0, item.maxRandomLoopsCount), 0f, pitch.GetRandom(), 0f, audioMixerGroup);
			return source;
		}
	}
}

/*
 * Sound asset that plays one clip from a list, picked at random or in order, with volume, pan and
 * pitch each drawn from a range on every play. Each Play variant checks that clips exist and that
 * playInterval has passed since this asset's last accepted play, then stamps the time. It then
 * either configures the given source, or gets a new AudioSourceEx from the player for the clip and
 * group name. The sequence index and last play time live on the asset, so every user of the asset
 * shares them.
 */
using System.Collections.Generic;
using Framework.Utils;
using UnityEngine;
using UnityEngine.Audio;

namespace Framework.Audio
{
	[CreateAssetMenu(menuName = "Audio/Events/Sequence", order = 100)]
	public class SequenceAudioEvent : AudioEvent
	{
		public List<AudioClip> clips = new List<AudioClip>();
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

		[Space]
		public int loops = 0;
		public float playInterval = 0f;
		[System.NonSerialized]
		private float _lastPlayTime = 0f;

		public AudioMixerGroup audioMixerGroup;

		[Space]
		public string audioGroup = "sound";

		public override AudioClip GetRandomClip()
		{
			if (clips.Count == 0)
			{
				return null;
			}

			if (playRandomly)
			{
				return clips[Random.Range(0, clips.Count)];
			}

			// In order mode the index advances before it is read, so from the start state three
			// clips play 1, 2, 0, 1 and onward.
			sequencePlayClipIndex++;
			if (sequencePlayClipIndex > clips.Count - 1)
			{
				sequencePlayClipIndex = 0;
			}
			return clips[sequencePlayClipIndex];			
		}

		/// <summary>
		/// Refuses a play that comes within playInterval seconds of Time.time since the last
		/// accepted one; 0 or less disables the gate. With interval 0.5 and the last play at 10.0,
		/// a call at 10.3 returns false.
		/// </summary>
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
			AudioSourceEx source = PersistentAutoSingleton<AudioPlayer>.Get.GetAudioSource(GetRandomClip(), audioGroup, true);
			source.Play3D(volume.GetRandom(), loops, 0f, pitch.GetRandom(), 0f, audioMixerGroup);
			source.AttachTo(parent);
			return source;
		}

		public override void Play3D(AudioSourceEx source, Transform parent = null)
		{
			if (clips.Count == 0) return;
			if (!CanPlay()) return;

			_lastPlayTime = Time.time;
			
			source.Clip = GetRandomClip();
			source.Play3D(volume.GetRandom(), loops, 0f, pitch.GetRandom(), 0f, audioMixerGroup);
			source.AttachTo(parent);
		}
			
		public override void Play(AudioSourceEx source)
		{
			if (clips.Count == 0) return;
			if (!CanPlay()) return;

			_lastPlayTime = Time.time;
			
			source.Clip = GetRandomClip();
			source.Play(volume.GetRandom(), pan.GetRandom(), loops, 0f, pitch.GetRandom(), 0f, audioMixerGroup);
		}

		/// <summary>
		/// Plays straight on a plain AudioSource, with no loops, mixer, group scaling or player
		/// interval check.
		/// </summary>
		public override void Play(AudioSource source)
		{
			if (clips.Count == 0) return;
			if (!CanPlay()) return;

			_lastPlayTime = Time.time;
			
			source.clip = GetRandomClip();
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
			AudioSourceEx source = PersistentAutoSingleton<AudioPlayer>.Get.GetAudioSource(GetRandomClip(), audioGroup, true);
			source.Play(volume.GetRandom(), pan.GetRandom(), loops, 0f, pitch.GetRandom(), 0f, audioMixerGroup);
			return source;
		}
	}
}

/*
 * Indexes a serialized list of per-clip settings into a dictionary keyed by clip, and answers two
 * lookups from it: a play interval and a mixer group. RuntimeInitialize builds the dictionary and
 * must run before either lookup, because _dict is null until then.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace Framework.Audio
{
	[CreateAssetMenu(menuName = "Audio/AudioClips Settings")]
	public class AudioClipsSettings : ScriptableObject
	{
		[NonSerialized]
		private Dictionary<AudioClip, AudioClipSettingsEntry> _dict;
		[SerializeField]
		internal List<AudioClipSettingsEntry> _entries = new List<AudioClipSettingsEntry>();

		public void RuntimeInitialize()
		{
			_dict = new Dictionary<AudioClip, AudioClipSettingsEntry>(_entries.Count);
			foreach (AudioClipSettingsEntry entry in _entries)
			{
				// Dictionary.Add throws on a repeated clip, so each clip may have only one entry.
				_dict.Add(entry.clip, entry);
			}
		}

		public bool GetClipPlayInterval(AudioClip clip, out float interval)
		{
			AudioClipSettingsEntry entry;
			// Returns false, with a zero or null value, when the clip has no entry or its entry
			// leaves that setting unset.
			if (_dict.TryGetValue(clip, out entry))
			{
				if (entry.hasPlayInterval)
				{
					interval = entry.playInterval;
					return true;
				}
			}
			interval = 0f;
			return false;
		}

		public bool GetClipAudioMixer(AudioClip clip, out AudioMixerGroup mixer)
		{
			AudioClipSettingsEntry entry;
			if (_dict.TryGetValue(clip, out entry))
			{
				if (entry.audioMixer != null)
				{
					mixer = entry.audioMixer;
					return true;
				}
			}
			mixer = null;
			return false;
		}
	}
}

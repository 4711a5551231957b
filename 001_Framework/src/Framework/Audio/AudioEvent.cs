/*
 * Abstract base for sound assets: subclasses pick a clip and play it in 2D or 3D, either on a
 * given AudioSourceEx or plain AudioSource or on a source they obtain and return.
 */
using UnityEngine;

namespace Framework.Audio
{
	public abstract class AudioEvent : ScriptableObject
	{
		public abstract AudioClip GetRandomClip();
		public abstract void Play(AudioSourceEx source);
		public abstract void Play(AudioSource source);
		public abstract AudioSourceEx Play();
		public abstract void Play3D(AudioSourceEx source, Transform parent = null);
		public abstract AudioSourceEx Play3D(Transform parent = null);
	}
}

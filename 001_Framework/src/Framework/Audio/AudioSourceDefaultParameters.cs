/*
 * Inspector-edited defaults that AudioSourceEx copies onto its AudioSource in Start and
 * InternalReset: 3D distance, rolloff, doppler and spread values when enabled, and a mixer group
 * when none is set.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace Framework.Audio
{
	[CreateAssetMenu(menuName = "Audio/AudioPlayer Default Settings")]
	public class AudioSourceDefaultParameters : ScriptableObject
	{
		[Tooltip("Time interval to prevent playing same AudioClip simultaneously if they started play in the same time")]
		public float defaultClipMinimumPlayInterval = 0.01f;

		[Header("Default 3D Settings")]
		public float minDistance;
		public float maxDistance = 200f;
		public AudioRolloffMode volumeRolloff = AudioRolloffMode.Linear;
		public float dopplerLevel = 0;
		public float spread = 0;

		[Space]
		public AudioMixerGroup defaultAudioMixer;
	}
}

/*
 * Wraps one AudioSource with loop counting, delayed starts, pausing, fades and finish callbacks,
 * and scales its volume by the group and player it belongs to. Play or Play3D configures the
 * channel and then either starts it at once through InternalPlay or arms a delay. FixedUpdate
 * counts the delay down, detects the clip end against a DSP-clock deadline, and steps any fade. At
 * each clip end OnSoundComplete either replays from the start position or calls PlaybackFinished,
 * which raises OnFinished and, with auto-dispose on, resets the source and returns it to
 * AudioSourcesPool. A group must be assigned before playing, since Play refuses without one and
 * the volume setters read it.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;
using Framework.Utils;
using UnityEngine.Events;

namespace Framework.Audio
{
	[RequireComponent(typeof(AudioSource))]
	public class AudioSourceEx : MonoBehaviour
	{
		[Serializable]
		public class AudioEventArg2 : UnityEvent<AudioSourceEx, bool> { }

		/// <summary>
		/// Raised from PlaybackFinished with this source, plus true when Stop ended playback or
		/// false when the loops ran out.
		/// </summary>
		public AudioEventArg2 OnFinished;

		/// <summary>
		/// When true, PlaybackFinished resets the source and hands it to the pool; InternalReset
		/// turns it back on every time.
		/// </summary>
		[SerializeField]
		private bool _autoDisposeWhenFinished = true;
		private int _id;
		internal AudioGroup _group;
		internal AudioPlayer _player;
		[SerializeField]
		internal bool _playOnStart;
		[SerializeField]
		private int _autoStartLoops;
		[SerializeField]
		private float _autoStartPosition;
		[SerializeField]
		private float _autoStartDelay;
		[SerializeField]
		internal bool _useDefault3DSettings = true;
		private AudioSource _channel;
		private bool _paused;
		private bool _isPlaying;
		private bool _delayedPlay;
		private float _delayedPlayTimeout;
		/// <summary>
		/// Count of remaining passes, decremented at each clip end: 0 and 1 both play once, and 3
		/// plays three times.
		/// </summary>
		private int _loops;
		private float _startPosition;
		[SerializeField]
		internal string _groupNameFromEditor = string.Empty;
		private float _pausedAt;
		private bool _audioCompleteChecking;
		/// <summary>
		/// Absolute AudioSettings.dspTime at which the current pass should end, compared each
		/// FixedUpdate while _audioCompleteChecking is set.
		/// </summary>
		private float _timeToClipEnd;
		/// <summary>
		/// Base volume before group and player scaling; the channel's volume is this value times
		/// both.
		/// </summary>
		private float _currentVolume = 1f;
		/// <summary>
		/// Saved copy of _currentVolume, used by VolumeFromProxy and by fades that name
		/// PROXY_VOLUME.
		/// </summary>
		private float _proxyVolume = 1f;
		private bool _fading;
		private float _fadingFrom;
		private float _fadingTo;
		private float _fadeDuration;
		private float _fadeTimer;
		private AudioFadeEffectComlpeteAction _audioFadeCompleteAction;

		/// <summary>
		/// Set by AudioSourcesPool from a counter when it creates the instance.
		/// </summary>
		public int Id
		{
			get
			{
				return _id;
			}
			internal set
			{
				_id = value;
			}
		}

		public bool AutoDisposeWhenFinished
		{
			get { return _autoDisposeWhenFinished; }
			set { _autoDisposeWhenFinished = value; }
		}

		public AudioClip Clip
		{
			get
			{
				return _channel.clip;
			}
			set
			{
				_channel.clip = value;
			}
		}

		public AudioSource Channel
		{
			get { return _channel; }
		}

		/// <summary>
		/// Also true while paused, so Stop and the Paused and Pitch setters treat a paused source
		/// as playing.
		/// </summary>
		public bool Playing
		{
			get
			{
				return _isPlaying || _paused;
			}
		}

		public bool Fading
		{
			get
			{
				return _fading;
			}
		}

		/// <summary>
		/// Reports muted when the group or player is muted. It also does so when a playing channel
		/// sits at zero although the base volume is not zero, which is the state the setter leaves
		/// behind.
		/// </summary>
		public bool Muted
		{
			get
			{
				if ((Playing == true && _channel.volume == 0 && _currentVolume != 0) || (_group.Muted == true || _player.Muted == true))
				{
					return true;
				}
				return false;
			}
			set
			{
				// Unmuting rebuilds the channel volume from the base volume, e.g. 0.5 × group 0.8
				// × player 1 = 0.4; the channel stays at zero while the group or player is muted.
				if (value == true || _group.Muted == true || _player.Muted == true)
				{
					_channel.volume = 0;
				}
				else
				{
					_channel.volume = _currentVolume * _group.Volume * _player.Volume;
				}
			}
		}

		public float Volume
		{
			// Returns the unscaled base volume, or 0 when there is no group or while muted, and
			// never the channel's actual volume.
			get
			{
				if (_group == null)
				{
					return 0;
				}
				else if (_group.Muted == true || _player.Muted == true)
				{
					return 0;
				}
				return _currentVolume;
			}
			set
			{
				// The base volume is stored even while muted, so unmuting later restores it;
				// unlike the getter, this setter dereferences _group.
				_currentVolume = value;
				if (_group.Muted == true || _player.Muted == true)
				{
					_channel.volume = 0;
				}
				else
				{
					_channel.volume = _currentVolume * _group.Volume * _player.Volume;
				}
			}
		}

		public float VolumeLogarithmic
		{
			// Maps 0..1 onto 0..1 along 2^v − 1: 0 gives 0, 0.5 gives about 0.41, and 1 gives 1.
			set { Volume = (Mathf.Pow(2.0f, value) - 1.0f); }
		}

		public bool Paused
		{
			get
			{
				return _paused;
			}
			set
			{
				// Pausing a source that isn't playing does nothing. Otherwise the position is
				// saved, since the finish check is off until resume.
				if (value == true)
				{
					if (_paused)
						return;

					if (Playing == true)
					{
						_pausedAt = _channel.time;
						_paused = true;
						_channel.Pause();
						DisableFinishChecking();
					}
				}
				else
				{
					if (_paused == false)
						return;

					// Resume restarts from the saved position and re-arms the deadline for the
					// rest of the clip at the current pitch: a 10 s clip paused at 4 s with pitch
					// 2 ends 3 s later.
					if (Playing == true)
					{
						_paused = false;
						_channel.time = _pausedAt;						
						_channel.Play();
						EnableFinishChecking((_channel.clip.length - _pausedAt) / _channel.pitch);
					}
				}
			}
		}

		public float Pitch
		{
			get
			{
				return _channel.pitch;
			}
			set
			{
				if (_paused)
				{
					// No end check runs while paused; resuming measures the rest at the new pitch.
					_channel.pitch = value;
				}
				else if (Playing == true)
				{
					// Rescales the remaining real time by old pitch over new pitch, so 2 s left at
					// pitch 1 becomes 1 s at pitch 2. A source that is neither playing nor paused
					// ignores the value, and Play sets the pitch from its own argument.
					DisableFinishChecking();
					float oldPitch = _channel.pitch;
					_channel.pitch = value;
					EnableFinishChecking(((_timeToClipEnd - DspTime()) / value) * oldPitch);
				}
			}
		}

		private float DspTime()
		{
			return (float)AudioSettings.dspTime;
		}

		public void VolumeToProxy()
		{
			_proxyVolume = _currentVolume;
		}

		public void VolumeFromProxy()
		{
			Volume = _proxyVolume;
		}

		/// <summary>
		/// RequireComponent normally supplies the AudioSource and AddComponent is only the
		/// fallback. playOnAwake is forced off so that playback starts only through this class.
		/// </summary>
		private void Awake()
		{
			_channel = GetComponent<AudioSource>();
			if (_channel == null)
			{
				_channel = gameObject.AddComponent<AudioSource>();
			}
			_channel.playOnAwake = false;
			_player = PersistentAutoSingleton<AudioPlayer>.Get;

			// A group name set in the inspector registers this source with that group right away.
			if (!String.IsNullOrEmpty(_groupNameFromEditor))
			{
				_player.GetGroup(_groupNameFromEditor).AddAudioSource(this);
			}
		}

		/// <summary>
		/// Applies the player's default 3D settings and mixer. Then, if _playOnStart is set, it
		/// mirrors Play using the serialized loops, position and delay; a start position past the
		/// clip's length silently skips playback.
		/// </summary>
		private void Start()
		{
			AudioSourceDefaultParameters defParams = _player.audioSettings;
			if (defParams != null)
			{
				if (_useDefault3DSettings)
				{
					_channel.rolloffMode = defParams.volumeRolloff;
					_channel.dopplerLevel = defParams.dopplerLevel;
					_channel.spread = defParams.spread;
					_channel.minDistance = defParams.minDistance;
					_channel.maxDistance = defParams.maxDistance;
				}

				if (_channel.outputAudioMixerGroup == null)
				{
					_channel.outputAudioMixerGroup = defParams.defaultAudioMixer;
				}
			}

			if (_playOnStart)
			{
				if (_group == null)
				{
					Debug.LogError("[AudioSourceEx] AudioGroup is not specified! Set AudioGroup from editor.");
					return;
				}
				_paused = false;
				_loops = _autoStartLoops;
				_startPosition = _autoStartPosition;
				if (_startPosition > _channel.clip.length)
				{
					return;
				}
				_channel.time = _startPosition;
				_channel.loop = (_loops > 0);

				if (_channel.outputAudioMixerGroup == null)
				{
					_channel.outputAudioMixerGroup = _player.GetDefaultClipAudioMixer(_channel.clip);
				}

				// Takes the inspector-set channel volume as the base volume and rescales it by the
				// group and player volumes.
				Volume = _channel.volume;
				if (_autoStartDelay <= 0)
				{
					InternalPlay();
				}
				else
				{
					_delayedPlay = true;
					_delayedPlayTimeout = _autoStartDelay;
				}
			}
		}

		/// <summary>
		/// Restores the pooled defaults: 3D settings and default mixer from the player's settings,
		/// no group, auto-dispose on, and the world origin. The mixer is filled only when empty, so
		/// the previous one stays until Play or Play3D assigns another.
		/// </summary>
		internal void InternalReset()
		{
			AudioSourceDefaultParameters defParams = _player.audioSettings;
			if (defParams != null)
			{
				if (_useDefault3DSettings)
				{
					_channel.rolloffMode = defParams.volumeRolloff;
					_channel.dopplerLevel = defParams.dopplerLevel;
					_channel.spread = defParams.spread;
					_channel.minDistance = defParams.minDistance;
					_channel.maxDistance = defParams.maxDistance;
				}

				if (_channel.outputAudioMixerGroup == null)
				{
					_channel.outputAudioMixerGroup = defParams.defaultAudioMixer;
				}
			}
			

			_group = null;
			_autoDisposeWhenFinished = true;
			transform.position = Vector3.zero;
		}

		public void DisposeToPool()
		{
			Stop();
			// Stop has already handed back a source that disposes itself when finished.
			if (transform.parent != AudioSourcesPool.Get.transform)
			{
				// A source parented under the pool is already queued, and queuing it again would
				// let GetAudioSourceEx hand out the same object twice. Sources that were idle, or
				// had auto-dispose off, are queued here instead.
				AudioSourcesPool.Get.DisposeAudioSourceEx(this);
			}
		}

		public void AttachTo(Transform parent)
		{
			// A null parent falls back to the group's transform, which needs a group assigned.
			transform.SetParent(parent == null ? _group.transform : parent);
		}

		public void AttachToGroup()
		{
			transform.SetParent(_group.transform);
		}

		private void DisableFinishChecking()
		{
			_audioCompleteChecking = false;
		}

		/// <summary>
		/// The deadline is the DSP clock plus the given real seconds. Callers pass the remaining
		/// clip length over pitch, e.g. (4 − 1) / 2 = 1.5 s for a 4 s clip started at 1 s with
		/// pitch 2.
		/// </summary>
		private void EnableFinishChecking(float delay)
		{
			_audioCompleteChecking = true;
			_timeToClipEnd = DspTime() + delay;
		}

		/// <summary>
		/// Flags are cleared and the channel stopped before OnFinished, so listeners see a finished
		/// source. Listeners run before the reset and pooling, while Clip is still set.
		/// </summary>
		private void PlaybackFinished(bool manuallyStoped)
		{
			_isPlaying = false;
			_paused = false;
			_channel.Stop();
			if (OnFinished != null)
			{
				OnFinished.Invoke(this, manuallyStoped);
			}
			if (_autoDisposeWhenFinished)
			{
				InternalReset();
				AudioSourcesPool.Get.DisposeAudioSourceEx(this);
			}
		}

		private void OnSoundComplete()
		{
			// Each replay restarts from _startPosition and measures its deadline from there, so
			// every pass after the first covers the same span.
			_loops--;
			if (_loops <= 0)
			{
				PlaybackFinished(false);
				return;
			}
			_channel.time = _startPosition;
			_channel.Play();
			EnableFinishChecking((_channel.clip.length - _startPosition) / _channel.pitch);
		}

		private void InternalPlay()
		{
			// The clip is reported to the player as it starts. If the group or player is paused,
			// playback starts and is paused at once, keeping the position for a later resume.
			_isPlaying = true;
			_channel.Play();
			_player.RegisterPlay(_channel.clip);
			if (_group.Paused == false && _player.Paused == false)
			{
				EnableFinishChecking((_channel.clip.length - _channel.time) / _channel.pitch);
			}
			else
			{
				Paused = true;
			}
		}

		/// <summary>
		/// Returns false when there is no group, when the player's CanBePlayed refuses the clip
		/// (skipped by ignorePlayInterval), or when startPosition is past the clip's length. A
		/// delayed start still returns true. The channel is set up fully 2D with the given pan.
		/// </summary>
		public bool Play(float vol = 1.0f, float pan = 0.0f, int loops = 0, float startPosition = 0.0f, float pitch = 1.0f, float delaySeconds = 0.0f, AudioMixerGroup mixerGroup = null, bool ignorePlayInterval = false)
		{
			if (_group == null)
			{
				Debug.LogError("[AudioSourceEx] AudioGroup is not specified! Add AudioSource to any AudioGroup before play.");
				return false;
			}

			if (!ignorePlayInterval && !_player.CanBePlayed(_channel.clip))
			{
				return false;
			}

			_paused = false;

			_loops = loops;
			_startPosition = startPosition;
			if (startPosition > _channel.clip.length)
			{
				return false;
			}

			_channel.spatialBlend = 0;
			_channel.spatialize = false;
			_channel.panStereo = pan;
			_channel.pitch = pitch;
			_channel.time = startPosition;
			_channel.loop = (loops > 0);

			// Without an explicit mixer, the player's per-clip default is used.
			if (mixerGroup != null)
			{
				_channel.outputAudioMixerGroup = mixerGroup;
			}
			else
			{
				_channel.outputAudioMixerGroup = _player.GetDefaultClipAudioMixer(_channel.clip);
			}

			Volume = vol;
			// A positive delay is counted down in FixedUpdate instead of starting now.
			if (delaySeconds <= 0)
			{
				InternalPlay();
			}
			else
			{
				_delayedPlay = true;
				_delayedPlayTimeout = delaySeconds;
			}
			return true;
		}

		/// <summary>
		/// Same checks and results as Play, but fully spatialized and without touching panStereo,
		/// so a pan left from earlier 2D playback remains.
		/// </summary>
		public bool Play3D(float vol = 1.0f, int loops = 0, float startPosition = 0.0f, float pitch = 1.0f, float delaySeconds = 0.0f, AudioMixerGroup mixerGroup = null, bool ignorePlayInterval = false)
		{
			if (_group == null)
			{
				Debug.LogError("[AudioSourceEx] AudioGroup is not specified! Add AudioSource to any AudioGroup before play.");
				return false;
			}

			if (!ignorePlayInterval && !_player.CanBePlayed(_channel.clip))
			{
				return false;
			}

			_paused = false;

			_loops = loops;
			_startPosition = startPosition;
			if (startPosition > _channel.clip.length)
			{
				return false;
			}
			_channel.spatialBlend = 1.0f;
			_channel.spatialize = true;
			_channel.pitch = pitch;
			_channel.time = startPosition;
			_channel.loop = (loops > 0);

			if (mixerGroup != null)
			{
				_channel.outputAudioMixerGroup = mixerGroup;
			}
			else
			{
				_channel.outputAudioMixerGroup = _player.GetDefaultClipAudioMixer(_channel.clip);
			}

			Volume = vol;
			if (delaySeconds <= 0)
			{
				InternalPlay();
			}
			else
			{
				_delayedPlay = true;
				_delayedPlayTimeout = delaySeconds;
			}
			return true;
		}

		public void Stop()
		{
			// A play still waiting on its delay is cancelled too.
			if (Playing == true || _delayedPlay)
			{
				_delayedPlay = false;
				DisableFinishChecking();
				_channel.Stop();
				PlaybackFinished(true);
			}
		}

		public void Fade(float duration, float fromVolume, float toVolume, AudioFadeEffectComlpeteAction endEffect = AudioFadeEffectComlpeteAction.NONE)
		{
			// Sentinel values from AudioFadeEffectVolume are resolved to the current or proxy
			// volume when the fade starts, not while it runs.
			if (fromVolume == AudioFadeEffectVolume.CURRENT_VOLUME)
			{
				fromVolume = _currentVolume;
			}

			else if (fromVolume == AudioFadeEffectVolume.PROXY_VOLUME)
			{
				fromVolume = _proxyVolume;
			}

			if (toVolume == AudioFadeEffectVolume.CURRENT_VOLUME)
			{
				toVolume = _currentVolume;
			}

			else if (toVolume == AudioFadeEffectVolume.PROXY_VOLUME)
			{
				toVolume = _proxyVolume;
			}

			_fadingFrom = fromVolume;
			_fadingTo = toVolume;
			_audioFadeCompleteAction = endEffect;
			// The timer counts down from duration. A zero duration applies the target on the next
			// FixedUpdate without dividing by it.
			_fadeDuration = _fadeTimer = duration;
			_fading = true;
		}

		private void FixedUpdate()
		{
			// Each fixed tick runs three steps in order: delayed start, end-of-clip check, and
			// fade. The delay counts down only while neither the group, the player nor this source
			// is paused.
			if (_delayedPlay == true)
			{
				if (_group.Paused == false && _player.Paused == false && _paused == false)
				{
					_delayedPlayTimeout -= Time.fixedDeltaTime;
					if (_delayedPlayTimeout <= 0)
					{
						_delayedPlay = false;
						InternalPlay();
					}
				}
			}
			if (_audioCompleteChecking == true)
			{
				// The end is detected against the DSP-clock deadline, not against the channel's
				// own state.
				if (_timeToClipEnd <= DspTime())
				{
					DisableFinishChecking();
					OnSoundComplete();
				}
			}
			if (_fading == true)
			{
				// A fade ends without its end action once playback has finished. _isPlaying stays
				// true while paused, so a fade keeps running during a pause.
				if (_isPlaying == false)
				{
					_fading = false;
				}
				else
				{
					_fadeTimer -= Time.fixedDeltaTime;
					if (_fadeTimer <= 0)
					{
						_fading = false;
						Volume = _fadingTo;
						// STOP goes through Stop, so OnFinished reports a manual stop.
						if (_audioFadeCompleteAction == AudioFadeEffectComlpeteAction.STOP)
						{
							Stop();
						}
						else if (_audioFadeCompleteAction == AudioFadeEffectComlpeteAction.PAUSE)
						{
							Paused = true;
						}
					}
					else
					{
						// Progress is 1 minus the remaining share: a fade from 1 to 0 over 2 s
						// gives 0.25 after 0.5 s, and volume 0.75.
						Volume = Mathf.Lerp(_fadingFrom, _fadingTo, 1.0f - _fadeTimer / _fadeDuration);
					}
				}
			}

		}

		/// <summary>
		/// AddComponent adds the required AudioSource and runs Awake at once, so the new object
		/// already has its channel and player. Id and group are left for the caller.
		/// </summary>
		public static AudioSourceEx Create()
		{
			GameObject audioSourceGameObject = new GameObject("AudioSourceEx");
			AudioSourceEx audioSourceEx = audioSourceGameObject.AddComponent<AudioSourceEx>();

			AudioSource audioSource = audioSourceEx.GetComponent<AudioSource>();
			audioSource.playOnAwake = false;

			return audioSourceEx;
		}

	}
}

// Stand-in for the Unity engine: AudioClip, AudioSource playing its clip for the clip's length of simulated time, AudioSettings.dspTime and AudioMixerGroup.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        // Stand-in only: Unity makes groups inside a mixer asset; the starts make them here.
        public AudioMixerGroup(string name) { this.name = name; }
    }
}

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public sealed class AudioClip : Object
    {
        AudioClip() {}

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency == 0 ? 0 : (float)samples / frequency; } }

        // A blank clip (missing art) of lengthSamples / frequency seconds.
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }
    }

    public static class AudioSettings
    {
        // The DSP clock runs on real time, like Time.realtimeSinceStartup, whatever Time.timeScale is.
        public static double dspTime { get { return Time.realtimeSinceStartup; } }
    }

    public sealed class AudioSource : Behaviour
    {
        static readonly List<AudioSource> _active = new List<AudioSource>();

        static AudioSource()
        {
            Engine.BeforeUpdate += Advance;
            Host.ResetHooks += () => _active.Clear();
        }

        AudioClip _clip;
        [NonSerialized] bool _playing, _paused, _seeked;
        [NonSerialized] float _time;

        public AudioClip clip
        {
            get { return _clip; }
            set { if (value != _clip) { Stop(); _clip = value; } }
        }

        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float panStereo { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public bool spatialize { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float dopplerLevel { get; set; } = 1f;
        public float spread { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        // Playback position in seconds of the clip.
        public float time
        {
            get { return _time; }
            set { _time = _clip == null ? 0 : Mathf.Clamp(value, 0, _clip.length); _seeked = true; }
        }

        public bool isPlaying { get { return _playing && !_paused; } }

        // Plays from `time` (a playing source without a seek restarts from 0); a paused source resumes.
        public void Play()
        {
            if (_clip == null) return;
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            if (isPlaying && !_seeked) _time = 0;
            _seeked = false;
            _playing = true;
            _paused = false;
            if (!_active.Contains(this)) _active.Add(this);
        }

        public void Pause() { if (_playing) _paused = true; }

        public void Stop()
        {
            _playing = _paused = _seeked = false;
            _time = 0;
            _active.Remove(this);
        }

        void OnEnable() { if (playOnAwake) Play(); }
        void OnDisable() { Stop(); }

        // Each frame every playing source moves on by the real frame time times its pitch; past the end it loops or stops.
        static void Advance()
        {
            foreach (var s in _active.ToArray())
            {
                if (!s || s._clip == null) { _active.Remove(s); continue; }
                if (s._paused) continue;
                s._time += Time.unscaledDeltaTime * s.pitch;
                float length = s._clip.length;
                if (s._time < length) continue;
                if (s.loop && length > 0) s._time %= length;
                else s.Stop();
            }
        }
    }
}

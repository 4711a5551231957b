/*
 * Plays audio clips through pooled sources that are grouped under a persistent player object.
 * AudioPlayer is the root: it creates the source pool and named AudioGroup children, loads default
 * and per-clip settings, and pushes volume, mute, pause, stop, fade and proxy changes down to its
 * child groups. Each group forwards those changes to the sources it owns. Groups track ownership
 * through each source's _group field and prune sources that moved to another group or went back to
 * the pool. AudioPlayer also keeps a per-clip timer that is reset on each registered play and
 * advanced every frame, and that timer decides whether a clip may play again. AudioPlayer2D is a
 * static front end over the singleton.
 */
using Framework.AI;
using Framework.AI.ValveAI;
using Framework.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace Framework.Audio
{
    [Serializable]
    public class AudioClipSettingsEntry {
        public AudioClip clip;
        public bool hasPlayInterval = false;
        public float playInterval = 0f;
        public AudioMixerGroup audioMixer;
    }
    public class AudioFadeEffectVolume {
        public static float CURRENT_VOLUME = 2;
        public static float PROXY_VOLUME = 3;
    }
    public class AudioGroup : MonoBehaviour {
        private float _volume = 1f;
        private bool _muted = false;
        private bool _paused = false;

        /// <summary>
        /// May hold sources that now belong to another group, so every loop checks IsOwner, and
        /// Update later drops such entries.
        /// </summary>
        private List<AudioSourceEx> _ownedSounds = new List<AudioSourceEx>();

        /// <summary>
        /// Muted and Paused read this field, so it must be assigned before those setters run.
        /// </summary>
        internal AudioPlayer _player;

        public AudioMixerGroup defaultAudioMixerGroup;

        public float Volume {
            get {
                return _volume;
            }
            set {
                _volume = value;

                foreach (AudioSourceEx source in _ownedSounds) {
                    if (IsOwner(source)) {
                        // Assigns each source's volume to itself. The new group volume is not
                        // passed in, so any change depends on the source's own Volume setter.
                        source.Volume = source.Volume;
                    }
                }
            }
        }
        public bool Muted {
            get {
                return _muted;
            }
            set {
                _muted = value;
                // The effective flag is the group flag OR the player flag. A group unmuted under a
                // muted player still mutes its sources, and clearing the player flag restores each
                // group's own setting.
                bool isMuted = _muted;
                if (_player.Muted) {
                    isMuted = true;
                }
                foreach (AudioSourceEx source in _ownedSounds) {
                    if (IsOwner(source)) {
                        source.Muted = isMuted;
                    }
                }
            }
        }

        public bool Paused {
            get {
                return _paused;
            }
            set {
                _paused = value;
                bool isPaused = _paused;
                if (_player.Paused) {
                    isPaused = true;
                }
                foreach (AudioSourceEx source in _ownedSounds) {
                    if (IsOwner(source)) {
                        source.Paused = isPaused;
                    }
                }
            }
        }
        private void Awake() {
            gameObject.hideFlags = HideFlags.HideInInspector;
        }
        public AudioSourceEx GetAudioSource(Transform parent = null) {
            // Sources are parented to the group object unless a parent is given, and they start
            // with AutoDisposeWhenFinished set.
            AudioSourceEx source = AudioSourcesPool.Get.GetAudioSourceEx(parent == null ? transform : parent);
            source.AutoDisposeWhenFinished = true;
            AddAudioSource(source);

            return source;
        }
        internal void AddAudioSource(AudioSourceEx source) {
            // Only a source with no mixer output gets the group default, so an output set earlier
            // is kept.
            if (source.Channel.outputAudioMixerGroup == null) {
                source.Channel.outputAudioMixerGroup = defaultAudioMixerGroup;
            }
            // Claims the source. If another group listed it, that group stops treating it as its
            // own at once and removes it on its next Update.
            source._group = this;
            _ownedSounds.Add(source);
        }
        private bool IsOwner(AudioSourceEx source) {
            return source._group == this;
        }
        void Update() {
            Transform poolTransform = AudioSourcesPool.Get.transform;
            // Walks backwards so that RemoveAt does not shift entries still to be visited. An
            // entry is dropped when another group owns it, when it has been destroyed, or when it
            // sits under the pool transform again.
            for (int i = _ownedSounds.Count - 1; i >= 0; i--) {
                AudioSourceEx source = _ownedSounds[i];

                /// The source is return to pool.
                if (source._group != this || source == null || source.transform.parent == poolTransform) {
                    _ownedSounds.RemoveAt(i);
                }
            }
        }
        public void Stop() {
            foreach (AudioSourceEx source in _ownedSounds) {
                // Not only playing sources: Stop also cancels a play still waiting on its delay.
                if (IsOwner(source)) {
                    source.Stop();
                }
            }
            // Only the flag is cleared here; sources are not told to unpause.
            _paused = false;
        }

        public void Fade(float duration, float fromVolume, float toVolume, AudioFadeEffectComlpeteAction endEffect = AudioFadeEffectComlpeteAction.NONE) {
            foreach (AudioSourceEx source in _ownedSounds) {
                // Unlike Stop, this skips sources that are not playing.
                if (IsOwner(source) && source.Playing) {
                    source.Fade(duration, fromVolume, toVolume, endEffect);
                }
            }
        }

        public void VolumeToProxy() {
            foreach (AudioSourceEx source in _ownedSounds) {
                if (IsOwner(source)) {
                    source.VolumeToProxy();
                }
            }
        }

        public void VolumeFromProxy() {
            foreach (AudioSourceEx source in _ownedSounds) {
                if (IsOwner(source)) {
                    source.VolumeFromProxy();
                }
            }
        }
    }
    public class AudioPlayer : PersistentAutoSingleton<AudioPlayer> {
        private float _volume = 1f;
        private bool _muted = false;
        private bool _paused = false;

        public float Volume {
            get {
                return _volume;
            }
            set {
                _volume = value;

                // Overwrites every active child group's volume with the player volume, so a group
                // that was set separately loses its own value.
                AudioGroup[] groups = gameObject.GetComponentsInChildren<AudioGroup>();
                foreach (var group in groups) {
                    group.Volume = _volume;
                }
            }
        }
        public bool Muted {
            get {
                return _muted;
            }
            set {
                _muted = value;

                AudioGroup[] groups = gameObject.GetComponentsInChildren<AudioGroup>();
                foreach (var group in groups) {
                    // Reassigns each group's own flag so that its setter recombines it with the
                    // new player flag.
                    group.Muted = group.Muted;
                }
            }
        }

        public bool Paused {
            get {
                return _paused;
            }
            set {
                _paused = value;

                AudioGroup[] groups = gameObject.GetComponentsInChildren<AudioGroup>();
                foreach (var group in groups) {
                    // As with Muted, each group keeps its own flag and recombines it with the
                    // new player pause.
                    group.Paused = group.Paused;
                }
            }
        }

        public AudioSourceDefaultParameters audioSettings;
        public AudioClipsSettings audioClipsPlayIntervals;

        /// <summary>
        /// Runtime timers keyed by clip, with one entry for each clip that has ever registered a
        /// play.
        /// </summary>
        Dictionary<AudioClip, AudioClipSettingsEntry> _runtimePlayIntervals = new Dictionary<AudioClip, AudioClipSettingsEntry>();

        protected override void SingletonAwake() {
            transform.position = Vector3.zero;

            // The pool object is a child of the player, and AudioGroup.Update treats a source
            // parented to the pool's transform as returned.
            GameObject poolGO = new GameObject("_internal_pool_");
            poolGO.transform.SetParent(transform);

            AudioSourcesPool pool = poolGO.AddComponent<AudioSourcesPool>();
            pool._player = this;

            /// Load assets data.
            if (this.audioSettings == null) {
                // This runs only when nothing was assigned in the Inspector. LoadAll with an empty
                // path loads every asset of that type from Resources folders, and the first
                // instance found in memory is used.
                Resources.LoadAll<AudioSourceDefaultParameters>(string.Empty);
                AudioSourceDefaultParameters[] objs = Resources.FindObjectsOfTypeAll<AudioSourceDefaultParameters>();
                if (objs.Length > 0) {
                    this.audioSettings = objs[0];
                }
            }

            if (this.audioClipsPlayIntervals == null) {
                Resources.LoadAll<AudioClipsSettings>(string.Empty);
                AudioClipsSettings[] objs = Resources.FindObjectsOfTypeAll<AudioClipsSettings>();
                if (objs.Length > 0) {
                    this.audioClipsPlayIntervals = objs[0];
                }
            }

            if (this.audioClipsPlayIntervals != null) {
                this.audioClipsPlayIntervals.RuntimeInitialize();
            }
        }

        /// <summary>
        /// Restarts the clip's timer at zero and creates the entry on the clip's first play.
        /// </summary>
        internal void RegisterPlay(AudioClip clip) {
            AudioClipSettingsEntry entry;
            if (_runtimePlayIntervals.TryGetValue(clip, out entry)) {
                entry.playInterval = 0;
                _runtimePlayIntervals[clip] = entry;
            } else {
                /// Create interval entry.
                entry = new AudioClipSettingsEntry();
                entry.clip = clip;
                entry.playInterval = 0;
                _runtimePlayIntervals.Add(clip, entry);
            }
        }

        /// <summary>
        /// Lookup order is the clip's own interval, then the default minimum interval, then 0. When
        /// there is no clip settings asset at all, the default is not consulted.
        /// </summary>
        float GetPlayInterval(AudioClip clip) {
            if (audioClipsPlayIntervals == null) {
                return 0f;
            }
            float interval;
            if (audioClipsPlayIntervals.GetClipPlayInterval(clip, out interval)) {
                return interval;
            }
            if (audioSettings != null) {
                return audioSettings.defaultClipMinimumPlayInterval;
            }
            return 0f;
        }

        internal bool CanBePlayed(AudioClip clip) {
            AudioClipSettingsEntry entry;
            if (_runtimePlayIntervals.TryGetValue(clip, out entry)) {
                float interval = GetPlayInterval(clip);
                // The comparison is strictly greater. With an interval of 0.1 s, a clip played
                // 0.05 s ago is refused and one played 0.12 s ago is allowed. A clip that never
                // registered a play is always allowed. With an interval of 0, a clip is refused
                // until Update has added some time.
                return entry.playInterval > interval;
            } else {
                return true;
            }
        }

        internal AudioMixerGroup GetDefaultClipAudioMixer(AudioClip clip) {
            if (audioClipsPlayIntervals == null) {
                return null;
            }
            AudioMixerGroup theMixer;
            if (audioClipsPlayIntervals.GetClipAudioMixer(clip, out theMixer)) {
                return theMixer;
            }
            return null;
        }
        public AudioGroup GetGroup(string groupName) {
            // Matches by GameObject name among active child groups. With no match, a new group
            // object is created under the player, so later player-wide calls reach it.
            AudioGroup[] groups = gameObject.GetComponentsInChildren<AudioGroup>();
            foreach (AudioGroup group in groups) {
                if (group.gameObject.name == groupName) {
                    return group;
                }
            }

            GameObject go = new GameObject(groupName);
            AudioGroup newGroup = go.AddComponent<AudioGroup>();
            newGroup._player = AudioPlayer.Get;
            go.transform.SetParent(transform);

            return newGroup;
        }

        /// <summary>
        /// Every call goes through GetGroup, so passing an unknown group name here creates that
        /// group.
        /// </summary>
        public AudioSourceEx GetAudioSource(AudioClip clip, string groupName, bool autoDisposeWhenFinished = true) {
            AudioGroup group = GetGroup(groupName);
            AudioSourceEx source = group.GetAudioSource();

            // Overrides the auto-dispose flag that the group has just set to true.
            source.AutoDisposeWhenFinished = autoDisposeWhenFinished;
            source.Clip = clip;

            return source;
        }

        public AudioSourceEx PlayAudio(AudioClip clip, string groupName, float volume = 1f, float pan = 0.0f, int loops = 0, float startPosition = 0f, float pitch = 1, float delaySeconds = 0, AudioMixerGroup audioGroup = null, bool ignorePlayInterval = false) {
            AudioSourceEx source = GetAudioSource(clip, groupName, true);

            // Returns null when Play reports failure, although the source has still been taken
            // from the pool and registered with the group.
            if (source.Play(volume, pan, loops, startPosition, pitch, delaySeconds, audioGroup, ignorePlayInterval)) {
                return source;
            }
            return null;
        }
        public AudioSourceEx PlayAudio3D(AudioClip clip, string groupName, Transform attachSourceTo, float volume = 1f, int loops = 0, float startPosition = 0f, float pitch = 1, float delaySeconds = 0, AudioMixerGroup audioGroup = null, bool ignorePlayInterval = false) {
            AudioSourceEx source = GetAudioSource(clip, groupName, true);
            source.AttachTo(attachSourceTo);

            if (source.Play3D(volume, loops, startPosition, pitch, delaySeconds, audioGroup, ignorePlayInterval)) {
                return source;
            }
            return null;
        }

        public void Stop() {
            AudioGroup[] groups = gameObject.GetComponentsInChildren<AudioGroup>();
            foreach (var group in groups) {
                group.Stop();
            }
        }
        public void Fade(float duration, float fromVolume, float toVolume, AudioFadeEffectComlpeteAction endEffect = AudioFadeEffectComlpeteAction.NONE) {
            AudioGroup[] groups = gameObject.GetComponentsInChildren<AudioGroup>();
            foreach (AudioGroup group in groups) {
                group.Fade(duration, fromVolume, toVolume, endEffect);
            }
        }
        public void VolumeToProxy() {
            AudioGroup[] groups = gameObject.GetComponentsInChildren<AudioGroup>();
            foreach (AudioGroup group in groups) {
                group.VolumeToProxy();
            }
        }
        public void VolumeFromProxy() {
            AudioGroup[] groups = gameObject.GetComponentsInChildren<AudioGroup>();
            foreach (AudioGroup group in groups) {
                group.VolumeFromProxy();
            }
        }
        private void Update() {
            // Advances every clip timer once per frame, so the time since a clip's last registered
            // play keeps growing until RegisterPlay resets it.
            foreach (AudioClipSettingsEntry entry in _runtimePlayIntervals.Values) {
                entry.playInterval += Time.deltaTime;
            }
        }
    }
    /// <summary>
    /// Static front end that forwards every call to the AudioPlayer singleton.
    /// </summary>
    public class AudioPlayer2D {
        #region Class methods
        public static float Volume {
            get {
                return AudioPlayer.Get.Volume;
            }
            set {
                AudioPlayer.Get.Volume = value;
            }
        }
        public static bool Muted {
            get {
                return AudioPlayer.Get.Muted;
            }
            set {
                AudioPlayer.Get.Muted = value;
            }
        }

        public static bool Paused {
            get {
                return AudioPlayer.Get.Paused;
            }
            set {
                AudioPlayer.Get.Paused = value;
            }
        }

        public static AudioGroup GetGroup(string groupName) {
            return AudioPlayer.Get.GetGroup(groupName);
        }

        /// <summary>
        /// Unlike the other members this is an instance property, and it returns the same group
        /// that PlaySound uses.
        /// </summary>
        public AudioGroup SoundGroup {
            get {
                return AudioPlayer.Get.GetGroup("sound");
            }
        }

        public AudioGroup MusicGroup {
            get {
                return AudioPlayer.Get.GetGroup("music");
            }
        }

        public static AudioSourceEx GetAudioSource(AudioClip clip, string groupName, bool autoDisposeWhenFinished = true) {
            return AudioPlayer.Get.GetAudioSource(clip, groupName, autoDisposeWhenFinished);
        }

        public static AudioSourceEx PlayAudio(AudioClip clip, string groupName, float volume = 1f, float pan = 0.0f, int loops = 0, float startPosition = 0f, float pitch = 1, float delaySeconds = 0, AudioMixerGroup audioGroup = null, bool ignorePlayInterval = false) {
            return AudioPlayer.Get.PlayAudio(clip, groupName, volume, pan, loops, startPosition, pitch, delaySeconds, audioGroup, ignorePlayInterval);
        }
        public static AudioSourceEx PlayAudioInfinite(AudioClip clip, string groupName, float volume = 1f, float pan = 0.0f, float startPosition = 0f, float pitch = 1, float delaySeconds = 0, AudioMixerGroup audioGroup = null, bool ignorePlayInterval = false) {
            // The infinite variants pass int.MaxValue as the loop count.
            return AudioPlayer.Get.PlayAudio(clip, groupName, volume, pan, int.MaxValue, startPosition, pitch, delaySeconds, audioGroup, ignorePlayInterval);
        }

        public static AudioSourceEx PlaySound(AudioClip clip, float volume = 1f, float pan = 0.0f, int loops = 0, float startPosition = 0f, float pitch = 1, float delaySeconds = 0, AudioMixerGroup audioGroup = null, bool ignorePlayInterval = false) {
            // Same as PlayAudio, with the group fixed to "sound".
            AudioSourceEx source = AudioPlayer.Get.GetAudioSource(clip, "sound", true);

            if (source.Play(volume, pan, loops, startPosition, pitch, delaySeconds, audioGroup, ignorePlayInterval)) {
                return source;
            }
            return null;
        }
        public static AudioSourceEx PlaySoundInfinite(AudioClip clip, float volume = 1f, float pan = 0.0f, float startPosition = 0f, float pitch = 1, float delaySeconds = 0, AudioMixerGroup audioGroup = null, bool ignorePlayInterval = false) {
            return AudioPlayer.Get.PlayAudio(clip, "sound", volume, pan, int.MaxValue, startPosition, pitch, delaySeconds, audioGroup, ignorePlayInterval);
        }

        public static AudioSourceEx PlayMusic(AudioClip clip, float volume = 1f, float pan = 0.0f, int loops = 0, float startPosition = 0f, float pitch = 1, float delaySeconds = 0, AudioMixerGroup audioGroup = null) {
            AudioSourceEx source = AudioPlayer.Get.GetAudioSource(clip, "music", true);
            // Music is always subject to the play interval, because ignorePlayInterval is passed
            // as false.
            if (source.Play(volume, pan, loops, startPosition, pitch, delaySeconds, audioGroup, false)) {
                return source;
            }
            return null;
        }
        public static AudioSourceEx PlayMusicInfinite(AudioClip clip, float volume = 1f, float pan = 0.0f, float startPosition = 0f, float pitch = 1, float delaySeconds = 0, AudioMixerGroup audioGroup = null) {
            return AudioPlayer.Get.PlayAudio(clip, "music", volume, pan, int.MaxValue, startPosition, pitch, delaySeconds, audioGroup, false);
        }

        public static void Stop() {
            AudioPlayer.Get.Stop();
        }
        public static void Fade(float duration, float fromVolume, float toVolume, AudioFadeEffectComlpeteAction endEffect = AudioFadeEffectComlpeteAction.NONE) {
            AudioPlayer.Get.Fade(duration, fromVolume, toVolume, endEffect);
        }
        public static void VolumeToProxy() {
            AudioPlayer.Get.VolumeToProxy();
        }
        public static void VolumeFromProxy() {
            AudioPlayer.Get.VolumeFromProxy();
        }
        #endregion
    }
}

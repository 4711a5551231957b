// Stand-in for the Unity engine: VideoPlayer "prepares" a local file (a path or file:// URL) a frame after Prepare and then "plays" it.
using System;
using System.IO;

namespace UnityEngine.Video
{
    public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }

    public sealed class VideoPlayer : Behaviour
    {
        [NonSerialized] int _preparedFrame = -1;
        [NonSerialized] bool _playing;

        public string url { get; set; }
        public VideoRenderMode renderMode { get; set; }
        public RenderTexture targetTexture { get; set; }

        public bool isPrepared { get { return _preparedFrame >= 0 && Time.frameCount >= _preparedFrame; } }
        public bool isPlaying { get { return _playing && isPrepared; } }

        public void Prepare()
        {
            if (_preparedFrame >= 0) return;
            // Only an existing local file prepares here, while Unity's VideoPlayer also streams
            // http and https URLs.
            string path = WWW.LocalPath(url);
            if (path != null && File.Exists(path)) _preparedFrame = Time.frameCount + 1;
            else Debug.LogError("VideoPlayer cannot play url : " + url);
        }

        public void Play()
        {
            Prepare();
            _playing = _preparedFrame >= 0;
        }

        public void Stop()
        {
            _playing = false;
            _preparedFrame = -1;
        }

        void OnDisable() { Stop(); }
    }
}

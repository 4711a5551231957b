// Stand-in for the Unity engine: WWW reads file:// URLs and local paths for real, a frame after it is made; any other address fails, as with no network.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly int _doneFrame;
        readonly byte[] _bytes;
        readonly string _error;
        Texture2D _texture;

        public WWW(string url)
        {
            this.url = url;
            _doneFrame = Time.frameCount + 1;
            string path = LocalPath(url);
            if (path == null) _error = "Cannot resolve destination host";
            else
            {
                try { _bytes = File.ReadAllBytes(path); }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) { _error = "Cannot connect to destination host"; }
            }
        }

        public string url { get; private set; }
        public bool isDone { get { return Time.frameCount >= _doneFrame; } }
        public override bool keepWaiting { get { return !isDone; } }
        public string error { get { return _error; } }
        public byte[] bytes { get { return _bytes ?? new byte[0]; } }
        public string text { get { return _bytes == null ? "" : Encoding.UTF8.GetString(_bytes); } }

        // The downloaded image decoded (PNG or JPG); an 8x8 texture if the data is no image, as Unity's; null after an error.
        public Texture2D texture
        {
            get
            {
                if (_texture == null && _bytes != null)
                {
                    _texture = new Texture2D(2, 2);
                    _texture.LoadImage(_bytes);
                }
                return _texture;
            }
        }

        public void LoadImageIntoTexture(Texture2D texture) { if (_bytes != null) texture.LoadImage(_bytes); }
        public void Dispose() {}

        public static string UnEscapeURL(string s) { return WebUtility.UrlDecode(s); }

        static readonly Regex _scheme = new Regex("^[A-Za-z][A-Za-z0-9+.-]*://");

        // The file a file:// URL or a plain path names; null for any other address (no network here).
        internal static string LocalPath(string url)
        {
            if (string.IsNullOrEmpty(url)) return null;
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) return new Uri(url).LocalPath;
            return _scheme.IsMatch(url) ? null : url;
        }
    }
}

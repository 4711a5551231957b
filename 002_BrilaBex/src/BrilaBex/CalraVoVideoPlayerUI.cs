/*
 * Plays a cached video file in a RawImage for the cross-promo banner. OnEnable sizes a fresh
 * render texture from the RawImage and the banner's scale, and OnDisable destroys it. Play(string)
 * sets the URL, prepares the clip and starts playback once preparation finishes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;

namespace BrilaBex {
    /// <summary>
    /// The video is drawn into a RenderTexture shown by the RawImage. This needs an
    /// CalraVoCrossPromoBanner parent, which OnEnable reads.
    /// </summary>
    [RequireComponent(typeof(VideoPlayer))]
    [RequireComponent(typeof(RawImage))]
    public class CalraVoVideoPlayerUI : MonoBehaviour {
        VideoPlayer _videoPlayer;
        RawImage _rawImage;
        RenderTexture _rt;

        void Awake () {
            _videoPlayer = GetComponent<VideoPlayer>();
            _rawImage = GetComponent<RawImage>();
        }

        void OnEnable () {
            Vector2 bannerScale = _rawImage.GetComponentInParent<CalraVoCrossPromoBanner>().transform.localScale;
            Vector2 size = _rawImage.rectTransform.sizeDelta;

            // A 200x100 RawImage under a banner scaled 1.5 gives a 300x150 texture with no depth
            // buffer; fractions are truncated.
            _rt = new RenderTexture((int)(size.x * bannerScale.x), (int)(size.y * bannerScale.y), 0);
            
            _rawImage.texture = _rt;
            _videoPlayer.renderMode = VideoRenderMode.RenderTexture;
            _videoPlayer.targetTexture = _rt;
        }

        /// <summary>
        /// A new texture is made on every enable, so each one is released on the matching disable.
        /// </summary>
        void OnDisable () {
            if (_rt != null) {
                Destroy(_rt);
            }
        }

        IEnumerator Play () {
            // Prepare finishes asynchronously, so this coroutine checks each frame until the clip
            // is ready.
            yield return new WaitUntil(() => _videoPlayer.isPrepared);

            _videoPlayer.Play();
        }

        public void Play (string videoUrl) {
            _videoPlayer.url = videoUrl;
            _videoPlayer.Prepare();

            StartCoroutine(Play());
        }

        public void Stop () {
            // _videoPlayer is null until Awake runs, and Awake runs only once this object has been
            // active. The banner may call Stop while the object is still inactive.
            if (_videoPlayer != null) {
                _videoPlayer.Stop();
            }
        }
    }
}

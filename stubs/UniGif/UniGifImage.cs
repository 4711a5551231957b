// Stand-in for UniGif's UniGifImage: decodes a GIF with SixLabors.ImageSharp into Texture2D frames and shows them in turn on a RawImage.
using System.Collections;
using System.Collections.Generic;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using UnityEngine;
using UnityEngine.UI;

public class UniGifImage : MonoBehaviour
{
    public RawImage rawImage;

    readonly List<Texture2D> _frames = new List<Texture2D>();
    readonly List<float> _delays = new List<float>();
    bool _playing;
    int _frame;
    float _nextFrameTime;

    public IEnumerator SetGifFromBytes(byte[] bytes, bool autoPlay)
    {
        Clear();
        if (rawImage == null)
        {
            rawImage = GetComponent<RawImage>();
        }
        try
        {
            Decode(bytes);
        }
        catch (ImageFormatException e)
        {
            Debug.LogError("[UniGifImage] GIF decode error: " + e.Message.Split('\n')[0]);
            yield break;
        }
        _frame = 0;
        rawImage.texture = _frames[0];
        _nextFrameTime = Time.time + _delays[0];
        _playing = autoPlay;
    }

    public void Clear()
    {
        _playing = false;
        _frames.Clear();
        _delays.Clear();
        if (rawImage != null)
        {
            rawImage.texture = null;
        }
    }

    // Each ImageSharp frame is the whole composed picture; rows are flipped, as Unity's textures start at the bottom.
    void Decode(byte[] bytes)
    {
        using (Image<Rgba32> image = SixLabors.ImageSharp.Image.Load<Rgba32>(bytes))
        {
            int w = image.Width;
            int h = image.Height;
            Rgba32[] pixels = new Rgba32[w * h];
            Color32[] colors = new Color32[w * h];
            foreach (ImageFrame<Rgba32> frame in image.Frames)
            {
                frame.CopyPixelDataTo(pixels);
                for (int y = 0; y < h; y++)
                {
                    for (int x = 0; x < w; x++)
                    {
                        Rgba32 p = pixels[y * w + x];
                        colors[(h - 1 - y) * w + x] = new Color32(p.R, p.G, p.B, p.A);
                    }
                }
                Texture2D texture = new Texture2D(w, h);
                texture.SetPixels32(colors);
                texture.Apply();
                _frames.Add(texture);
                // Hundredths of a second; 0 is shown as 0.1 s, as browsers do.
                int delay = frame.Metadata.GetGifMetadata().FrameDelay;
                _delays.Add(delay > 0 ? delay / 100f : 0.1f);
            }
        }
    }

    void Update()
    {
        if (!_playing || Time.time < _nextFrameTime)
        {
            return;
        }
        _frame = (_frame + 1) % _frames.Count;
        rawImage.texture = _frames[_frame];
        _nextFrameTime = Time.time + _delays[_frame];
    }
}

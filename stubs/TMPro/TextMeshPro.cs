// Stand-in for TextMesh Pro: TextMeshProUGUI is a UI Graphic holding its text and alignment; GetTextInfo counts lines by '\n' (wrapping is not modelled).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft = 257, Center = 514, MidlineLeft = 4097 }

    public class TMP_TextInfo
    {
        public int lineCount;
    }

    public class TextMeshProUGUI : MaskableGraphic
    {
        string _text = "";

        public string text { get { return _text; } set { _text = value ?? ""; SetVerticesDirty(); } }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;

        public TMP_TextInfo GetTextInfo(string text)
        {
            return new TMP_TextInfo { lineCount = string.IsNullOrEmpty(text) ? 0 : text.Split('\n').Length };
        }

        internal override string ShowText() { return UIHost.Quote(_text); }
    }
}

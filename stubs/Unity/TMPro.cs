// Stand-in for TextMesh Pro (engine package, not rebuilt): text and its settings kept, sizes estimated.
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft, Top, Center, Right, BottomLeft, BottomRight, MidlineLeft, MidlineRight }
    public enum TextOverflowModes { Overflow, Ellipsis }
    public enum TextWrappingModes { NoWrap, Normal }
    public enum FontStyles { Bold = 1 }

    public abstract class TMP_Text : MaskableGraphic
    {
        public string text = "";
        public float fontSize = 36f, fontSizeMin = 18f, fontSizeMax = 72f;
        public bool enableAutoSizing, richText = true;
        public TextAlignmentOptions alignment;
        public TextOverflowModes overflowMode;
        public TextWrappingModes textWrappingMode = TextWrappingModes.Normal;
        public FontStyles fontStyle;

        string[] Lines => (richText ? Regex.Replace(text ?? "", "<[^>]*>", "") : text ?? "").Split('\n');
        /// <summary>Estimated: half the font size per shown character.</summary>
        float LineWidth(string line) => line.Length * fontSize * 0.5f;
        public float preferredWidth { get { float w = 0; foreach (var l in Lines) w = Mathf.Max(w, LineWidth(l)); return w; } }
        /// <summary>Estimated: a font size per line, lines wrapped at the rect's width.</summary>
        public float preferredHeight
        {
            get
            {
                float width = rectTransform.rect.width, h = 0;
                foreach (var l in Lines) h += fontSize * (textWrappingMode == TextWrappingModes.Normal && width > 0 ? Mathf.Max(1, Mathf.CeilToInt(LineWidth(l) / width)) : 1);
                return h;
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text { }
}

// Stand-in for TextMesh Pro (engine package, not rebuilt): text and its settings kept, sizes estimated.
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, Left = 513, Center = 514, Right = 516,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100,
    }
    public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate, ScrollRect, Page, Linked }
    public enum TextWrappingModes { NoWrap, Normal, PreserveWhitespace, PreserveWhitespaceNoWrap }
    [Flags] public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64 }

    public abstract class TMP_Text : MaskableGraphic
    {
        public string text = "";
        public float fontSize = 36f, fontSizeMin = 18f, fontSizeMax = 72f;
        public bool enableAutoSizing, richText = true;
        public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
        public TextOverflowModes overflowMode;
        public TextWrappingModes textWrappingMode = TextWrappingModes.Normal;
        public FontStyles fontStyle;

        string[] Lines => (richText ? Regex.Replace(text ?? "", "<[^>]*>", "") : text ?? "").Split('\n');
        /// <summary>Estimated: half the font size per shown character, 1.2 font sizes per line.</summary>
        public float preferredWidth { get { float w = 0; foreach (var l in Lines) w = Mathf.Max(w, l.Length * fontSize * 0.5f); return w; } }
        public float preferredHeight => Lines.Length * fontSize * 1.2f;
    }

    public class TextMeshProUGUI : TMP_Text { }
}

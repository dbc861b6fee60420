// Stand-in for TextMeshPro (TMPro): the UI text component and its font asset and option enums; nothing is drawn.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : UnityEngine.Object { }

    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, UpperCase = 16, SmallCaps = 32 }

    public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate }

    [Flags]
    public enum TextAlignmentOptions
    {
        Left = 0x1, Center = 0x2, Right = 0x4,
        Top = 0x100, Midline = 0x2000, Bottom = 0x400,
        TopLeft = Top | Left, MidlineLeft = Midline | Left, BottomLeft = Bottom | Left, BottomRight = Bottom | Right,
    }

    public class TextMeshProUGUI : Graphic
    {
        /// <summary>
        /// A plain field here; in TextMeshPro, setting text is a property call that marks the text
        /// for rebuild.
        /// </summary>
        public string text = "";
        public TMP_FontAsset font;
        public Material fontSharedMaterial;
        public float fontSize = 36, fontSizeMin = 18, fontSizeMax = 72, characterSpacing;
        public bool enableAutoSizing, enableWordWrapping = true;
        public FontStyles fontStyle;
        public Vector4 margin;
        public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
        public TextOverflowModes overflowMode;
    }
}

// Stand-in for the Unity engine's TextMeshPro: texts keep their string and settings; nothing is
// laid out or drawn.
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace TMPro
{
    [System.Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
        LowerCase = 8,
        UpperCase = 16,
        SmallCaps = 32,
        Strikethrough = 64    }

    public enum TextAlignmentOptions
    {
        TopLeft,
        Top,
        TopRight,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight
    }

    public enum TextWrappingModes
    {
        NoWrap,
        Normal
    }

    public class TMP_FontAsset : Object
    {
        public Material material;
    }

    /// <summary>
    /// This class is not abstract here, unlike TextMeshPro's TMP_Text, so the base class itself can
    /// be used as a component.
    /// </summary>
    public class TMP_Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
        public TMP_FontAsset font { get; set; }
        public Material fontSharedMaterial { get; set; }
        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
        public bool richText { get; set; } = true;
        public float lineSpacing { get; set; }
        public float characterSpacing { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}

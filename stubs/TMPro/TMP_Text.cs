// Stand-in for TextMesh Pro's TMP_Text: holds the text and its settings, and measures it with a simple fixed-advance font model.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.TextCore;
using UnityEngine.UI;

namespace TMPro
{
    // Concrete (unlike the engine's) so that serialized TMP_Text fields can receive placeholder texts.
    public class TMP_Text : MaskableGraphic
    {
        private static readonly Regex FormatItem = new Regex(@"\{(\d)(?::([^}]*))?\}");
        private static readonly Regex Tag = new Regex(@"<(/?)([a-zA-Z#][^<>]*)>");

        [SerializeField] private string _text = string.Empty;
        [SerializeField] private TMP_FontAsset _font;
        [SerializeField] private float _fontSize = 36f;
        [SerializeField] private float _fontSizeMin = 18f;
        [SerializeField] private float _fontSizeMax = 72f;
        [SerializeField] private bool _enableAutoSizing;
        [SerializeField] private FontStyles _fontStyle = FontStyles.Normal;
        [SerializeField] private TextAlignmentOptions _alignment = TextAlignmentOptions.TopLeft;
        [SerializeField] private bool _richText = true;
        [SerializeField] private int _maxVisibleCharacters = 99999;
        [SerializeField] private Vector4 _margin;
        [SerializeField] private TextOverflowModes _overflowMode = TextOverflowModes.Overflow;
        [SerializeField] private bool _enableWordWrapping = true;
        [SerializeField] private float _lineSpacing;
        [SerializeField] private float _characterSpacing;
        [SerializeField] private float _wordSpacing;
        [SerializeField] private bool _enableVertexGradient;
        [SerializeField] private VertexGradient _colorGradient = new VertexGradient(Color.white);
        private TMP_TextInfo _textInfo;
        private float _autoSizedFontSize = -1f;

        public virtual string text
        {
            get { return _text; }
            // The engine's setter also marks the layout and vertices dirty so the mesh is rebuilt;
            // this stub only stores the string, which may be null.
            set { _text = value; }
        }

        public TMP_FontAsset font
        {
            get { return _font != null ? _font : TMP_FontAsset.defaultFontAsset; }
            set { _font = value; }
        }

        // With auto sizing on, this reads as the size picked by the last layout.
        public float fontSize
        {
            get { return _enableAutoSizing && _autoSizedFontSize > 0f ? _autoSizedFontSize : _fontSize; }
            set
            {
                _fontSize = value;
                _autoSizedFontSize = -1f;
            }
        }

        public float fontSizeMin
        {
            get { return _fontSizeMin; }
            set { _fontSizeMin = value; }
        }

        public float fontSizeMax
        {
            get { return _fontSizeMax; }
            set { _fontSizeMax = value; }
        }

        public bool enableAutoSizing
        {
            get { return _enableAutoSizing; }
            set { _enableAutoSizing = value; }
        }

        public FontStyles fontStyle
        {
            get { return _fontStyle; }
            set { _fontStyle = value; }
        }

        public TextAlignmentOptions alignment
        {
            get { return _alignment; }
            set { _alignment = value; }
        }

        public HorizontalAlignmentOptions horizontalAlignment
        {
            get { return (HorizontalAlignmentOptions)((int)_alignment & 0xFF); }
            set { _alignment = (TextAlignmentOptions)(((int)_alignment & 0xFF00) | (int)value); }
        }

        public VerticalAlignmentOptions verticalAlignment
        {
            get { return (VerticalAlignmentOptions)((int)_alignment & 0xFF00); }
            set { _alignment = (TextAlignmentOptions)(((int)_alignment & 0xFF) | (int)value); }
        }

        public bool richText
        {
            get { return _richText; }
            set { _richText = value; }
        }

        public int maxVisibleCharacters
        {
            // Stored only: Measure counts every character, while the engine hides the characters
            // past this count.
            get { return _maxVisibleCharacters; }
            set { _maxVisibleCharacters = value; }
        }

        // Left, top, right, bottom insets of the text area.
        public Vector4 margin
        {
            get { return _margin; }
            set { _margin = value; }
        }

        public TextOverflowModes overflowMode
        {
            // Stored only: this stub never clips, adds an ellipsis or pages the text, while the
            // engine applies the mode when it builds the mesh; here the mode only feeds
            // isTextTruncated.
            get { return _overflowMode; }
            set { _overflowMode = value; }
        }

        public bool enableWordWrapping
        {
            get { return _enableWordWrapping; }
            set { _enableWordWrapping = value; }
        }

        // Spacings are in hundredths of an em, as in the engine.
        public float lineSpacing
        {
            get { return _lineSpacing; }
            set { _lineSpacing = value; }
        }

        public float characterSpacing
        {
            get { return _characterSpacing; }
            set { _characterSpacing = value; }
        }

        public float wordSpacing
        {
            get { return _wordSpacing; }
            set { _wordSpacing = value; }
        }

        public bool enableVertexGradient
        {
            get { return _enableVertexGradient; }
            set { _enableVertexGradient = value; }
        }

        public VertexGradient colorGradient
        {
            get { return _colorGradient; }
            set { _colorGradient = value; }
        }

        public float alpha
        {
            get { return color.a; }
            set
            {
                Color current = color;
                current.a = value;
                color = current;
            }
        }

        public TMP_TextInfo textInfo
        {
            // Each read re-runs the whole layout in this stub, while the engine's getter returns
            // the info left by the last mesh update without rebuilding it.
            get
            {
                ForceMeshUpdate();
                return _textInfo;
            }
        }

        // Width of the text on its own lines (no wrapping), margins included.
        public float preferredWidth => Measure(ParsedText(_text), float.PositiveInfinity, fontSize).Width + _margin.x + _margin.z;

        // Height of the text wrapped to the current width, margins included.
        public float preferredHeight => Measure(ParsedText(_text), WrapWidth(), fontSize).Height + _margin.y + _margin.w;

        public bool isTextOverflowing => LayoutInRect().Overflowing;

        public bool isTextTruncated
        {
            get
            {
                bool cuts = _overflowMode == TextOverflowModes.Truncate || _overflowMode == TextOverflowModes.Ellipsis;
                return cuts && LayoutInRect().Overflowing;
            }
        }

        public void SetText(string sourceText)
        {
            text = sourceText;
        }

        public void SetText(StringBuilder sourceText)
        {
            text = sourceText?.ToString();
        }

        public void SetText(string sourceText, float arg0)
        {
            text = Format(sourceText, arg0, 0f, 0f);
        }

        public void SetText(string sourceText, float arg0, float arg1)
        {
            text = Format(sourceText, arg0, arg1, 0f);
        }

        public void SetText(string sourceText, float arg0, float arg1, float arg2)
        {
            text = Format(sourceText, arg0, arg1, arg2);
        }

        public Vector2 GetPreferredValues()
        {
            return new Vector2(preferredWidth, preferredHeight);
        }

        public Vector2 GetPreferredValues(string text)
        {
            string parsed = ParsedText(text);
            return new Vector2(
                Measure(parsed, float.PositiveInfinity, fontSize).Width + _margin.x + _margin.z,
                Measure(parsed, WrapWidth(), fontSize).Height + _margin.y + _margin.w);
        }

        public Vector2 GetPreferredValues(float width, float height)
        {
            return GetPreferredValues(_text, width, height);
        }

        // Measures the text wrapped to the given width.
        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            float wrapWidth = _enableWordWrapping ? width - _margin.x - _margin.z : float.PositiveInfinity;
            Layout layout = Measure(ParsedText(text), wrapWidth, fontSize);
            return new Vector2(layout.Width + _margin.x + _margin.z, layout.Height + _margin.y + _margin.w);
        }

        // Lays the text out in the current rect and refreshes textInfo (and the auto size).
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            // Both arguments are ignored and no mesh or per-character info is built; only the
            // character, word and line counts are filled, where the engine regenerates the whole
            // text geometry.
            Layout layout = LayoutInRect();
            if (_textInfo == null)
            {
                _textInfo = new TMP_TextInfo();
            }

            _textInfo.characterCount = layout.Characters;
            _textInfo.wordCount = layout.Words;
            _textInfo.lineCount = layout.Lines;
        }

        private struct Layout
        {
            public int Characters;
            public int Words;
            public int Lines;
            public float Width;
            public float Height;
            public bool Overflowing;
        }

        private float WrapWidth()
        {
            RectTransform rect = rectTransform;
            if (!_enableWordWrapping || rect == null || rect.rect.width <= 0f)
            {
                return float.PositiveInfinity;
            }

            return rect.rect.width - _margin.x - _margin.z;
        }

        private float AvailableHeight()
        {
            RectTransform rect = rectTransform;
            return rect == null ? float.PositiveInfinity : rect.rect.height - _margin.y - _margin.w;
        }

        // Auto sizing steps down from the largest size until the text fits the height.
        private Layout LayoutInRect()
        {
            string parsed = ParsedText(_text);
            float wrapWidth = WrapWidth();
            float height = AvailableHeight();
            if (!_enableAutoSizing)
            {
                return Fit(Measure(parsed, wrapWidth, _fontSize), height);
            }

            float size = Mathf.Max(_fontSizeMax, _fontSizeMin);
            Layout layout = Measure(parsed, wrapWidth, size);
            while (layout.Height > height && size > _fontSizeMin)
            {
                size = Mathf.Max(_fontSizeMin, size - 1f);
                layout = Measure(parsed, wrapWidth, size);
            }

            _autoSizedFontSize = size;
            return Fit(layout, height);
        }

        private static Layout Fit(Layout layout, float availableHeight)
        {
            layout.Overflowing = layout.Height > availableHeight + 0.001f;
            return layout;
        }

        // Every glyph advances half an em plus the character spacing (spaces also get the word
        // spacing); lines are the font's line height plus the line spacing.
        private Layout Measure(string parsed, float wrapWidth, float size)
        {
            // Font style, kerning and each glyph's own advance play no part here, unlike in the
            // engine, so bold or narrow text measures the same as any other.
            FaceInfo face = font.faceInfo;
            float lineHeightRatio = face.pointSize > 0f ? face.lineHeight / face.pointSize : 1.2f;
            float glyph = size * 0.5f + _characterSpacing * size * 0.01f;
            float space = glyph + _wordSpacing * size * 0.01f;
            float lineHeight = size * lineHeightRatio + _lineSpacing * size * 0.01f;

            var layout = new Layout { Characters = parsed.Length };
            var lineWidths = new List<float>();
            foreach (string paragraph in parsed.Split('\n'))
            {
                float lineWidth = 0f;
                bool lineHasContent = false;
                foreach (string word in paragraph.Split(' '))
                {
                    if (word.Length > 0)
                    {
                        layout.Words++;
                    }

                    float wordWidth = word.Length * glyph;
                    float needed = lineHasContent ? space + wordWidth : wordWidth;
                    if (lineHasContent && lineWidth + needed > wrapWidth)
                    {
                        lineWidths.Add(lineWidth);
                        lineWidth = 0f;
                        needed = wordWidth;
                    }

                    // A word wider than the line is broken between characters.
                    while (needed > wrapWidth && wrapWidth >= glyph)
                    {
                        int fitting = Mathf.Max(1, Mathf.FloorToInt(wrapWidth / glyph));
                        lineWidths.Add(fitting * glyph);
                        needed -= fitting * glyph;
                    }

                    lineWidth += needed;
                    lineHasContent = true;
                }

                lineWidths.Add(lineWidth);
            }

            layout.Lines = parsed.Length == 0 ? 0 : lineWidths.Count;
            foreach (float width in lineWidths)
            {
                layout.Width = Mathf.Max(layout.Width, width);
            }

            layout.Height = layout.Lines * lineHeight;
            return layout;
        }

        // The characters that are shown: with rich text, tags are dropped, <br> is a line break
        // and a <sprite> is one character.
        private string ParsedText(string source)
        {
            if (string.IsNullOrEmpty(source))
            {
                return string.Empty;
            }

            if (!_richText)
            {
                return source;
            }

            // Every tag-shaped match is removed here, whereas the engine applies only the tags it
            // knows, shows unknown ones as plain text and honours <noparse>.
            return Tag.Replace(source, match =>
            {
                string name = match.Groups[2].Value.ToLowerInvariant();
                if (match.Groups[1].Value.Length == 0 && name.StartsWith("sprite", StringComparison.Ordinal))
                {
                    return "\uFFFC";
                }

                return name == "br" ? "\n" : string.Empty;
            });
        }

        // "{0}" prints the number as is, "{0:2}" with two decimals.
        private static string Format(string source, float arg0, float arg1, float arg2)
        {
            if (source == null)
            {
                return null;
            }

            float[] args = { arg0, arg1, arg2 };
            return FormatItem.Replace(source, match =>
            {
                int index = match.Groups[1].Value[0] - '0';
                if (index > 2)
                {
                    return match.Value;
                }

                string precision = match.Groups[2].Value;
                return int.TryParse(precision, out int decimals)
                    ? args[index].ToString("F" + decimals, CultureInfo.InvariantCulture)
                    : args[index].ToString(CultureInfo.InvariantCulture);
            });
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }
}

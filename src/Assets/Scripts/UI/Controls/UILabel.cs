/*
 * Wraps a Unity Text component in a UIRect, passing font, style, colour, alignment, overflow and
 * best-fit settings through to it. It measures the text with the component's layout text generator
 * so the rect can be trimmed to fit: either unconstrained, or wrapped to a fixed width. Initialize
 * sets the defaults and must run before any other member is used, because they all go through
 * TextComponent.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaRia.UI {
    public class UILabel : UIRect {

        public const int DefaultFontSize = 18;

        /// <summary>
        /// Lazy loads the built-in Arial font on first use and shares it across all labels.
        /// </summary>
        private static readonly Lazy<Font> defaultFont = new Lazy<Font>(() => Resources.GetBuiltinResource<Font>("Arial.ttf"));

        public static Font DefaultFont {
            get {
                return defaultFont.Value;
            }
        }

        public Text TextComponent { get; private set; }

        public string Text {
            get {
                return TextComponent.text;
            }
            set {
                TextComponent.text = value;
            }
        }

        public Font Font {
            get {
                return TextComponent.font;
            }
            set {
                TextComponent.font = value;
            }
        }

        public int FontSize {
            get {
                return TextComponent.fontSize;
            }
            set {
                TextComponent.fontSize = value;
            }
        }

        public FontStyle FontStyle {
            get {
                return TextComponent.fontStyle;
            }
            set {
                TextComponent.fontStyle = value;
            }
        }

        public Color Color {
            get {
                return TextComponent.color;
            }
            set {
                TextComponent.color = value;
            }
        }

        public TextAnchor Alignment {
            get {
                return TextComponent.alignment;
            }
            set {
                TextComponent.alignment = value;
            }
        }

        public VerticalWrapMode VerticalOverflow {
            get {
                return TextComponent.verticalOverflow;
            }
            set {
                TextComponent.verticalOverflow = value;
            }
        }

        public HorizontalWrapMode HorizontalOverflow {
            get {
                return TextComponent.horizontalOverflow;
            }
            set {
                TextComponent.horizontalOverflow = value;
            }
        }

        public bool ResizeTextForBestFit {
            get {
                return TextComponent.resizeTextForBestFit;
            }
            set {
                TextComponent.resizeTextForBestFit = value;
            }
        }

        public int ResizeTextMaxSize {
            get {
                return TextComponent.resizeTextMaxSize;
            }
            set {
                TextComponent.resizeTextMaxSize = value;
            }
        }

        public int ResizeTextMinSize {
            get {
                return TextComponent.resizeTextMinSize;
            }
            set {
                TextComponent.resizeTextMinSize = value;
            }
        }

        public Vector2 GetTrimmedSize() {
            // The width limit is float.MaxValue, so wrapping never shortens lines and the
            // preferred width is the widest line.
            var settings = TextComponent.GetGenerationSettings(new Vector2(float.MaxValue, 0.0F));
            var scale = TextComponent.pixelsPerUnit;
            Vector2 size;
            // The generator measures in pixels, so the result is divided by pixelsPerUnit. For
            // example, 200 pixels at 2 pixels per unit gives 100.
            size.x = TextComponent.cachedTextGeneratorForLayout.GetPreferredWidth(Text, settings) / scale;
            size.y = TextComponent.cachedTextGeneratorForLayout.GetPreferredHeight(Text, settings) / scale;
            // One unit is added to the measured width, so 100 becomes 101.
            size.x++;
            return size;
        }

        public Vector2 GetTrimmedSize(float width) {
            // The width is fixed and only the height is measured, so the text wraps at the given
            // width and the result keeps that width exactly.
            var settings = TextComponent.GetGenerationSettings(new Vector2(width, 0.0F));
            var height = TextComponent.cachedTextGeneratorForLayout.GetPreferredHeight(Text, settings) / TextComponent.pixelsPerUnit;
            return new Vector2(width, height);
        }

        public void TrimSize() {
            Size = GetTrimmedSize();
        }

        public void TrimSize(float width) {
            Size = GetTrimmedSize(width);
        }

        protected override void Initialize() {
            base.Initialize();
            TextComponent = AddComponent<Text>();

            TextComponent.font = DefaultFont;
            TextComponent.fontSize = DefaultFontSize;
            TextComponent.color = Color.black;
            TextComponent.horizontalOverflow = HorizontalWrapMode.Wrap;
            TextComponent.verticalOverflow = VerticalWrapMode.Overflow;
            TextComponent.alignment = TextAnchor.MiddleCenter;
            // Turning off raycastTarget keeps the label from catching pointer events meant for the
            // controls under it.
            TextComponent.raycastTarget = false;
            // With rich text off, markup tags in Text appear as literal characters.
            TextComponent.supportRichText = false;
        }
    }
}

/*
 * Builds a text input from a background view, a placeholder UILabel, a text UILabel and a Unity
 * InputField that renders through those two labels. Insets define the text area.
 * AlwaysShowPlaceholder keeps the placeholder visible over typed text and shrinks it into a
 * caption above the text. Update runs each frame: it re-enables the placeholder, toggles editing
 * while arrow keys move focus, and raises OnEnterPressed. The insets and placeholder setters and
 * the value-changed listener mark the view for a new LayoutChildren pass.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using System;

namespace PeldaRia.UI {
    public class UIInputField : UIView, ISelectHandler, IDeselectHandler {
        /// <summary>
        /// Backing fields let the setters skip unchanged values and request a layout only on a real
        /// change.
        /// </summary>
        private Insets insets;
        private bool alwaysShowPlaceholder;

        public InputField InputFieldComponent { get; private set; }

        public Action InputSelectedAction { get; set; }
        public Action InputDeselectedAction { get; set; }
        public UILabel Label { get; private set; }
        public UILabel Placeholder { get; private set; }

        public string Text {
            get {
                return InputFieldComponent.text;
            }
            set {
                InputFieldComponent.text = value;
            }
        }

        public string PlaceholderText {
            get {
                return Placeholder.Text;
            }
            set {
                Placeholder.Text = value;
            }
        }

        public bool IsFocused {
            get {
                return InputFieldComponent.isFocused;
            }
        }

        /// <summary>
        /// Recorded at the end of each Update from IsFocused, so during a frame it holds the
        /// previous frame's editing state.
        /// </summary>
        public bool WasFocused { get; private set; }

        public Navigation Navigation {
            get {
                return InputFieldComponent.navigation;
            }
            set {
                InputFieldComponent.navigation = value;
            }
        }

        public InputField.InputType InputType {
            get {
                return InputFieldComponent.inputType;
            }
            set {
                InputFieldComponent.inputType = value;
            }
        }
        public InputField.ContentType ContentType {
            get {
                return InputFieldComponent.contentType;
            }
            set {
                InputFieldComponent.contentType = value;
            }
        }
        public TouchScreenKeyboardType KeyboardType {
            get {
                return InputFieldComponent.keyboardType;
            }
            set {
                InputFieldComponent.keyboardType = value;
            }
        }

        /// <summary>
        /// The width of the caret in pixels.
        /// </summary>
        public int CaretWidth {
            get {
                return InputFieldComponent.caretWidth;
            }
            set {
                InputFieldComponent.caretWidth = value;
            }
        }

        public InputField.OnChangeEvent OnValueChanged {
            get {
                return InputFieldComponent.onValueChanged;
            }
            set {
                InputFieldComponent.onValueChanged = value;
            }
        }

        /// <summary>
        /// Raised when Enter is pressed while this object is selected. The argument is WasFocused.
        /// </summary>
        public EnterPressEvent OnEnterPressed = new EnterPressEvent();

        public bool AlwaysShowPlaceholder {
            get {
                return alwaysShowPlaceholder;
            }
            set {
                if(alwaysShowPlaceholder == value) return;
                alwaysShowPlaceholder = value;
                // Layout depends on this flag, because it moves and shrinks the placeholder.
                NeedsLayoutChildren = true;
            }
        }

        public Insets Insets {
            get {
                return insets;
            }
            set {
                if(insets == value) return;
                insets = value;
                NeedsLayoutChildren = true;
            }
        }

        public void ActivateInputField() {
            InputFieldComponent.ActivateInputField();
        }

        public void DeactivateInputField() {
            InputFieldComponent.DeactivateInputField();
        }

        protected override void Initialize() {
            base.Initialize();
            BackgroundColor = Color.white;

            // Both labels are handed to the InputField below as its placeholder and text
            // components, so they must exist before it is added.
            Placeholder = Create<UILabel>(transform, "Placeholder");
            Placeholder.Alignment = TextAnchor.MiddleLeft;
            Placeholder.HorizontalOverflow = HorizontalWrapMode.Wrap;
            Placeholder.VerticalOverflow = VerticalWrapMode.Truncate;
            Placeholder.Color = new Color(0.0F, 0.0F, 0.0F, 0.5F);
            Placeholder.FontStyle = FontStyle.Italic;

            Label = Create<UILabel>(transform, "Text");
            Label.Alignment = TextAnchor.MiddleLeft;
            // Text overflows horizontally instead of wrapping, which keeps typed input on a single
            // line.
            Label.HorizontalOverflow = HorizontalWrapMode.Overflow;
            Label.VerticalOverflow = VerticalWrapMode.Truncate;

            InputFieldComponent = AddComponent<InputField>();
            InputFieldComponent.placeholder = Placeholder.TextComponent;
            InputFieldComponent.textComponent = Label.TextComponent;
            AlwaysShowPlaceholder = false;

            // Text changes can switch between the caption and normal layouts, so they need a
            // re-layout when AlwaysShowPlaceholder is on.
            OnValueChanged.AddListener(OnValueChange);

            Insets = new Insets(10.0F, 6.0F, 10.0F, 6.0F);
            Size = new Vector2(180.0F, 40.0F);
        }

        protected override void Update() {
            base.Update();
            if(AlwaysShowPlaceholder)
                InputFieldComponent.placeholder.enabled = true;

            bool isFocused;
            // This tests whether the EventSystem has this object selected, which can be true while
            // the field is not actively editing. IsFocused reports the editing state instead.
            isFocused = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject == gameObject : false;

            if(Application.platform != RuntimePlatform.tvOS) {
                if(isFocused) {
                    // While an arrow key is held toward a direction that has a navigation target,
                    // editing is stopped so the key can move the selection instead of the caret.
                    if((Input.GetKey(KeyCode.DownArrow) && Navigation.selectOnDown != null) ||
                       (Input.GetKey(KeyCode.UpArrow) && Navigation.selectOnUp != null) ||
                       (Input.GetKey(KeyCode.LeftArrow) && Navigation.selectOnLeft != null) ||
                       (Input.GetKey(KeyCode.RightArrow) && Navigation.selectOnRight != null)) {
                        DeactivateInputField();
                    }
                }
                if(isFocused) {
                    // Editing resumes when any arrow key is released while the field is still
                    // selected.
                    if(Input.GetKeyUp(KeyCode.DownArrow) ||
                       Input.GetKeyUp(KeyCode.UpArrow) ||
                       Input.GetKeyUp(KeyCode.LeftArrow) ||
                       Input.GetKeyUp(KeyCode.RightArrow)) {
                        ActivateInputField();
                    }
                }
            }

            if(isFocused) {
                if(Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
                    OnEnterPressed.Invoke(WasFocused);
            }
            WasFocused = IsFocused;
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();

            var size = new Vector2(Width - Insets.leftRight, Height - Insets.topBottom);
            var position = new Vector2(Insets.left, Insets.top);

            var hasText = !string.IsNullOrEmpty(Text);
            var hasPlasceholder = !string.IsNullOrEmpty(PlaceholderText);

            // Caption mode applies only when the placeholder is forced on and both strings are
            // non-empty. Otherwise the placeholder and the text share the same inset rect and font
            // size.
            if(AlwaysShowPlaceholder && hasPlasceholder && hasText) {
                // The placeholder takes the top 75% of the inset height at y 0, with its font
                // rounded up. For example, Height 40 with topBottom 12 gives a 21-high caption,
                // and a font of 18 becomes 14. The label is placed at y = Height - size.y.
                Placeholder.Size = new Vector2(size.x, 0.75F * size.y);
                Placeholder.Position = new Vector2(Insets.left, 0.0F);
                Placeholder.FontSize = Mathf.CeilToInt(0.75F * Label.FontSize);
                Label.Size = size;
                Label.Position = new Vector2(Insets.left, Height - size.y);
            } else {
                Placeholder.Size = size;
                Placeholder.Position = position;
                Placeholder.FontSize = Label.FontSize;
                Label.Size = size;
                Label.Position = position;
            }

            // Child 0 is treated as a viewport only when it has no UIRect component. Children made
            // with Create are left to the placement above, while a plain RectTransform there is
            // sized to the inset area.
            var viewportTransform = transform.GetChild(0);
            if(viewportTransform != null)
            if(viewportTransform.GetComponent<UIRect>() == null) {
                var rectTransform = viewportTransform.GetComponent<RectTransform>();
                rectTransform.sizeDelta = size;
                // Y is negated because the anchored position grows upward while the layout
                // position here counts down from the top.
                rectTransform.anchoredPosition = position * new Vector2(1.0F, -1.0F);
            }
        }

        private void OnValueChange(string text) {
            if(AlwaysShowPlaceholder)
                NeedsLayoutChildren = true;
        }

        public virtual void OnDeselect(BaseEventData eventData) {
            InputDeselectedAction?.Invoke();
        }

        public virtual void OnSelect(BaseEventData eventData) {
            InputSelectedAction?.Invoke();
        }

        public class EnterPressEvent : UnityEvent<bool> { }
    }
}

// Stand-in for Unity's uGUI InputField: text with content-type validation, characterLimit and onValueChanged on
// every change; selecting the field focuses it, and deselecting it, a submit while focused, or Return/Escape
// (sent by the input module as OnUpdateSelected) ends the edit and fires onEndEdit (Escape restores the text).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable, IUpdateSelectedHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler, ISubmitHandler, ICanvasElement, ILayoutElement
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum InputType { Standard, AutoCorrect, Password }
        public enum CharacterValidation { None, Integer, Decimal, Alphanumeric, Name, EmailAddress }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class EndEditEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        const string kEmailSpecialCharacters = "!#$%&'*+-/=?^_`{|}~";

        [SerializeField] protected Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] ContentType m_ContentType = ContentType.Standard;
        [SerializeField] InputType m_InputType = InputType.Standard;
        [SerializeField] char m_AsteriskChar = '*';
        [SerializeField] TouchScreenKeyboardType m_KeyboardType = TouchScreenKeyboardType.Default;
        [SerializeField] LineType m_LineType = LineType.SingleLine;
        [SerializeField] CharacterValidation m_CharacterValidation = CharacterValidation.None;
        [SerializeField] int m_CharacterLimit;
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] SubmitEvent m_OnSubmit = new SubmitEvent();
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] protected string m_Text = "";
        bool m_AllowInput;
        bool m_WasCanceled;
        string m_OriginalText = "";
        int m_CaretPosition, m_CaretSelectPosition;
        int m_CaretWidth = 1;

        public Text textComponent { get => m_TextComponent; set { m_TextComponent = value; UpdateLabel(); } }
        public Graphic placeholder { get => m_Placeholder; set { m_Placeholder = value; UpdateLabel(); } }
        public float caretBlinkRate { get; set; } = 0.85f;
        public int caretWidth { get => m_CaretWidth; set => m_CaretWidth = Mathf.Clamp(value, 1, 5); }
        public Color caretColor { get; set; } = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1f);
        public bool customCaretColor { get; set; }
        public Color selectionColor { get; set; } = new Color(168f / 255f, 206f / 255f, 255f / 255f, 192f / 255f);
        public bool shouldHideMobileInput { get; set; }
        public bool shouldActivateOnSelect { get; set; } = true;
        public bool readOnly { get; set; }
        public OnValidateInput onValidateInput { get; set; }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public SubmitEvent onSubmit { get => m_OnSubmit; set => m_OnSubmit = value; }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public OnChangeEvent onValueChange { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        /// <summary>
        /// Always null in this stub, unlike Unity, which returns the on-screen keyboard it opens on
        /// touch platforms.
        /// </summary>
        public TouchScreenKeyboard touchScreenKeyboard => null;
        public bool isFocused => m_AllowInput;
        public bool wasCanceled => m_WasCanceled;
        public bool multiLine => m_LineType == LineType.MultiLineNewline || m_LineType == LineType.MultiLineSubmit;
        public char asteriskChar { get => m_AsteriskChar; set { m_AsteriskChar = value; UpdateLabel(); } }
        public int caretPosition { get => m_CaretSelectPosition; set { selectionAnchorPosition = value; selectionFocusPosition = value; } }
        public int selectionAnchorPosition { get => m_CaretPosition; set => m_CaretPosition = Mathf.Clamp(value, 0, m_Text.Length); }
        public int selectionFocusPosition { get => m_CaretSelectPosition; set => m_CaretSelectPosition = Mathf.Clamp(value, 0, m_Text.Length); }
        public int selectionStringAnchorPosition { get => selectionAnchorPosition; set => selectionAnchorPosition = value; }
        public int selectionStringFocusPosition { get => selectionFocusPosition; set => selectionFocusPosition = value; }

        public string text { get => m_Text; set => SetText(value, true); }
        public void SetTextWithoutNotify(string input) => SetText(input, false);

        public int characterLimit
        {
            get => m_CharacterLimit;
            set
            {
                m_CharacterLimit = Math.Max(0, value);
                if (m_CharacterLimit > 0 && m_Text.Length > m_CharacterLimit) SetText(m_Text.Substring(0, m_CharacterLimit), true);
            }
        }

        public ContentType contentType { get => m_ContentType; set { m_ContentType = value; EnforceContentType(); } }
        public LineType lineType { get => m_LineType; set { m_LineType = value; SetToCustomIfContentTypeIsNot(ContentType.Standard, ContentType.Autocorrected); } }
        public InputType inputType { get => m_InputType; set { m_InputType = value; SetToCustom(); } }
        public TouchScreenKeyboardType keyboardType { get => m_KeyboardType; set { m_KeyboardType = value; SetToCustom(); } }
        public CharacterValidation characterValidation { get => m_CharacterValidation; set { m_CharacterValidation = value; SetToCustom(); } }

        void EnforceContentType()
        {
            switch (m_ContentType)
            {
                case ContentType.Standard: Enforce(null, InputType.Standard, TouchScreenKeyboardType.Default, CharacterValidation.None); break;
                case ContentType.Autocorrected: Enforce(null, InputType.AutoCorrect, TouchScreenKeyboardType.Default, CharacterValidation.None); break;
                case ContentType.IntegerNumber: Enforce(LineType.SingleLine, InputType.Standard, TouchScreenKeyboardType.NumberPad, CharacterValidation.Integer); break;
                case ContentType.DecimalNumber: Enforce(LineType.SingleLine, InputType.Standard, TouchScreenKeyboardType.NumbersAndPunctuation, CharacterValidation.Decimal); break;
                case ContentType.Alphanumeric: Enforce(LineType.SingleLine, InputType.Standard, TouchScreenKeyboardType.ASCIICapable, CharacterValidation.Alphanumeric); break;
                case ContentType.Name: Enforce(LineType.SingleLine, InputType.Standard, TouchScreenKeyboardType.Default, CharacterValidation.Name); break;
                case ContentType.EmailAddress: Enforce(LineType.SingleLine, InputType.Standard, TouchScreenKeyboardType.EmailAddress, CharacterValidation.EmailAddress); break;
                case ContentType.Password: Enforce(LineType.SingleLine, InputType.Password, TouchScreenKeyboardType.Default, CharacterValidation.None); break;
                case ContentType.Pin: Enforce(LineType.SingleLine, InputType.Password, TouchScreenKeyboardType.NumberPad, CharacterValidation.Integer); break;
            }
            UpdateLabel();
        }

        void Enforce(LineType? line, InputType input, TouchScreenKeyboardType keyboard, CharacterValidation validation)
        {
            if (line.HasValue) m_LineType = line.Value;
            m_InputType = input;
            m_KeyboardType = keyboard;
            m_CharacterValidation = validation;
        }

        void SetToCustomIfContentTypeIsNot(params ContentType[] allowed)
        {
            if (m_ContentType == ContentType.Custom) return;
            if (!allowed.Contains(m_ContentType)) contentType = ContentType.Custom;
        }

        void SetToCustom()
        {
            if (m_ContentType == ContentType.Custom) return;
            contentType = ContentType.Custom;
        }

        void SetText(string value, bool sendCallback)
        {
            if (m_Text == value) return;
            value ??= "";
            value = value.Replace("\0", string.Empty);
            if (m_LineType == LineType.SingleLine) value = value.Replace("\n", "").Replace("\t", "");
            if (onValidateInput != null || m_CharacterValidation != CharacterValidation.None)
            {
                var validator = onValidateInput ?? Validate;
                var sb = new StringBuilder();
                int count = m_CharacterLimit > 0 ? Math.Min(m_CharacterLimit, value.Length) : value.Length;
                for (int i = 0; i < count; i++)
                {
                    char c = validator(sb.ToString(), sb.Length, value[i]);
                    if (c != 0) sb.Append(c);
                }
                m_Text = sb.ToString();
            }
            else m_Text = m_CharacterLimit > 0 && value.Length > m_CharacterLimit ? value.Substring(0, m_CharacterLimit) : value;
            m_CaretPosition = m_CaretSelectPosition = m_Text.Length;
            if (sendCallback) m_OnValueChanged.Invoke(m_Text);
            UpdateLabel();
        }

        // Unity's per-character validation for the content types.
        protected char Validate(string text, int pos, char ch)
        {
            if (m_CharacterValidation == CharacterValidation.None) return ch;
            switch (m_CharacterValidation)
            {
                case CharacterValidation.Integer:
                case CharacterValidation.Decimal:
                    bool cursorBeforeDash = pos == 0 && text.Length > 0 && text[0] == '-';
                    bool dashInSelection = text.Length > 0 && text[0] == '-' && (m_CaretPosition == 0 || m_CaretSelectPosition == 0);
                    if (!cursorBeforeDash || dashInSelection)
                    {
                        if (ch >= '0' && ch <= '9') return ch;
                        if (ch == '-' && (pos == 0 || dashInSelection)) return ch;
                        if ((ch == '.' || ch == ',') && m_CharacterValidation == CharacterValidation.Decimal && text.IndexOfAny(new[] { '.', ',' }) == -1) return ch;
                    }
                    return '\0';
                case CharacterValidation.Alphanumeric:
                    return char.IsLetterOrDigit(ch) && ch < 128 ? ch : '\0';
                case CharacterValidation.Name:
                    if (char.IsLetter(ch))
                    {
                        bool startOfWord = pos == 0 || text[pos - 1] == ' ';
                        return startOfWord ? char.ToUpper(ch) : char.ToLower(ch);
                    }
                    if (ch == '\'' && !text.Contains("'") && pos > 0 && text[pos - 1] != ' ') return ch;
                    if (ch == ' ' && pos > 0 && text[pos - 1] != ' ' && text[pos - 1] != '\'') return ch;
                    return '\0';
                case CharacterValidation.EmailAddress:
                    if (ch >= 'A' && ch <= 'Z' || ch >= 'a' && ch <= 'z' || ch >= '0' && ch <= '9') return ch;
                    if (ch == '@' && text.IndexOf('@') == -1) return ch;
                    if (kEmailSpecialCharacters.IndexOf(ch) != -1) return ch;
                    if (ch == '.' && pos > 0 && text[pos - 1] != '.') return ch;
                    return '\0';
            }
            return ch;
        }

        // Shows the text (or asterisks) in the text component and the placeholder when there is no text.
        protected void UpdateLabel()
        {
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
            if (m_TextComponent == null) return;
            m_TextComponent.text = m_InputType == InputType.Password ? new string(m_AsteriskChar, m_Text.Length) : m_Text;
        }

        public void ForceLabelUpdate() => UpdateLabel();

        protected override void OnEnable()
        {
            base.OnEnable();
            m_Text ??= "";
            UpdateLabel();
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }

        // Focus comes at once here (Unity waits for the next LateUpdate).
        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable() || m_AllowInput) return;
            m_AllowInput = true;
            m_OriginalText = m_Text;
            m_WasCanceled = false;
            // Puts the caret at the end with nothing selected, unlike Unity, which selects all the
            // text when the field gains focus; a click never places the caret at the pointer in
            // this stub either.
            m_CaretPosition = m_CaretSelectPosition = m_Text.Length;
            UpdateLabel();
        }

        // Ends the edit: a cancel puts the text back as it was; onEndEdit gets the final text.
        public void DeactivateInputField()
        {
            if (!m_AllowInput) return;
            m_AllowInput = false;
            if (m_WasCanceled) text = m_OriginalText;
            UpdateLabel();
            m_OnEndEdit.Invoke(m_Text);
        }

        public void MoveTextEnd(bool shift) { m_CaretSelectPosition = m_Text.Length; if (!shift) m_CaretPosition = m_CaretSelectPosition; }
        public void MoveTextStart(bool shift) { m_CaretSelectPosition = 0; if (!shift) m_CaretPosition = 0; }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            if (shouldActivateOnSelect) ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            ActivateInputField();
        }

        // Submit focuses the field; while it is focused it ends the edit, as Return does.
        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            if (!isFocused) ActivateInputField();
            else FinishEdit(false);
        }

        void FinishEdit(bool canceled)
        {
            m_WasCanceled = canceled;
            if (!canceled && m_LineType != LineType.MultiLineNewline) m_OnSubmit.Invoke(m_Text);
            DeactivateInputField();
        }

        // Keys while focused (sent each frame by the input module to the selected object): Return ends the edit
        // (a new line in a MultiLineNewline field), Escape cancels it, Backspace deletes the last character.
        public virtual void OnUpdateSelected(BaseEventData eventData)
        {
            // Only Return, Escape, Backspace and typed characters are handled here; arrow keys,
            // Home, End, Delete, selection and clipboard shortcuts do nothing, unlike Unity, which
            // handles all of these and edits at the caret.
            if (!isFocused) return;
            bool consumed = false;
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                if (m_LineType == LineType.MultiLineNewline && !readOnly) text += "\n";
                else FinishEdit(false);
                consumed = true;
            }
            else if (Input.GetKeyDown(KeyCode.Escape))
            {
                FinishEdit(true);
                consumed = true;
            }
            else if (Input.GetKeyDown(KeyCode.Backspace) && !readOnly && m_Text.Length > 0)
            {
                text = m_Text.Substring(0, m_Text.Length - 1);
                consumed = true;
            }
            else if (!readOnly && !string.IsNullOrEmpty(Input.inputString))
            {
                foreach (char c in Input.inputString)
                    if (c >= ' ' || c == '\n' && multiLine) Append(c);
                consumed = true;
            }
            if (consumed) eventData.Use();
        }

        // Types one character at the end, through validation and the character limit, as a key press would.
        public void Append(char c)
        {
            // Adds at the end even when the caret or a selection is elsewhere, unlike Unity, whose
            // Append inserts at the caret and replaces the selection.
            if (readOnly || m_CharacterLimit > 0 && m_Text.Length >= m_CharacterLimit) return;
            if (onValidateInput != null) c = onValidateInput(m_Text, m_Text.Length, c);
            else if (m_CharacterValidation != CharacterValidation.None) c = Validate(m_Text, m_Text.Length, c);
            if (c == 0) return;
            text = m_Text + c;
        }

        public void Append(string input)
        {
            foreach (char c in input ?? "") Append(c);
        }

        /// <summary>
        /// Dragging selects no text here, unlike Unity, where a drag extends the selection.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }

        /// <summary>
        /// Empty here, so no caret or selection highlight is ever drawn, and the caret and
        /// selection colors, caret width and blink rate have no visible effect, unlike Unity, whose
        /// Rebuild builds that mesh.
        /// </summary>
        public virtual void Rebuild(CanvasUpdate update) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
        Transform ICanvasElement.transform => transform;
        bool ICanvasElement.IsDestroyed() => IsDestroyed();

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => 0f;
        public virtual float preferredWidth => m_TextComponent == null ? 0f : m_TextComponent.cachedTextGeneratorForLayout.GetPreferredWidth(m_Text, m_TextComponent.GetGenerationSettings(Vector2.zero)) / m_TextComponent.pixelsPerUnit;
        public virtual float flexibleWidth => -1f;
        public virtual float minHeight => 0f;
        public virtual float preferredHeight => m_TextComponent == null ? 0f : m_TextComponent.cachedTextGeneratorForLayout.GetPreferredHeight(m_Text, m_TextComponent.GetGenerationSettings(new Vector2(m_TextComponent.rectTransform.rect.size.x, 0f))) / m_TextComponent.pixelsPerUnit;
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => 1;
    }
}

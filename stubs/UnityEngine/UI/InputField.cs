// Unity UI stand-in (UnityEngine.UI): InputField. Setting text applies the character limit, shows
// it in the text component and invokes onValueChanged; ActivateInputField focuses the field on the
// next LateUpdate (selecting it in the current EventSystem and opening the touch keyboard where one
// is supported); leaving the field (deselect, keyboard done, disable) invokes onEndEdit with the
// text. Nothing is drawn.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable, IUpdateSelectedHandler
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        protected TouchScreenKeyboard m_Keyboard;

        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private Text m_TextComponent;
        [SerializeField] private int m_CharacterLimit = 0;
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        private bool m_AllowInput;
        private bool m_ShouldActivateNextUpdate;
        private bool m_WasCanceled;
        private string m_OriginalText = string.Empty;

        public string text
        {
            get { return m_Text; }
            set
            {
                if (this.text == value)
                    return;
                if (value == null)
                    value = string.Empty;
                // Only the character limit is applied here, unlike Unity's setter, which also
                // drops null characters, strips newlines and tabs in a single-line field and runs
                // the field's character validation.
                m_Text = m_CharacterLimit > 0 && value.Length > m_CharacterLimit ? value.Substring(0, m_CharacterLimit) : value;
                if (m_Keyboard != null)
                    m_Keyboard.text = m_Text;
                if (m_TextComponent != null)
                    m_TextComponent.text = m_Text;
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        // The Text that shows the field's text.
        public Text textComponent
        {
            get { return m_TextComponent; }
            set { m_TextComponent = value; }
        }

        public int characterLimit
        {
            get { return m_CharacterLimit; }
            set { m_CharacterLimit = Math.Max(0, value); }
        }

        public SubmitEvent onEndEdit
        {
            get { return m_OnEndEdit; }
            set { m_OnEndEdit = value; }
        }

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public bool isFocused { get { return m_AllowInput; } }

        // The touch keyboard the field opened (null where none is supported).
        public TouchScreenKeyboard touchScreenKeyboard { get { return m_Keyboard; } }

        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable())
                return;
            if (isFocused && m_Keyboard != null && !m_Keyboard.active)
            {
                m_Keyboard.active = true;
                m_Keyboard.text = m_Text;
            }
            m_ShouldActivateNextUpdate = true;
        }

        private void ActivateInputFieldInternal()
        {
            if (EventSystem.current == null)
                return;
            if (EventSystem.current.currentSelectedGameObject != gameObject)
                EventSystem.current.SetSelectedGameObject(gameObject);
            // The keyboard opens with the text alone, whereas Unity also passes the keyboard type,
            // autocorrection, multiline, secure and character limit settings.
            if (TouchScreenKeyboard.isSupported)
                m_Keyboard = TouchScreenKeyboard.Open(m_Text);
            m_AllowInput = true;
            m_OriginalText = text;
            m_WasCanceled = false;
        }

        public void DeactivateInputField()
        {
            if (!m_AllowInput)
                return;
            m_AllowInput = false;
            // Unity reverts a canceled edit, closes the keyboard and invokes onEndEdit only when a
            // text component is set and the field is interactable; this stub does so for any
            // focused field.
            if (m_WasCanceled)
                text = m_OriginalText;
            if (m_Keyboard != null)
            {
                m_Keyboard.active = false;
                m_Keyboard = null;
            }
            m_OnEndEdit.Invoke(m_Text);
        }

        protected virtual void LateUpdate()
        {
            if (m_ShouldActivateNextUpdate)
            {
                if (!isFocused)
                {
                    ActivateInputFieldInternal();
                    m_ShouldActivateNextUpdate = false;
                    return;
                }
                m_ShouldActivateNextUpdate = false;
            }

            if (!isFocused || m_Keyboard == null)
                return;

            if (m_Keyboard.text != m_Text)
                text = m_Keyboard.text;

            if (m_Keyboard.done)
            {
                if (m_Keyboard.wasCanceled)
                    m_WasCanceled = true;
                OnDeselect(null);
            }
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }

        // A touch on the field focuses it again while it stays selected (its touch keyboard closed).
        public override void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            base.OnPointerDown(eventData);
            if (m_Keyboard == null || !m_Keyboard.active)
                OnSelect(eventData);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        // Keystrokes would arrive here; the touch keyboard's text is taken over in LateUpdate.
        public virtual void OnUpdateSelected(BaseEventData eventData)
        {
            if (!isFocused)
                return;
            eventData.Use();
        }
    }
}

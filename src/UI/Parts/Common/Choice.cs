/*
 * An on/off choice tied to one enum value: its button flips the selected state, shows onObject or
 * offObject to match, and raises OnSelect. The serialized isSelected sets the starting display in
 * Awake.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Parts.Common
{
    [Serializable]
    public abstract class Choice<TEnum> : MonoBehaviour, IChoice where TEnum : struct
    {
        [SerializeField]
        private Button button;

        [SerializeField]
        private GameObject onObject;

        [SerializeField]
        private GameObject offObject;

        [SerializeField]
        private TEnum choice;

        [SerializeField]
        private bool isSelected = true;

        public Action OnSelect { get; set; }

        private void Awake()
        {
            // Either display object may be left unassigned and is then skipped, here and in
            // Toggle.
            if (onObject != null)
            {
                onObject.SetActive(isSelected);
            }

            if (offObject != null)
            {
                offObject.SetActive(!isSelected);
            }

            button.onClick.AddListener(OnButtonClick);
        }

        public void Toggle()
        {
            isSelected = !isSelected;

            if (onObject != null)
            {
                onObject.SetActive(isSelected);
            }

            if (offObject != null)
            {
                offObject.SetActive(!isSelected);
            }
        }

        public void On()
        {
            SetSelect(true);
        }

        public void Off()
        {
            SetSelect(false);
        }

        /// <summary>
        /// Storing the inverse and then calling Toggle leaves isSelected equal to the argument
        /// while reusing Toggle's display update, which runs even when the state does not change.
        /// </summary>
        public void SetSelect(bool isSelected)
        {
            this.isSelected = !isSelected;
            Toggle();
        }

        public bool IsSelected()
        {
            return isSelected;
        }

        public TEnum GetChoice()
        {
            return this.choice;
        }

        public string GetKey()
        {
            return this.GetChoice().ToString();
        }

        protected virtual void OnButtonClick()
        {
            // The state flips before OnSelect runs, so handlers see the new value.
            Toggle();

            if (OnSelect != null)
            {
                OnSelect();
            }
        }
    }
}

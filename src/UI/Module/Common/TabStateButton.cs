/*
 * Shows one of two child views for a tab, normal or selected, and reports clicks by id. A click
 * switches the tab to Selected and passes its id to the callback set with SetOnSelectedTabButton.
 * Nothing here returns it to Normal, so callers must do that through UpdateStateView.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


namespace UI.Module.Common
{
    public class TabStateButton : MonoBehaviour {
        public enum State {
            Normal,
            Selected,
        }

        [SerializeField] private GameObject normalView;
        [SerializeField] private GameObject selectedView;
        [SerializeField] private Button button;
        [SerializeField] private Text normalTextLabel;
        [SerializeField] private Text selectedTextLabel;

        /// <summary>
        /// Defaults to Normal, which matches the views Awake shows, so an early
        /// UpdateStateView(Normal) changes nothing.
        /// </summary>
        protected State currentState;
        /// <summary>
        /// Stays -1 until SetId is called, and the callback then receives -1.
        /// </summary>
        protected int Id = -1;
        protected Action<int> OnSelectedTabButton;


        private void Awake() {
            normalView.SetActive(true);
            selectedView.SetActive(false);
            if (button != null) {
                button.onClick.AddListener(OnClickButton);
            }
        }

        public void SetText(string text) {
            if (normalTextLabel != null) normalTextLabel.text = text;
            if (selectedTextLabel != null) selectedTextLabel.text = text;
        }

        public void SetText(string normalText, string selectedText) {
            if (normalTextLabel != null) normalTextLabel.text = normalText;
            if (selectedTextLabel != null) selectedTextLabel.text = selectedText;
        }

        public void UpdateStateView(State updateState) {
            // Skips the SetActive calls when the state is unchanged.
            if (currentState == updateState) return;

            currentState = updateState;
            normalView.SetActive(updateState == State.Normal);
            selectedView.SetActive(updateState == State.Selected);
        }

        public void SetId(int id) {
            Id = id;
        }
        
        public int GetId() {
            return Id;
        }
        
        public void SetOnSelectedTabButton(Action<int> onSelectedTabButton) {
            OnSelectedTabButton = onSelectedTabButton;
        }

        private void OnClickButton() {
            // A second click on a tab that is already selected does not fire the callback again.
            if (currentState == State.Selected) return;
            UpdateStateView(State.Selected);
            // Runs after the view update, so the selected view is already showing; it is skipped
            // when no callback is set.
            OnSelectedTabButton?.Invoke(Id);
        }
    }
}

/*
 * Sets a UI Text from a locale key through LocaleTextManager. It refreshes when enabled, when
 * validated in the editor and when the application regains focus. Because of ExecuteInEditMode
 * these refreshes also run in the editor. Subclasses replace Refesh to update other sets of texts.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Parts
{
    [ExecuteInEditMode]
    public class LocaleText : MonoBehaviour
    {
        [SerializeField]
        protected TextData changeText;

        /// <summary>
        /// TextData構造格納クラス.
        /// </summary>
        [System.Serializable]
        protected class TextData
        {
            public Text text;
            public string key;
        }

        void OnApplicationFocus(bool focusStatus)
        {
            if (focusStatus)
            {
                // Only regaining focus triggers a refresh; losing it does nothing.
                Refesh();
            }
        }

        protected virtual void Refesh()
        {
            UpdateText(changeText);
        }

        void OnEnable()
        {
            
            Refesh();
        }

        void OnValidate()
        {
            Refesh();
        }

        protected void UpdateText(TextData data)
        {
            // A missing entry or Text component is skipped, and an empty key leaves the current
            // text as it is.
            if (data == null || data.text == null)
                return;

            if (!string.IsNullOrEmpty(data.key))
            {
                data.text.text = GetText(data.key);
            }
        }

        protected string GetText(string key)
        {
            return Singleton<LocaleTextManager>.Instance.GetText(key);
        }
    }
}

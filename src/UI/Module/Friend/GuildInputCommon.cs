/*
 * Wraps a guild text input: setters write into the InputField, while getters and checks read a
 * separate serialized Text component. Callers use the checks for empty text, length and allowed
 * characters, while CheckInputLevel and OnInputValue overwrite the field when the value is out of
 * range or has disallowed characters.
 */
namespace UI.Module.Friend
{
    using UnityEngine;
    using UnityEngine.UI;

    public class GuildInputCommon : MonoBehaviour
    {
        /// <summary>
        /// 入力フィールド.
        /// </summary>
        [SerializeField]
        private InputField inputField;

        [SerializeField]
        private Text inputText;

        /// <summary>
        /// 入力を受け付けるかどうか.
        /// </summary>
        /// <param name="enable">入力を受け付けるかどうか.</param>
        public void SetInputEnable(bool enable)
        {
            inputField.interactable = enable;
        }
        /// <summary>
        /// テキストをセット.
        /// </summary>
        /// <param name="text">テキスト.</param>
        public void SetText(string text)
        {
            inputField.text = text;
        }

        /// <summary>
        /// 番号をセット.
        /// </summary>
        /// <param name="num">番号.</param>
        public void SetNum(int num)
        {
            inputField.text= num.ToString();
        }

        /// <summary>
        /// テキストを取得.
        /// </summary>
        /// <returns>テキスト.</returns>
        public string GetText()
        {
            return inputText.text;
        }

        /// <summary>
        /// 番号を取得.
        /// </summary>
        /// <returns>番号.</returns>
        public int GetNum()
        {
            int temp = 0;
            // Text that is empty or not an integer leaves temp at 0, so 0 is returned.
            int.TryParse(inputText.text, out temp);
            return temp;
        }

        //入力チェック
        public void CheckInputLevel(string level)
        {
            int temp = 0;
            int.TryParse(level, out temp);
            int minLevel = 1;
            int maxLevel = App.Data.Level.GetMaxLevel();
            // Out-of-range values are reset to the minimum, not clamped: with a maximum of 100,
            // "150" becomes "1", and non-numeric text parses to 0 and also becomes "1".
            if ((minLevel > temp)||(temp > maxLevel))
            {
                inputField.text = minLevel.ToString();
            }
        }

        //入力文字数の制限
        public void SetInputLimit(int length)
        {
            inputField.characterLimit = length;
        }

        /// <summary>
        /// 空の文字か.
        /// </summary>
        /// <returns>空の文字か</returns>
        public bool IsEmpty()
        {
            // Trim makes input of only whitespace count as empty.
            return GetText().Trim().Length <= 0;
        }

        /// <summary>
        /// 文字数を超えているか.
        /// </summary>
        /// <returns>文字数を超えているか</returns>
        public bool IsExceedLen()
        {
            // With a characterLimit of 0, any non-empty text counts as exceeding here.
            return GetText().Length > inputField.characterLimit;
        }

        /// <summary>
        /// 正しい文字列かどうか.
        /// </summary>
        /// <returns>正しい文字列かどうか</returns>
        public bool IsValidateString()
        {
            return StringUtil.CheckStringValidity(GetText());
        }
        /// <summary>
        /// 入力制限を解除したので、スクリプトで制御.
        /// </summary>
        /// <param name="inputString">入力値</param>
        public void OnInputValue(string inputString)
        {
            if (!StringUtil.CheckStringValidity(inputString))
            {
                // The whole text is cleared, not just the disallowed characters.
                this.SetText(string.Empty);
            }
        }
    }
}

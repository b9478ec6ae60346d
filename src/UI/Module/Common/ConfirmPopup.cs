/*
 * A popup with an OK button or a Yes/No pair, configured from a Hashtable whose keys are values of
 * the keys enum. GetPreset builds standard Hashtables; UpdateView stores the table and applies it
 * to the texts, sizes and close button. OnStartShow then shows the buttons that match the chosen
 * ButtonType. Every button click goes through Confirmed, which records Result before the base
 * class closes the popup, so callers read the outcome with IsOk, IsNo or IsClose.
 */
using App;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace UI.Module.Common
{
    /// <summary>
    /// 確認PopUp.
    /// </summary>
    public class ConfirmPopup : Popup.PopupBase
    {
        /// <summary>
        /// Both the OK and Yes buttons give Yes. Yes is also the default value, so Result reads Yes
        /// until a button sets it.
        /// </summary>
        public enum ConfirmResult
        {
            Yes,
            No,
            Close,
            Other,
        }

        /// <summary>
        /// OK is the default, so a table without a Type entry shows the single OK button.
        /// </summary>
        public enum ButtonType
        {
            OK,
            YesNo,
        }

        /// <summary>
        /// Keys of the Hashtable given to UpdateView. The value types must match what
        /// InitByHashTable casts to: Vector2 for Size, ButtonType for Type, int for the font sizes,
        /// bool for CloseDisp, and strings for the texts.
        /// </summary>
        public enum keys
        {
            Size,
            Type,
            Note,
            OK,
            Yes,
            No,
            NoteFontSize,
            OKFontSize,
            CloseDisp,
            NoteAnchor,
        }

        /// <summary>
        /// Its values are the TextAnchor values themselves, because InitByHashTable casts the
        /// stored NoteAnchor entry straight to TextAnchor.
        /// </summary>
        public enum NoteAnchor
        {
            Center = TextAnchor.MiddleCenter,
            Left = TextAnchor.MiddleLeft,
        }

        public enum PresetKey
        {
            ErrorExpired,
            SimpleMessage,
            SimpleWideMessage,
            SimpleTallMessage,
            SimpleConfirm,
        }

        /// <summary>
        /// Kept across UpdateView calls; a table without a Type entry leaves the previous choice in
        /// place.
        /// </summary>
        private ButtonType buttonType;
        [SerializeField]
        protected Button okButton;
        [SerializeField]
        protected Text okButtonText;
        [SerializeField]
        protected Button yesButton;
        [SerializeField]
        protected Text yesButtonText;
        [SerializeField]
        protected Button noButton;
        [SerializeField]
        protected Text noButtonText;
        [SerializeField]
        protected Button closeButton;
        [SerializeField]
        protected Text noteText;

        /// <summary>
        /// The last table passed to UpdateView; HasCloseButton reads CloseDisp from it later.
        /// </summary>
        protected Hashtable popupDatas = null;


        /// <summary>
        /// プリセットからコンテンツのHashTableを取得.
        /// </summary>
        /// <returns>The preset.</returns>
        /// <param name="key">Key.</param>
        public static Hashtable GetPreset(PresetKey key)
        {
            // Each call returns a new table, so callers can add a Note or change entries without
            // touching other popups. Locale texts are looked up at call time.
            switch (key)
            {
                // The only preset with its own Note; the others leave the message for the caller
                // to add.
                case PresetKey.ErrorExpired:
                {
                    Hashtable hash = new Hashtable();
                    hash.Add(keys.Size, new Vector2(732, 368));
                    hash.Add(keys.OK, Singleton<LocaleTextManager>.Instance.GetText("CONFIRM"));
                    hash.Add(keys.NoteFontSize, 28);
                    hash.Add(keys.Note, Singleton<LocaleTextManager>.Instance.GetText("ERROR_EXPIRED"));
                    hash.Add(keys.CloseDisp, false);
                    return hash;
                }

                case PresetKey.SimpleMessage:
                {
                    Hashtable hash = new Hashtable();
                    hash.Add(keys.Size, new Vector2(732, 368));
                    hash.Add(keys.OK, Singleton<LocaleTextManager>.Instance.GetText("OK"));
                    hash.Add(keys.NoteFontSize, 28);
                    hash.Add(keys.OKFontSize, 30);
                    hash.Add(keys.CloseDisp, false);
                    return hash;
                }

                case PresetKey.SimpleWideMessage:
                {
                    Hashtable hash = new Hashtable();
                    hash.Add(keys.Size, new Vector2(800, 368));
                    hash.Add(keys.OK, Singleton<LocaleTextManager>.Instance.GetText("OK"));
                    hash.Add(keys.NoteFontSize, 26);
                    hash.Add(keys.OKFontSize, 30);
                    hash.Add(keys.CloseDisp, true);
                    return hash;
                }

                case PresetKey.SimpleTallMessage:
                {
                    Hashtable hash = new Hashtable();
                    hash.Add(keys.Size, new Vector2(732, 480));
                    hash.Add(keys.OK, Singleton<LocaleTextManager>.Instance.GetText("OK"));
                    hash.Add(keys.NoteFontSize, 26);
                    hash.Add(keys.OKFontSize, 30);
                    hash.Add(keys.CloseDisp, true);
                    return hash;
                }

                // The only preset that sets Type, so it is the only one that shows Yes/No; its
                // OKFontSize only affects the hidden OK button text.
                case PresetKey.SimpleConfirm:
                {
                    Hashtable hash = new Hashtable();
                    hash.Add(keys.Size, new Vector2(732, 368));
                    hash.Add(keys.Type, ButtonType.YesNo);
                    hash.Add(keys.Yes, Singleton<LocaleTextManager>.Instance.GetText("YES"));
                    hash.Add(keys.No, Singleton<LocaleTextManager>.Instance.GetText("NO"));
                    hash.Add(keys.NoteFontSize, 28);
                    hash.Add(keys.OKFontSize, 30);
                    hash.Add(keys.CloseDisp, false);
                    return hash;
                }

                // An unknown key logs and returns null. Passing that null to UpdateView skips all
                // the popup settings.
                default:
                    Debug.LogErrorFormat("{0} preset does not exist.", key);
                    return null;

            }
        }

        public ConfirmResult Result
        {
            get; protected set;
        }

        /// <summary>
        /// Stores the table before the base update and the field settings, so HasCloseButton
        /// already sees it.
        /// </summary>
        public override void UpdateView(Hashtable datas)
        {
            this.popupDatas = datas;

            base.UpdateView(datas);
            InitByHashTable(datas);
        }

        protected virtual void InitByHashTable(Hashtable datas)
        {
            if (null == datas)
                return;

            // The size goes to the base class's SetWindowSize, and the RectTransform then takes
            // originWindowSize when it exists.
            if (datas.ContainsKey(keys.Size))
            {
                SetWindowSize((Vector2)datas[keys.Size]);

                if (null != RectTransform)
                {
                    RectTransform.sizeDelta = originWindowSize;
                }
            }

            if (datas.ContainsKey(keys.Type))
            {
                buttonType = (ButtonType)datas[keys.Type];
            }

            // A missing key clears the text to empty; a value that is not a string also leaves it
            // null through the as cast.
            okButtonText.text = datas.ContainsKey(keys.OK) ? datas[keys.OK] as string : string.Empty;
            yesButtonText.text = datas.ContainsKey(keys.Yes) ? datas[keys.Yes] as string : string.Empty;
            noButtonText.text = datas.ContainsKey(keys.No) ? datas[keys.No] as string : string.Empty;

            noteText.text = datas.ContainsKey(keys.Note) ? datas[keys.Note] as string : string.Empty;

            // Font sizes and close button visibility change only when their key is present;
            // otherwise they keep their earlier values.
            if (datas.ContainsKey(keys.NoteFontSize))
            {
                noteText.fontSize = (int)datas[keys.NoteFontSize];
            }

            if (datas.ContainsKey(keys.OKFontSize))
            {
                okButtonText.fontSize = (int)datas[keys.OKFontSize];
            }

            if (datas.ContainsKey(keys.CloseDisp))
            {
                closeButton.gameObject.SetActive((bool)datas[keys.CloseDisp]);
            }

            // Unlike the font sizes, alignment falls back to centered whenever the key is missing.
            noteText.alignment = datas.ContainsKey(keys.NoteAnchor) ? (TextAnchor)datas[keys.NoteAnchor] : TextAnchor.MiddleCenter;
        }

        /// <summary>
        /// The buttons are set just before the base show logic, so they follow the buttonType from
        /// the latest UpdateView.
        /// </summary>
        protected override void OnStartShow()
        {
            UpdateButton();
            base.OnStartShow();
        }

        public void UpdateButton()
        {
            // All three are hidden first, so switching from YesNo to OK leaves no stale Yes/No
            // buttons showing.
            okButton.gameObject.SetActive(false);
            yesButton.gameObject.SetActive(false);
            noButton.gameObject.SetActive(false);

            if (buttonType == ButtonType.OK)
            {
                okButton.gameObject.SetActive(true);
            }
            else if (buttonType == ButtonType.YesNo)
            {
                yesButton.gameObject.SetActive(true);
                noButton.gameObject.SetActive(true);
            }
        }

        //
        // Button Event
        //
        public override bool HasCloseButton()
        {
            // With no table, or no CloseDisp entry, the popup reports a close button; only an
            // explicit false turns it off.
            if (this.popupDatas == null)
            {
                return true;
            }

            if (this.popupDatas.ContainsKey(keys.CloseDisp))
            {
                return (bool)this.popupDatas[keys.CloseDisp];
            }
            else
            {
                return true;
            }
        }


        public void OnClickOKButton()
        {
            Confirmed(ConfirmResult.Yes);
        }

        public void OnClickYesButton()
        {
            Confirmed(ConfirmResult.Yes);
        }

        public void OnClickNoButton()
        {
            Confirmed(ConfirmResult.No);
        }

        public void OnClickCloseButton()
        {
            Confirmed(ConfirmResult.Close);
        }


        /// <summary>
        /// Sends the base close path through Confirmed, so Result becomes Close. Confirmed then
        /// calls base.OnClickClose, not this override, which avoids calling back into itself.
        /// </summary>
        public override void OnClickClose()
        {
            OnClickCloseButton();
        }

        //
        // Util
        //
        protected void Confirmed(ConfirmResult result)
        {
            // Result is set before the base close runs, so anything that reacts to the close can
            // already read it.
            Result = result;
            base.OnClickClose();
        }

        public bool IsOk()
        {
            return Result == ConfirmResult.Yes;
        }

        public bool IsYes()
        {
            return IsOk();
        }

        public bool IsNo()
        {
            return Result == ConfirmResult.No;
        }

        public bool IsClose()
        {
            return Result == ConfirmResult.Close;
        }
    }
}

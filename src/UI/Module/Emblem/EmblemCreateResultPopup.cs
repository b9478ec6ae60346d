/*
 * Shows the emblem that was just created, taken from the data under Keys.UserEmblem and drawn with
 * EmblemListNode; the confirm button only hides the popup.
 */
using System.Collections;
using App.Model;
using UI.Module.Common.Popup;
using UI.Parts;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Emblem
{
    public class EmblemCreateResultPopup : PopupBase
    {
        [SerializeField] private EmblemListNode emblemNode = default;
        [SerializeField] private Button confirmButton = default;
        public enum Keys
        {
            UserEmblem,
        }

        public override void Initialize()
        {
            base.Initialize();
            confirmButton.onClick.AddListener(OnConfirm);
        }

        public override void UpdateView(Hashtable datas)
        {
            // A missing or wrongly typed entry logs an error and leaves the previous drawing in
            // place.
            UserEmblem userEmblem = datas[Keys.UserEmblem] as UserEmblem;
            if (userEmblem == null)
            {
                Debug.LogError("userEmblem is null.");
                return;
            }
            emblemNode.Draw(userEmblem);
        }

        private void OnConfirm()
        {
            Hide();
        }
    }
}

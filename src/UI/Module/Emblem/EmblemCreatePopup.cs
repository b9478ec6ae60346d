/*
 * Confirmation popup for one emblem recipe. It shows the emblem at level 1, the creation limit, a
 * count selector, the material rows and the cash cost, and it enables the create button only when
 * the recipe can be created. Changing the count redraws the materials, the cost and the button
 * state. Confirming hides the popup and passes the recipe to onCreateEmblem; closing resets the
 * chosen count instead.
 */
using System.Collections;
using System.Collections.Generic;
using App;
using App.Model;
using UI.Module.Common.Popup;
using UI.Parts;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Emblem
{
    public class EmblemCreatePopup : PopupBase
    {
        public OnCreateEmblem onCreateEmblem;
        [SerializeField] private ModelListController listController = default;
        [SerializeField] private EmblemListNode emblemNode = default;
        [SerializeField] private EmblemConsumeCash consumeCashParts = default;
        [SerializeField] private ItemCreateLimit itemCreateLimit = default;
        [SerializeField] private CreateCounter createCounter = default;
        [SerializeField] private Text consumeCostText = default;
        [SerializeField] private Text beforeCashText = default;
        [SerializeField] private Text afterCashText = default;
        [SerializeField] private Button createButton = default;
        [SerializeField] private Text createButtonText = default;
        private EmblemCreate emblemCreate;
        private bool isTutorial;

        public enum Keys
        {
            EmblemCreate,
        }

        public override void Initialize()
        {
            base.Initialize();
            emblemCreate = null;
            listController.Initialize();
            createCounter.onChangeCount = OnChangeCount;
            createButton.onClick.AddListener(OnConfirmCreate);
        }

        public override void UpdateView(Hashtable datas)
        {
            emblemCreate = datas[Keys.EmblemCreate] as EmblemCreate;
            if (emblemCreate == null)
            {
                Debug.LogError("create emblem is null.");
                return;
            }
            UpdateViewEmblem(emblemCreate);
            itemCreateLimit.Draw(emblemCreate);
            createCounter.Init(emblemCreate);
            // The material rows are created in the order of GetItemMatList, which OnChangeCount
            // relies on to pair rows with materials.
            listController.CreateList(new List<ModelBase>(emblemCreate.GetItemMatList().ToArray()));
            // In tutorial mode the cost shown is zero, matching what the module charges.
            consumeCashParts.Draw(isTutorial ? 0 : emblemCreate.GetCost());
            createButton.interactable = emblemCreate.CanCreate();
            createButtonText.color = createButton.interactable ? Color.white : Colors.Disable;
        }

        private void OnChangeCount()
        {
            // Child 1 is paired with the first material, child 2 with the second, and so on.
            int index = 1;
            foreach (ItemMat itemMat in emblemCreate.GetItemMatList())
            {
                GameObject go = listController.GetChild(index);
                ItemMatListNode itemMatListNode = go.GetComponent<ItemMatListNode>();
                if (itemMatListNode != null)
                {
                    itemMatListNode.UpdateView(itemMat);
                }
                index++;
            }
            consumeCashParts.Draw(isTutorial ? 0 : emblemCreate.GetCost());
            createButton.interactable = emblemCreate.CanCreate();
            createButtonText.color = createButton.interactable ? Color.white : Colors.Disable;
        }

        private void UpdateViewEmblem(EmblemCreate emblemCreate)
        {
            // Builds a preview emblem at level 1. Draw is called without isCountOfCurrentLevel, so
            // the owned count covers copies of every level.
            UserEmblem userEmblem = new UserEmblem()
            {
                emblem_id = emblemCreate.recipe.emblem_id,
                level = 1,
            };
            emblemNode.Draw(userEmblem);
        }

        public void OnConfirmCreate()
        {
            if (onCreateEmblem == null || emblemCreate == null)
            {
                Debug.LogError("onCreateEmblem or emblemCreate is null.");
                return;
            }
            // The button is disabled before handing off, so a second click can't submit again;
            // UpdateView enables it again the next time the popup opens.
            createButton.interactable = false;
            Hide();
            onCreateEmblem(emblemCreate);
        }

        public override void OnClickClose()
        {
            // Clears the count chosen in this popup, so the recipe starts from its default count
            // next time.
            emblemCreate.ResetCreateCount();
            base.OnClickClose();
        }

        public void SetIsTutorial(bool isTutorial)
        {
            this.isTutorial = isTutorial;
        }

        public delegate void OnCreateEmblem(EmblemCreate emblemCreate);
    }
}

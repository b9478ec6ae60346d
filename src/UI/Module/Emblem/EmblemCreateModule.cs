/*
 * Drives the emblem crafting list. It builds EmblemCreate entries from all recipes, highest
 * priority first, narrowed by a shared filter, and opens a create popup when a row is selected. On
 * confirm, cash is subtracted locally and the effect starts before the server request runs. If the
 * request fails, the cash is added back; otherwise the emblems are received and the materials
 * subtracted. The result popup then opens once the create popup and the effect have both finished,
 * and the list is rebuilt at the same scroll position. In tutorial mode the cost is zero, and
 * hooks exist to select a row and confirm automatically.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using App;
using App.Model;
using App.Service;
using UI.Module.Common.Popup;
using UnityEngine;
using FilterKeys = App.Model.Emblem.FilterKeys;

namespace UI.Module.Emblem
{
    public class EmblemCreateModule : ModuleBase
    {
        /// <summary>
        /// Receives 0, the recipe and a callback that the handler must call when the effect ends.
        /// The result popup waits until that callback runs.
        /// </summary>
        public System.Action<int, ModelBase, System.Action> onPlayEffect;
        public System.Action onFinish;

        private EmblemService emblemService = new EmblemService();
        [SerializeField] private ScrollListController scrollListController = default;
        private EmblemCreatePopup emblemCreatePopup;
        private EmblemCreateResultPopup emblemCreateResultPopup;
        private EmblemFilterPopup emblemFilterPopup;
        /// <summary>
        /// Static, so the choice outlives a module instance. Null means no filter, so every recipe
        /// is shown; an empty list means no recipe is shown.
        /// </summary>
        private static List<FilterKeys> filterCategories;
        /// <summary>
        /// Set from a row selection until the create popup's close callback runs. It blocks a
        /// second selection and holds back the result popup.
        /// </summary>
        private bool isPoppedEmblemCreate;
        private bool isEffectPlaying;
        private bool isTutorial;
        private List<ModelBase> emblemList;

        /// <summary>
        /// Runs only once. The list starts empty and is rebuilt each time the module starts
        /// showing.
        /// </summary>
        public override void Initialize()
        {
            if (IsInitialize)
            {
                return;
            }
            base.Initialize();
            scrollListController.Initialize(null);
            scrollListController.onSelectNode = OnSelect;
            ShowStartCallBack = OnShowStartCallback;
        }

        private void OnShowStartCallback()
        {
            RecreateEmblemList();
        }

        private void ResetList()
        {
            scrollListController.Reset();
        }

        private void RecreateEmblemList()
        {
            emblemList = GetEmblemList();
            scrollListController.UpdateList(emblemList);
            ResetList();
        }

        /// <summary>
        /// With no filter every recipe is kept. Otherwise a recipe must pass the CanCreate or
        /// CanNotCreate key that matches its current state, and its emblem category, cast to
        /// FilterKeys, must be selected. For example, filters {CanCreate, some category} keep only
        /// creatable recipes in that category.
        /// </summary>
        private List<ModelBase> GetEmblemList()
        {
            List<ModelBase> items = new List<ModelBase>();
            if (filterCategories != null && filterCategories.Count == 0)
            {
                return items;
            }
            bool isCan = filterCategories == null || filterCategories.Contains(FilterKeys.CanCreate);
            bool isCannot = filterCategories == null || filterCategories.Contains(FilterKeys.CanNotCreate);
            if (!isCan && !isCannot)
            {
                return items;
            }
            IOrderedEnumerable<EmblemRecipe> enumerable = App.Data.EmblemRecipe.GetList().OrderByDescending(ec => ec.priority);
            foreach (EmblemRecipe recipe in enumerable)
            {
                EmblemCreate emblemCreate = new EmblemCreate()
                {
                    recipe = recipe,
                };
                if (filterCategories != null)
                {
                    bool isCreatable = emblemCreate.CanCreate();
                    if (isCreatable && !isCan)
                    {
                        continue;
                    }
                    if (!isCreatable && !isCannot)
                    {
                        continue;
                    }
                    if (!filterCategories.Contains((FilterKeys)recipe.GetEmblem().category))
                    {
                        continue;
                    }
                }
                items.Add(emblemCreate);
            }
            return items;
        }

        private IEnumerator RequestCreateRoutine(EmblemCreate emblemCreate)
        {
            yield return StartCoroutine(emblemService.RequestCreate(emblemCreate, isTutorial));
            // The refund adds back the same amount that OnCreateEmblem subtracted, which is zero
            // in tutorial mode.
            if (emblemService.EmblemCreate == null || emblemService.EmblemCreate.IsError)
            {
                UserData.OwnUser.AddCash(isTutorial ? 0 : emblemCreate.GetCost());
                UserData.NotifyChangeOwnUser();
                yield break;
            }
            List<UserEmblem> createdEmblems = emblemService.EmblemCreate.user_emblems;
            foreach (UserEmblem userEmblem in createdEmblems)
            {
                Receivable.Receive(userEmblem);
            }
            emblemCreate.SubItems();
            UserData.EmblemCreateHistory.UpdateCounts(emblemCreate);
            // Waits until the create popup has closed and the effect has finished, so the result
            // popup doesn't open over them.
            while (isPoppedEmblemCreate || isEffectPlaying)
            {
                yield return new WaitForEndOfFrame();
            }
            if (emblemCreateResultPopup == null)
            {
                emblemCreateResultPopup = ModuleFactory.CreateModule<EmblemCreateResultPopup>();
            }
            Hashtable datas = new Hashtable();
            // Only the first created emblem is shown in the result popup.
            datas.Add(EmblemCreateResultPopup.Keys.UserEmblem, createdEmblems.First());
            emblemCreateResultPopup.ShowFinishCallBack = () =>
            {
                if (onFinish != null)
                {
                    onFinish();
                }
            };
            Singleton<SceneManager>.Instance.AddPopup(emblemCreateResultPopup, datas);
            emblemCreate.ResetCreateCount();
            // RecreateEmblemList resets the scroll, so the position is saved around it and then
            // restored.
            scrollListController.PushScrollPos();
            RecreateEmblemList();
            scrollListController.PopScrollPos();
        }

        public void FilterPopup()
        {
            if (emblemFilterPopup == null)
            {
                emblemFilterPopup = ModuleFactory.CreateModule<EmblemFilterPopup>();
                emblemFilterPopup.onFilterCallback = OnFilter;
            }
            Hashtable datas = new Hashtable();
            datas.Add(EmblemFilterPopup.Keys.Choices, filterCategories);
            datas.Add(EmblemFilterPopup.TextKeys.CanText, Singleton<LocaleTextManager>.Instance.GetText("EMBLEM_FILTER_POPUP_CAN_CREATE"));
            datas.Add(EmblemFilterPopup.TextKeys.CanNotText, Singleton<LocaleTextManager>.Instance.GetText("EMBLEM_FILTER_POPUP_CAN_NOT_CREATE"));
            datas.Add(EmblemFilterPopup.TextKeys.TagText, Singleton<LocaleTextManager>.Instance.GetText("EMBLEM_FILTER_CREATE_PROPERTY"));
            Singleton<SceneManager>.Instance.AddPopup(emblemFilterPopup, datas);
        }

        /// <summary>
        /// Destroys each popup that has been created so far; popups that were never opened are
        /// skipped.
        /// </summary>
        public void DestroyPopup()
        {
            List<PopupBase> list = new List<PopupBase>()
            {
                emblemCreatePopup,
                emblemCreateResultPopup,
                emblemFilterPopup,
            };
            foreach (PopupBase popupBase in list)
            {
                if (popupBase != null)
                {
                    popupBase.Destroy();
                    Object.Destroy(popupBase.gameObject);
                }
            }
        }

        private void OnFilter(List<FilterKeys> filters)
        {
            filterCategories = filters;
            RecreateEmblemList();
        }

        /// <summary>
        /// A second selection is ignored while the create popup is open. The flag is cleared by the
        /// popup's close callback.
        /// </summary>
        private void OnSelect(int index, object data, ScrollListNode node)
        {
            if (isPoppedEmblemCreate)
            {
                return;
            }
            isPoppedEmblemCreate = true;
            EmblemCreate emblemCreate = data as EmblemCreate;
            Hashtable datas = new Hashtable();
            datas.Add(EmblemCreatePopup.Keys.EmblemCreate, emblemCreate);
            if (emblemCreatePopup == null)
            {
                emblemCreatePopup = ModuleFactory.CreateModule<EmblemCreatePopup>();
                emblemCreatePopup.onCreateEmblem = OnCreateEmblem;
            }
            emblemCreatePopup.SetIsTutorial(isTutorial);
            Singleton<SceneManager>.Instance.AddPopup(emblemCreatePopup, datas, (ev) =>
            {
                isPoppedEmblemCreate = false;
            });
        }

        private void OnCreateEmblem(EmblemCreate emblemCreate)
        {
            // Cash is subtracted before the request so the display updates at once;
            // RequestCreateRoutine adds it back on failure.
            UserData.OwnUser.SubCash(isTutorial ? 0 : emblemCreate.GetCost());
            UserData.NotifyChangeOwnUser();
            if (onPlayEffect != null)
            {
                isEffectPlaying = true;
                onPlayEffect.Invoke(0, emblemCreate, () =>
                {
                    isEffectPlaying = false;
                });
            }
            else
            {
                Debug.LogError("onPlayEffect is null.");
            }
            // The request starts even when no effect handler exists; in that case isEffectPlaying
            // stays false and the result popup doesn't wait.
            StartCoroutine(RequestCreateRoutine(emblemCreate));
        }

        public bool IsCreateEmblem()
        {
            bool result = false;
            if (emblemList != null)
            {
                // Each entry is cast to EmblemCreate, matching what GetEmblemList builds. The loop
                // returns true at the first creatable recipe.
                foreach (EmblemCreate emblemCreate in emblemList)
                {
                    if (emblemCreate.CanCreate())
                    {
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Moves creatable recipes to the front for the tutorial without resetting the scroll
        /// afterwards.
        /// </summary>
        public void CreateTutorialEmblemList()
        {
            if (emblemList != null)
            {
                emblemList.Sort(CompareByID);
                scrollListController.UpdateList(emblemList);
            }
        }

        /// <summary>
        /// Orders creatable before not creatable and treats all other pairs as equal. List.Sort is
        /// not stable, so order within each group may change.
        /// </summary>
        private static int CompareByID(ModelBase a, ModelBase b)
        {
            var ec1 = (EmblemCreate)a;
            var ec2 = (EmblemCreate)b;
            if (ec1.CanCreate() && !ec2.CanCreate())
            {
                return -1;
            }
            else if (!ec1.CanCreate() && ec2.CanCreate())
            {
                return 1;
            }
            return 0;
        }

        public void OnSelectAuto(int index)
        {
            OnSelect(index, scrollListController.GetDataAtIndex(index), scrollListController.GetScrollListNodeAtIndex<ItemCreateListNode>(index));
        }

        /// <summary>
        /// The create popup must already exist, which means OnSelect or OnSelectAuto has run before
        /// this.
        /// </summary>
        public void OnConfirmCreateAuto()
        {
            emblemCreatePopup.OnConfirmCreate();
        }

        public bool IsShowEmblemCreateResultPopup()
        {
            if (emblemCreateResultPopup != null && emblemCreateResultPopup.IsShow)
            {
                return true;
            }
            return false;
        }

        public void HideEmblemCreateResultPopup()
        {
            if (IsShowEmblemCreateResultPopup())
            {
                emblemCreateResultPopup.Hide();
            }
        }

        public void SetIsTutorial(bool isTutorial)
        {
            this.isTutorial = isTutorial;
        }
    }
}

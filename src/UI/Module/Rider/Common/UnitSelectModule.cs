/*
 * Hosts a scrollable, selectable list of unit materials with sort and filter popups and a confirm
 * button, and reports taps to callers through OnClickIconCallback and OnClickSelectCallback.
 * Initialize must run first: it builds the full material list, seeds the sort and filter caches
 * under a key taken from the runtime type, and fills the list. GetUnitMaterialList is the single
 * path that filters and orders the materials; it reads settings from a popup when one has been
 * created, otherwise from the cache, and writes them back to the cache. The popups are created
 * lazily and rebuild the list when they close. Tutorial helpers reset filters, move one rider to
 * the front and click its node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UI.Parts;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DataDefine = App.Model.UnitUpdate.UnitFilter.FilterKey;
using SortKeys = App.Model.UnitUpdate.UnitSort.Keys;
using FilterKeys = App.Model.UnitUpdate.UnitFilter.Keys;
using App.Model.UnitUpdate;
using App.Model;

namespace UI.Module.Rider.Common
{
    public class UnitSelectModule : ModuleBase
    {
        [SerializeField]
        protected UnitScrollSelectListController list;

        [SerializeField]
        protected UnitCost unitCost;

        [SerializeField]
        protected Button selectButton;

        [SerializeField]
        protected Text selectButtonText;

        /// <summary>
        /// Full, unfiltered material set; chosenList holds the last filtered and sorted result.
        /// </summary>
        protected List<UnitMaterial> modelList;

        protected List<UnitMaterial> chosenList;

        protected UnitFilterPopup filterPopup;

        protected UnitSortPopup sortPopup;

        /// <summary>
        /// Default filter state used to seed the cache, as the filter popup's default, and as the
        /// state InitTutorial restores; subclasses can replace it through GetInitializeFilterKeys.
        /// </summary>
        protected readonly List<DataDefine> initializeFilterKeys = new List<DataDefine>
        {
            new DataDefine(FilterKeys.ItemSSUp, false),
            new DataDefine(FilterKeys.ItemExpUp, false),
            new DataDefine(FilterKeys.ItemRankUp, false),
            new DataDefine(FilterKeys.InDeck, false),
            new DataDefine(FilterKeys.AtPower, true),
            new DataDefine(FilterKeys.AtSkill, true),
            new DataDefine(FilterKeys.AtSpeed, true),
        };

        /// <summary>
        /// Rider remembered by InitTutorial so ForceClickTargetNode can later be called without an
        /// argument.
        /// </summary>
        protected UserRider tutorialTarget;

        public UnitSelectModule()
            : base()
        {
        }

        public UnitScrollSelectListController List
        {
            get { return this.list; }
        }

        public UnityAction<UnitMaterial, bool> OnClickIconCallback { get; set; }

        public UnityAction OnClickSelectCallback { get; set; }

        public List<UnitMaterial> UnitMaterialList
        {
            get { return this.modelList; }
        }

        public override void Initialize()
        {
            base.Initialize();
            this.modelList = UnitMaterial.CreateList();
            this.chosenList = this.modelList;

            // The key is the concrete type's full name, so each subclass keeps its own sort and
            // filter settings while instances of one type share them.
            string key = this.GetSortFilterCacheKey();
            UnitSort.InitializeCache(key, SortKeys.InsDate);
            UnitFilter.InitializeCache(key, this.GetInitializeFilterKeys());

            this.list.Initialize(this.GetUnitMaterialList());
            // Registered after the list is filled, routing node taps to OnClickListNode.
            this.list.onSelectNode = this.OnClickListNode;
        }

        public override void Destroy()
        {
            base.Destroy();

            // Each popup's module teardown runs before its GameObject is destroyed.
            if (this.sortPopup != null)
            {
                this.sortPopup.Destroy();
                Destroy(this.sortPopup.gameObject);
            }

            if (this.filterPopup != null)
            {
                this.filterPopup.Destroy();
                Destroy(this.filterPopup.gameObject);
            }
        }

        protected string GetSortFilterCacheKey()
        {
            return this.GetType().FullName;
        }

        protected virtual List<DataDefine> GetInitializeFilterKeys()
        {
            return this.initializeFilterKeys;
        }

        public virtual void UpdateList()
        {
            // Only Reset is called here, while Reload also calls Clear before refilling.
            this.list.Reset();
            this.list.UpdateList(this.GetUnitMaterialList());

            this.UpdateView();
        }

        public void Reload()
        {
            // Rebuilds the full material set from current data before filtering; unlike UpdateList
            // it does not refresh the select button.
            this.modelList = UnitMaterial.CreateList();
            this.chosenList = this.GetUnitMaterialList();
            this.list.Clear();
            this.list.Reset();
            this.list.UpdateList(this.chosenList);
        }

        public void OnClickListNode(int id, object data, ScrollListNode node)
        {
            // With no icon callback registered, taps are ignored entirely, including the button
            // refresh.
            if (this.OnClickIconCallback == null)
            {
                return;
            }

            UnitMaterial material = data as UnitMaterial;

            if (material == null)
            {
                Debug.LogWarningFormat("material missing, id = {0}", id);
                return;
            }

            // Items are refused when the list is configured not to allow them.
            if (material.IsItem && !this.List.canSelectItem)
            {
                Debug.LogWarning("this list could not select item");
                return;
            }

            // The view is refreshed before the callback so the select button already matches the
            // selection state passed to it.
            this.UpdateView();
            this.OnClickIconCallback(material, this.list.IsSelected(material));
        }

        public virtual void OnClickSelectButton()
        {
            // The select callback fires only while the list has a selection.
            if (!this.list.IsSelected())
            {
                return;
            }

            if (this.OnClickSelectCallback != null)
            {
                this.OnClickSelectCallback();
            }
        }

        public void OnClickFilterButton()
        {
            if (this.filterPopup == null)
            {
                // The popup is built once and reused; closing it rebuilds the list through
                // OnCloseFilterOrSortPopup.
                this.filterPopup = ModuleFactory.CreateModule<UnitFilterPopup>();
                this.filterPopup.OnCloseCallback = this.OnCloseFilterOrSortPopup;
                this.filterPopup.SetDefaultFilter(this.GetInitializeFilterKeys());
            }

            // Each opening loads the cached filters so the popup shows the settings last applied.
            this.filterPopup.SetFilters(UnitFilter.GetFilterCache(this.GetSortFilterCacheKey()));
            Singleton<SceneManager>.Instance.AddPopup(this.filterPopup, Singleton<LocaleTextManager>.Instance.GetText("FILTER"));
        }

        public void OnClikcSortButton()
        {
            if (this.sortPopup == null)
            {
                this.sortPopup = ModuleFactory.CreateModule<UnitSortPopup>();
                this.sortPopup.OnCloseCallback = this.OnCloseFilterOrSortPopup;
            }

            // The cached sort key is handed over as its enum name string.
            this.sortPopup.UpdateView(UnitSort.GetSortCache(this.GetSortFilterCacheKey()).ToString());
            Singleton<SceneManager>.Instance.AddPopup(this.sortPopup, Singleton<LocaleTextManager>.Instance.GetText("POPUP_TITLE_SORT"));
        }

        protected void OnCloseFilterOrSortPopup()
        {
            this.UpdateList();
        }

        public virtual void UpdateView()
        {
            this.selectButton.interactable = this.list.IsSelected();
            this.selectButtonText.color = this.selectButton.interactable ? Color.white : App.Colors.Disable;
        }

        public void UpdateSelect(UnitMaterial mat)
        {
            if (mat == null || mat.IsDummy)
            {
                Debug.LogWarning("Unit Material data is invalid");
                return;
            }

            this.list.UpdateSelect(mat);
            this.UpdateView();
        }

        protected virtual List<UnitMaterial> GetUnitMaterialList()
        {
            string key = this.GetSortFilterCacheKey();
            // Only filter entries marked selected are passed to UnitFilter.IsMatch for each
            // material.
            List<FilterKeys> filters = this.GetFilterKeys().Where(filter => filter.isSelected).Select(filterKey => filterKey.key).ToList();
            List<UnitMaterial> materialList = this.modelList.Where(um => UnitFilter.IsMatch(filters, um)).ToList();
            // A created sort popup wins over the cache, matching how GetFilterKeys prefers the
            // filter popup.
            SortKeys sortKey = this.sortPopup != null ? this.sortPopup.GetChoice() : UnitSort.GetSortCache(key);

            if (UnitSort.IsSortAsc(sortKey))
            {
                materialList = materialList.OrderBy(um => UnitSort.GetSortValue(sortKey, um)).ToList();
            }
            else
            {
                materialList = materialList.OrderByDescending(um => UnitSort.GetSortValue(sortKey, um)).ToList();
            }

            // Writing the settings back keeps the cache in step with the popups, so later calls
            // and other instances of this type start from them.
            UnitFilter.SetCache(key, this.GetFilterKeys());
            UnitSort.SetSortCache(key, sortKey);
            this.chosenList = materialList;
            return materialList;
        }

        protected List<DataDefine> GetFilterKeys()
        {
            return this.filterPopup != null ? this.filterPopup.GetFilters() : UnitFilter.GetFilterCache(this.GetSortFilterCacheKey());
        }

        protected void SetFilterKeys(List<DataDefine> keys)
        {
            UnitFilter.SetCache(this.GetSortFilterCacheKey(), keys);

            if (this.filterPopup != null)
            {
                this.filterPopup.SetFilters(keys);
            }
        }

        public virtual void InitTutorial(UserRider target = null)
        {
            // Filters are only rewritten when they differ from the defaults.
            if (!this.GetFilterKeys().SequenceEqual(this.GetInitializeFilterKeys()))
            {
                this.SetFilterKeys(this.GetInitializeFilterKeys());
            }

            List<UnitMaterial> sort = this.GetUnitMaterialList();

            if (target != null)
            {
                this.tutorialTarget = target;
                // OrderByDescending is stable, so the target (key 1) moves to the front and the
                // rest (key -1) keep their order: A, B, T, C becomes T, A, B, C.
                sort = sort.OrderByDescending(um => um.IsUnit && (um.unit.id == this.tutorialTarget.id) ? 1 : -1).ToList();
            }

            this.list.UpdateList(sort);
            this.UpdateView();
        }

        public void ForceClickTargetNode(UserRider target = null)
        {
            if (target == null)
            {
                // Falls back to the rider stored by InitTutorial; if neither exists nothing is
                // clicked.
                target = this.tutorialTarget;

                if (target == null)
                {
                    Debug.LogWarning("target not found");
                    return;
                }
            }

            // Only nodes whose data is a UnitMaterial holding a unit are matched; item or dummy
            // nodes in the list are skipped.
            UnitScrollSelectListNode node = this.List.GetNodes().Where(n => n.Data is UnitMaterial && (n.Data as UnitMaterial).IsUnit && (n.Data as UnitMaterial).unit.id == target.id).FirstOrDefault() as UnitScrollSelectListNode;

            // If the target has no node in the current list, for example because it was filtered
            // out, nothing happens.
            if (node != null)
            {
                node.OnClick();
            }
        }
    }
}

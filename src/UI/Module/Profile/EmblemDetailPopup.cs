/*
 * Popup that shows one user emblem's icon, animated name, current and maximum level, level-based
 * description, and the units that can equip it. Callers put the UserEmblem in the hashtable under
 * Keys.UserEmblemModel before UpdateView. Initialize sets up the list once and registers a
 * callback that resets the scroll list when the popup has finished showing. When the emblem is
 * limited to some units, the list holds the player's owned units, one per resource unit and sorted
 * by series.
 */
using System;
using System.Linq;

namespace UI.Module.Profile
{
    public class EmblemDetailPopup : UI.Module.Common.Popup.PopupBase
    {
        public enum Keys
        {
            UserEmblemModel,
        }

        [UnityEngine.SerializeField]
        private UI.Parts.Common.Icon.IconContent	icon;
        [UnityEngine.SerializeField]
        private ScrollText							emblemName;
        [UnityEngine.SerializeField]
        private UnityEngine.UI.Text					levelNowAndMax;
        [UnityEngine.SerializeField]
        private UnityEngine.GameObject				levelMax;
        [UnityEngine.SerializeField]
        private UnityEngine.UI.Text					description;
        [UnityEngine.SerializeField]
        private UnityEngine.UI.Text					allUnitEquipText;
        [UnityEngine.SerializeField]
        private UnityEngine.UI.Text					notHaveEquipUnitText;
        [UnityEngine.SerializeField]
        private ScrollListController				scrollListController;

        public override void Initialize()
        {
            // Returns early once initialised, so the callback and list setup happen only once.
            if (IsInitialize) return;
            base.Initialize();

            ShowFinishCallBack = () =>
            {
                scrollListController.Reset();
            };

            scrollListController.Initialize();
        }

        public override void UpdateView(System.Collections.Hashtable datas)
        {
            base.UpdateView(datas);

            App.Model.UserEmblem userEmblemModel =
				datas[Keys.UserEmblemModel] as App.Model.UserEmblem;
			App.Model.Emblem	emblemModel = userEmblemModel.Emblem;

            icon.SetIconContent(emblemModel);
            emblemName.SetTextWithAnimation(emblemModel.name);
            levelNowAndMax.text =
				string.Format(
					Singleton<LocaleTextManager>.Instance.GetText("NOW_LEVEL_AND_MAX"),
					userEmblemModel.level,
					emblemModel.GetMaxLevel()
				);
			// The max badge shows when the level reaches or passes the emblem's maximum level.
			levelMax.gameObject.SetActive(
				(userEmblemModel.level >= emblemModel.GetMaxLevel())
			);
            description.text = emblemModel.GetDescription(userEmblemModel.level);

			var allUnitCanEquip = emblemModel.CanEquipAllUnit();
            allUnitEquipText.gameObject.SetActive(allUnitCanEquip);

			// When every unit can equip the emblem, the list is refreshed without new data and the
			// empty message stays hidden.
			if (allUnitCanEquip)
			{
				notHaveEquipUnitText.gameObject.SetActive(false);
				scrollListController.UpdateList();
			}
			else
			{
				var userRiders = UserData.Unit.GetListCanEquipEmblem(emblemModel);
				var unitModelList = new System.Collections.Generic.List<App.Model.Unit>();
				userRiders.ForEach(userRider =>
				{
					// Several owned riders can share one resource_unit_id. Only the first rider's
					// unit is kept, so each appears once.
					if (unitModelList.Any(unitModel => unitModel.resource_unit_id == userRider.resource_unit_id)) return;
					unitModelList.Add(userRider.unit);
				});

				// Sorts by series, then by id within a series. For example, series 2 id 10 comes
				// after series 1 id 30.
				unitModelList.Sort((a, b) =>
				{
					if (a.series_id == b.series_id) return (int)(a.id - b.id);
					else return a.series_id - b.series_id;
				});

				scrollListController.UpdateList(unitModelList);
				// The empty message shows only when no owned unit can equip the emblem.
				notHaveEquipUnitText.gameObject.SetActive(unitModelList.Count == 0);
			}
        }
    }
}

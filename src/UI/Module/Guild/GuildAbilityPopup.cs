/*
 * Lists a guild's unexpired abilities in a scroll list, or shows a placeholder when there are
 * none, and offers a button that opens the guild shop set to return to the feature scene for the
 * stored feature id.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using App.Model;
using UI.Module.Common.Popup;

namespace UI.Module.Guild
{
	public class GuildAbilityPopup : PopupBase
	{
		public enum Keys
		{
			FeatureId,
			Abilities
		}

		[SerializeField]
		private ScrollListController listController;

		[SerializeField]
		private GameObject nothing;

		[SerializeField]
		private Button shopButton;

		private int featureId;

		public override void Initialize()
		{
			// Setup runs only once, so the shop listener is never added twice.
			if (IsInitialize)
			{
				return;
			}

			base.Initialize();

			listController.Initialize();

			ShowFinishCallBack = () => listController.Refresh();

			shopButton.onClick.AddListener(() =>
			{
				var shopData = new Hashtable();
				shopData.Add(ShopPackage.Keys.IsGuildShop.ToString(), true);
				// featureId is read when the button is clicked, so the shop returns to the feature
				// last passed to UpdateView.
				shopData[ShopPackage.Keys.ReturnScene] = new SceneTransitionData(SceneLabel.Feature, new Hashtable {
					{ FeaturePackage.Keys.FeatureId.ToString(), featureId }
				});

				Singleton<SceneManager>.Instance.NextScene(SceneLabel.Shop, true, TransitionEffect.EffectType.Wipe, shopData);
			});
		}

		public override void UpdateView(Hashtable datas)
		{
			base.UpdateView(datas);

			// The keys are the enum values themselves, not their strings; FeatureId must be a
			// boxed int.
			featureId = (int) datas[Keys.FeatureId];

			var abilities = datas[Keys.Abilities] as List<GuildAbility>;
			if (abilities == null)
			{
				nothing.SetActive(true);
				listController.RemoveAll();
				return;
			}

			// Expired abilities are filtered out; an empty result clears the list and shows the
			// placeholder.
			var availableAbilities = abilities.Where(x => !x.IsExpired());
			var isNothing = availableAbilities.Count() == 0;
			if (isNothing)
			{
				listController.RemoveAll();
			}
			else
			{
				listController.UpdateList(availableAbilities.ToList());
			}

			nothing.SetActive(isNothing);
		}
	}
}

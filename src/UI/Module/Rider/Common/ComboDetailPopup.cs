/*
 * Popup that builds one detail node per combo id given in the view data. Each node pairs that
 * combo's record and member list with the matching combo info. When the caller passes no info
 * list, the info is computed from the units of the riders in the own user's active deck. Nodes are
 * built only by the first UpdateView that finds the list empty. Destroy releases every node and
 * sets the list to null, so UpdateView must not run after it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using App.Model;
using UI.Module.Common.Popup;
using UI.Parts.Common;
using UI.Module.Common;

namespace UI.Module.Rider.Common
{
    public class ComboDetailPopup : PopupBase
    {
        [SerializeField] private ComboDetailNode prefabComboDetailNode;
        [SerializeField] private GameObject listViewport;
        private List<ComboDetailNode> detailNodes = new List<ComboDetailNode>();

        public override void UpdateView(Hashtable datas)
        {
            base.UpdateView(datas);
            // Nodes already exist, so later updates keep them and run only the base update.
            if (detailNodes.Any()) return;

            // ComboIds must be a List<int>; for any other value the as-cast yields null.
            List<int> comboIds = datas["ComboIds"] as List<int>;

            List<CardComboUIController.CardComboInfomation> comboInfoList = datas["ComboInfoList"] as List<CardComboUIController.CardComboInfomation>;

            // With no precomputed info, units come from the active deck, skipping empty rider
            // slots and riders with no unit.
            if (comboInfoList == null)
            {
                List<Unit> currentUnits = new List<Unit>();
                App.Model.Deck activeDeck = UserData.OwnUser.GetActiveDeck();
                if (activeDeck != null)
                {
                    foreach (var rider in activeDeck.Riders)
                    {
                        if (rider != null)
                        {
                            if (rider.unit != null)
                            {
                                currentUnits.Add(rider.unit);
                            }

                        }
                    }
                }
                comboInfoList = CardComboUIController.CardComboInfomation.CreateCardComboInfomationsByUnits(currentUnits);
            }

            foreach (var comboId in comboIds)
            {                
                App.Model.Combo combo = App.Data.Combo.GetByKey(comboId);
                List<App.Model.ComboMember> comboMembers = App.Data.ComboMember.GetByKey(comboId);
                // Find returns null when no info has this id, and that null goes into the detail
                // data.
                CardComboUIController.CardComboInfomation info = comboInfoList.Find(x => x.ComboId == comboId);
                ComboDetailData comboDetailData = new ComboDetailData(combo, comboMembers, info);

                GameObject instancedObj = GameObject.Instantiate(prefabComboDetailNode.gameObject);
                // Passing false keeps the prefab's local layout instead of its world position
                // under the viewport.
                instancedObj.transform.SetParent(listViewport.transform, false);
                ComboDetailNode detailNode = instancedObj.GetComponent<ComboDetailNode>();
                detailNode.SetData(comboDetailData);
                detailNodes.Add(detailNode);
            }
        }

        public override void Destroy()
        {
            prefabComboDetailNode = null;
            listViewport = null;
            if (detailNodes != null)
            {
                foreach (var node in detailNodes)
                {
                    // Each node is released before the list reference is dropped.
                    node.Release();
                }
                detailNodes = null;
            }
            base.OnFinishHide();
        }
    }
}

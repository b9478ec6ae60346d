/*
 * Draws a row of emblem slot nodes. The emblems come either from a rider's equipped emblems or
 * from an Equip's temporary list, paired with the unit's slot categories. The node, category and
 * emblem lists must have the same length and are matched by index; otherwise a warning is logged
 * and the nodes are left unchanged. Awake first sets every node to empty.
 */
using System.Collections.Generic;
using App.Model;
using static App.Model.Emblem;
using UnityEngine;

namespace UI.Parts.Unit.Common
{
    public class EmblemSlotList : MonoBehaviour
    {
        //  Variable
        [SerializeField] private List<EmblemSlotNode> nodes;

        // Life cycle
        private void Awake()
        {
            if (nodes == null || nodes.Count == 0) return;
            foreach (var node in nodes)
            {
                node.SetEmpty();
            }
        }

        // === Public methods ===
        public void UpdateView(UserRider unit)
        {
            UpdateView(unit.GetEmblems(), unit.unit.GetEmblemSlotCategories());
        }

        public void UpdateView(App.Model.UnitUpdate.Equip equip)
        {
            // This overload uses the temporary emblem list and reads the base unit's categories,
            // so the Equip must have a base unit.
            UpdateView(equip.GetTmpEmblemList(), equip.GetBase().unit.GetEmblemSlotCategories());
        }

        public void UpdateView(List<UserEmblem> emblems, List<Category> slotCategories)
        {
            if (nodes == null || nodes.Count == 0) return;
            // Every list must match: for example, 3 nodes, 3 categories and 2 emblems only log a
            // warning.
            if (nodes.Count != slotCategories.Count ||
                slotCategories.Count != emblems.Count)
            {
                Debug.LogWarningFormat(
                    "list num mismatch! node num = {0} slot num = {1} emblem num = {2}",
                    nodes.Count, slotCategories.Count, emblems.Count);
                return;
            }

            for (var i = 0; i < nodes.Count; i++)
            {
                // 初期状態で追加スロットをスロットを付けられないようにしておく
                if (slotCategories[i] == Category.None)
                {
                    // A slot whose category is None is disabled, even if an emblem sits at the
                    // same index.
                    nodes[i].SetDisable();
                    continue;
                }

                // A null entry in the emblem list means the slot is open.
                if (emblems[i] != null)
                {
                    nodes[i].SetEmblem(emblems[i].Emblem);
                }
                else
                {
                    nodes[i].SetEmpty();
                }
            }
        }
    }
}

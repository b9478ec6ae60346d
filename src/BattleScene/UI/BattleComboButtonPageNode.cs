/*
 * Builds one page of combo buttons. Initialize pins the content root to the right edge for page 0
 * and to the left edge for any other page. AddButton creates up to five button nodes under that
 * root and hands each node the page's click handlers. SetData refreshes one node by its combo id,
 * and Release detaches the handlers and empties the node list. CanAddButton reports whether
 * another node still fits.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UI.Module.Common;
using UI.Parts;
using BattleScene.Logic;

namespace BattleScene.UI
{
    public class BattleComboButtonPageNode : MonoBehaviour
    {
        private readonly static Vector2 LeftAlignedVec = new Vector2(0f, 0.5f);
        private readonly static Vector2 RightAlignedVec = new Vector2(1f, 0.5f);
        /// <summary>
        /// Capacity of one page: CanAddButton turns false at five nodes, and AddButton then refuses
        /// the sixth.
        /// </summary>
        private const int MaxNodeCount = 5;

        [SerializeField]
        private GameObject comboButtonNodePrefab;
        [SerializeField]
        private Transform contentRoot;

        // 荳｡蛛ｴ蟷ｳ遲峨Α繧ｧ縺ｮ螟墓峩縺悟ｰ頑擂逧・↓蜈･縺｣縺溷挨縺句炎髯､蛯呵・ｿｽ讌ｭ
        private List<BattleComboButtonNode> nodeList = new List<BattleComboButtonNode>();

        public event Action<int> OnClickBattleComboButton;

        public void Initialize(int pageIndex)
        {
            Vector2 align;
            // Page 0 uses (1, 0.5) and every other page uses (0, 0.5); for example, pageIndex 2
            // anchors the content at the middle of the left edge.
            if(pageIndex == 0)
            {
                align = RightAlignedVec;
            }
            else
            {
                align = LeftAlignedVec;
            }

            RectTransform rectTransform = contentRoot.GetComponent<RectTransform>();
            // Anchor min, anchor max and pivot are set to one point and the anchored position to
            // zero, so the content's pivot sits exactly on that edge point.
            rectTransform.anchorMax = align;
            rectTransform.anchorMin = align;
            rectTransform.pivot = align;
            rectTransform.anchoredPosition = Vector2.zero;
        }

        public void Release()
        {
            foreach(var node in nodeList)
            {
                // Removes the page's current handler list from each node; this matches what
                // AddButton attached only while the page's subscribers are the same as they were
                // then.
                node.OnClickBattleComboButton -= OnClickBattleComboButton;
            }

            nodeList.Clear();
        }

        public bool CanAddButton()
        {
            return nodeList.Count < MaxNodeCount;
        }

        public void AddButton(CardComboUIController.CardComboInfomation comboInfo)
        {
            if (!CanAddButton())
            {
                Debug.LogErrorFormat("Can'd add combo button!");
                return;
            }

            GameObject comboButtonNodeObj = Instantiate(comboButtonNodePrefab);
            comboButtonNodeObj.transform.SetParent(contentRoot, false);
            var node = comboButtonNodeObj.GetComponent<BattleComboButtonNode>();
            node.SetData(comboInfo);
            // Delegates are immutable, so the node gets a snapshot of the handlers subscribed to
            // this page right now; handlers added to the page later never reach this node, so they
            // have to be subscribed before buttons are added.
            node.OnClickBattleComboButton += OnClickBattleComboButton;

            nodeList.Add(node);
        }

        public void SetData(CardComboUIController.CardComboInfomation comboInfo)
        {
            // Only the first node with a matching combo id is updated; an id with no node on this
            // page is ignored, so the same info can be offered to every page.
            BattleComboButtonNode target = nodeList.Find( node => node.GetComboId() == comboInfo.ComboId);
            if(target != null)
            {
                target.SetData(comboInfo);
            }
        }
    }
}

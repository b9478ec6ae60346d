/*
 * Shows a list of item ids in a fixed set of nodes. Node i is visible only when id i is positive.
 * When no positive id exists, the "nothing" text is shown.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.QuestSelect
{
    public class CollectionItems : MonoBehaviour
    {
        [SerializeField]
        private Text nothingText;
        [SerializeField]
        private List<GameObject> nodeList = new List<GameObject>();

        public void UpdateView(List<int> itemIds)
        {
            bool isExistsItem = false;
            for (int i = 0; i < nodeList.Count; i++)
            {
                var listNode = nodeList[i].GetComponent<CollectionItemListNode>();
                // With ids [3, 0] and three nodes, node 0 is shown, node 1 is updated but hidden,
                // and node 2 is hidden and not updated.
                nodeList[i].SetActive(i < itemIds.Count && itemIds[i] > 0);
                if (i < itemIds.Count)
                {
                    listNode.UpdateNode(itemIds[i]);
                    isExistsItem |= itemIds[i] > 0;
                }
            }
            nothingText.gameObject.SetActive(!isExistsItem);
        }
    }
}

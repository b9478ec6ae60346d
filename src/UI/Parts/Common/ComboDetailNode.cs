/*
 * Fills a combo detail panel with skill texts, one instantiated member row per member under a
 * collapsible root, and the combo icon when info exists. OnClickExtensionButton toggles the root;
 * Release tears down the rows and then this object.
 */
using System.Collections.Generic;
using UI.Module.Common;
using UI.Module.Rider.Common;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Parts.Common
{
    public class ComboDetailNode : MonoBehaviour
    {
        [SerializeField]
        GameObject collapseRoot;
        [SerializeField]
        ComboDetailMemberNode prefabComboMember;
        [SerializeField]
        Text skillName;
        [SerializeField]
        Text skillDescription;
        [SerializeField]
        CardComboIcon comboIcon;

        List<ComboDetailMemberNode> memberNodes = new List<ComboDetailMemberNode>();

        public void SetData( ComboDetailData data )
        {
            skillName.text = data.skillName;
            skillDescription.text = data.skillDescription;

            // Rows are appended, not replaced, so a second SetData adds a second set; hasMember
            // and memberName are read at the same index.
            for( var i = 0; i < data.memberCount; ++i )
            {
                var gameObj = Instantiate( prefabComboMember.gameObject ) as GameObject;
                // Passing false keeps the prefab's local layout values instead of preserving its
                // world position.
                gameObj.transform.SetParent( collapseRoot.transform, false );

                var memberNode = gameObj.GetComponent<ComboDetailMemberNode>();
                memberNode.SetData( data.hasMember[i], data.memberName[i] );
                memberNodes.Add( memberNode );
            }

            if (data.comboinfo != null)
            {
                this.comboIcon.SetData(data.comboinfo);
            }
        }

        public void OnClickExtensionButton()
        {
            collapseRoot.SetActive( !collapseRoot.activeSelf );
        }

        public void Release()
        {
            // No method may be called after Release, since it nulls the fields that SetData and
            // OnClickExtensionButton use.
            collapseRoot = null;
            prefabComboMember = null;
            skillDescription = null;
            skillName  = null;
            if (memberNodes != null)
            {
                foreach (var node in memberNodes)
                {
                    node.Release();
                }
                memberNodes = null;
            }
            Destroy(this.gameObject);
        }
    }
}

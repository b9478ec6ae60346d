/*
 * One combo member row: shows the owned image only when hasUnit is true and writes the member
 * name; Release clears both references and destroys the row.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Parts.Common
{
    public class ComboDetailMemberNode : MonoBehaviour
    {
        [SerializeField]
        Image imageHave;
        [SerializeField]
        Text memberName;

        public void SetData( bool hasUnit, string memberName )
        {
            imageHave.gameObject.SetActive( hasUnit );
            this.memberName.text = memberName;
        }

        public void Release()
        {
            imageHave = null;
            memberName = null;

            Destroy(this.gameObject);
        }
    }
}

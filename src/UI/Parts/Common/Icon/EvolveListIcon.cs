/*
 * List icon with a mask overlay, hidden on init and toggled by SetMask, and a level text drawn
 * white when canEvolve is true and red otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using App;
using App.Model;
using Icon = UI.Parts.Common.Icon;

namespace UI.Parts.Common.Icon
{
    public class EvolveListIcon : ListIconBase
    {
        [SerializeField]
        GameObject mask = null;

        protected override void InitIcon()
        {
            base.InitIcon();
            this.mask.SetActive( false );
        }
        
        public void SetMask(bool isVisible)
        {
            this.mask.SetActive(isVisible);
        }

        public void UpdateLevelTextColor(bool canEvolve)
        {
            levelText.color = ( canEvolve ) ? Color.white : Color.red;
        }
    }
}

// Unity UI stand-in (UnityEngine.UI): layout and mask components (LayoutElement, the layout
// groups, RectMask2D). They keep their settings; nothing lays out, clips or draws here.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        [SerializeField] private float m_PreferredHeight = -1;

        public virtual float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class RectMask2D : UIBehaviour
    {
    }
}

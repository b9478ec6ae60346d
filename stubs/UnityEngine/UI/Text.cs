// Unity UI stand-in (UnityEngine.UI): Text. It keeps its string and font settings; with no font
// rasteriser here, its preferred size is measured in em units of fontSize (a full-width character
// one em, any other half an em; one line is fontSize * lineSpacing high).
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private int m_FontSize = 14;
        [SerializeField] private TextAnchor m_Alignment = TextAnchor.UpperLeft;
        [SerializeField] private float m_LineSpacing = 1f;

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = string.IsNullOrEmpty(value) ? string.Empty : value; }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            set { m_FontSize = value; }
        }

        public TextAnchor alignment
        {
            get { return m_Alignment; }
            set { m_Alignment = value; }
        }

        public virtual float preferredWidth
        {
            get
            {
                float widest = 0f;
                foreach (var line in m_Text.Split('\n'))
                {
                    float width = 0f;
                    foreach (char c in line)
                        width += IsFullWidth(c) ? m_FontSize : m_FontSize * 0.5f;
                    if (width > widest)
                        widest = width;
                }
                return widest;
            }
        }

        public virtual float preferredHeight
        {
            get
            {
                if (m_Text.Length == 0)
                    return 0f;
                int lines = m_Text.Split('\n').Length;
                return lines * m_FontSize * m_LineSpacing;
            }
        }

        private static bool IsFullWidth(char c)
        {
            return (c >= '\u1100' && c <= '\u115F') || (c >= '\u2E80' && c <= '\uA4CF')
                || (c >= '\uAC00' && c <= '\uD7A3') || (c >= '\uF900' && c <= '\uFAFF')
                || (c >= '\uFE30' && c <= '\uFE4F') || (c >= '\uFF00' && c <= '\uFF60')
                || (c >= '\uFFE0' && c <= '\uFFE6');
        }
    }
}

/*
 * Input field that records whether the on-screen keyboard was closed with done rather than
 * cancelled. It checks this before the base class handles updates, deselection and disabling.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CustomInputField : InputField
{
    public bool isSelectDone { get; protected set; }

    /// <summary>
    /// Clears the flag, which is otherwise set only while a keyboard object exists.
    /// </summary>
    public void Initialize()
    {
        isSelectDone = false;
    }

    private void CheckSelectDone()
    {
        if (m_Keyboard != null)
        {
            isSelectDone = m_Keyboard.done && !m_Keyboard.wasCanceled;
        }
    }

    protected override void OnDisable()
    {
        CheckSelectDone();

        base.OnDisable();
    }

    public override void OnUpdateSelected(BaseEventData eventData)
    {
        CheckSelectDone();

        base.OnUpdateSelected(eventData);
    }

    public override void OnDeselect(BaseEventData eventData)
    {
        CheckSelectDone();

        base.OnDeselect(eventData);
    }
}

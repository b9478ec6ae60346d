// Unity UI stand-in (UnityEngine.EventSystems): EventSystem, holding the current selection and
// sending select/deselect/update-selected events to the selected object's handlers.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> m_EventSystems = new List<EventSystem>();

        // The first enabled event system, as in Unity; setting it moves that one to the front.
        public static EventSystem current
        {
            get { return m_EventSystems.Count > 0 ? m_EventSystems[0] : null; }
            set
            {
                int index = m_EventSystems.IndexOf(value);
                if (index >= 0)
                {
                    m_EventSystems.RemoveAt(index);
                    m_EventSystems.Insert(0, value);
                }
            }
        }

        private GameObject m_CurrentSelected;
        private bool m_SelectionGuard;

        public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
                return;
            }

            m_SelectionGuard = true;
            if (selected == m_CurrentSelected)
            {
                m_SelectionGuard = false;
                return;
            }

            Send<IDeselectHandler>(m_CurrentSelected, h => h.OnDeselect(pointer));
            m_CurrentSelected = selected;
            Send<ISelectHandler>(m_CurrentSelected, h => h.OnSelect(pointer));
            m_SelectionGuard = false;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            m_EventSystems.Add(this);
        }

        protected override void OnDisable()
        {
            m_EventSystems.Remove(this);
            base.OnDisable();
        }

        // Unity's input module sends the update-selected event to the selection each frame.
        protected virtual void Update()
        {
            if (current != this || m_CurrentSelected == null)
                return;
            var data = new BaseEventData(this);
            Send<IUpdateSelectedHandler>(m_CurrentSelected, h => h.OnUpdateSelected(data));
        }

        // Like ExecuteEvents.Execute: every component of the object that implements the handler
        // and is active and enabled receives the event.
        private static void Send<T>(GameObject target, System.Action<T> function) where T : class, IEventSystemHandler
        {
            if (target == null || !target.activeInHierarchy)
                return;
            foreach (var component in target.GetComponents<Component>())
            {
                var handler = component as T;
                if (handler == null)
                    continue;
                var behaviour = component as Behaviour;
                if (behaviour != null && !behaviour.isActiveAndEnabled)
                    continue;
                function(handler);
            }
        }
    }
}

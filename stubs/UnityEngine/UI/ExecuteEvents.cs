// Unity UI stand-in (UnityEngine.EventSystems): ExecuteEvents, which sends an event to the handlers
// on an object (Execute) or on the first object up its parents that has one (ExecuteHierarchy).
// Only active and enabled behaviours receive events; a handler's exception is reported to the frame
// loop's list (EngineLoop.Exceptions) and the other handlers still run, as Unity logs it and goes on.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        private static readonly EventFunction<IPointerDownHandler> s_PointerDownHandler = (handler, eventData) => handler.OnPointerDown((PointerEventData)eventData);
        private static readonly EventFunction<IPointerUpHandler> s_PointerUpHandler = (handler, eventData) => handler.OnPointerUp((PointerEventData)eventData);
        private static readonly EventFunction<IPointerClickHandler> s_PointerClickHandler = (handler, eventData) => handler.OnPointerClick((PointerEventData)eventData);
        private static readonly EventFunction<ISelectHandler> s_SelectHandler = (handler, eventData) => handler.OnSelect(eventData);
        private static readonly EventFunction<IDeselectHandler> s_DeselectHandler = (handler, eventData) => handler.OnDeselect(eventData);
        private static readonly EventFunction<IUpdateSelectedHandler> s_UpdateSelectedHandler = (handler, eventData) => handler.OnUpdateSelected(eventData);

        public static EventFunction<IPointerDownHandler> pointerDownHandler { get { return s_PointerDownHandler; } }
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get { return s_PointerUpHandler; } }
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get { return s_PointerClickHandler; } }
        public static EventFunction<ISelectHandler> selectHandler { get { return s_SelectHandler; } }
        public static EventFunction<IDeselectHandler> deselectHandler { get { return s_DeselectHandler; } }
        public static EventFunction<IUpdateSelectedHandler> updateSelectedHandler { get { return s_UpdateSelectedHandler; } }

        // The components of the object that take the event: those implementing T, behaviours only
        // while active and enabled.
        private static List<T> GetHandlers<T>(GameObject target) where T : class, IEventSystemHandler
        {
            var handlers = new List<T>();
            if (target == null || !target.activeInHierarchy)
                return handlers;
            foreach (var component in target.GetComponents<Component>())
            {
                var handler = component as T;
                if (handler == null)
                    continue;
                var behaviour = component as Behaviour;
                if (behaviour != null && !behaviour.isActiveAndEnabled)
                    continue;
                handlers.Add(handler);
            }
            return handlers;
        }

        // Every handler on target gets the event; true when there was one.
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : class, IEventSystemHandler
        {
            var handlers = GetHandlers<T>(target);
            foreach (var handler in handlers)
            {
                try { functor(handler, eventData); }
                catch (System.Exception e) { EngineLoop.Report(e); }
            }
            return handlers.Count > 0;
        }

        // The event goes to the first object from root up its parents that handles it; that object
        // is returned (null when none does).
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : class, IEventSystemHandler
        {
            for (var t = root == null ? null : root.transform; t != null; t = t.parent)
                if (Execute(t.gameObject, eventData, callbackFunction))
                    return t.gameObject;
            return null;
        }

        // The first object from root up its parents that would handle the event.
        public static GameObject GetEventHandler<T>(GameObject root) where T : class, IEventSystemHandler
        {
            for (var t = root == null ? null : root.transform; t != null; t = t.parent)
                if (GetHandlers<T>(t.gameObject).Count > 0)
                    return t.gameObject;
            return null;
        }
    }
}

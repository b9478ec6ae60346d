// Unity UI stand-in (UnityEngine.EventSystems): UIBehaviour, the base of the UI components.
// The engine stand-in's frame loop sends Awake/OnEnable/Start/OnDisable/OnDestroy as Unity does.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }
}

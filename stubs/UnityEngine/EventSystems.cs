// Stand-in for the Unity engine: UnityEngine.EventSystems (selection and the UI event handlers).
// Written from the calls in src/ and ../shared/design.md, not Unity's code.
using System;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public class EventSystem : UIBehaviour
    {
        // One selection for the process; it is kept only while its object is alive and in the scene.
        static GameObject selected;
        static EventSystem chosen;
        internal static bool selecting;

        public static EventSystem current
        {
            get => chosen && chosen.isActiveAndEnabled && Object.sceneObjects.Contains(chosen.gameObject) ? chosen
                : Object.sceneObjects.Where(g => !g.destroyed && g.activeInHierarchy)
                    .SelectMany(g => g.components.OfType<EventSystem>()).FirstOrDefault(e => e.isActiveAndEnabled);
            set => chosen = value;
        }

        internal static GameObject Selected => selected && Object.sceneObjects.Contains(selected) ? selected : null;

        public GameObject currentSelectedGameObject => Selected;

        // Deselect the old object, then select the new one, as Unity's EventSystem does.
        internal static void Select(GameObject selection, BaseEventData data)
        {
            if (selecting) { Debug.LogError("Attempting to select " + selection + " while already selecting an object."); return; }
            GameObject old = Selected;
            if (old == selection) { selected = selection; return; }
            data ??= new BaseEventData(current);
            selecting = true;
            try
            {
                Send<IDeselectHandler>(old, h => h.OnDeselect(data));
                selected = selection;
                Send<ISelectHandler>(selection, h => h.OnSelect(data));
            }
            finally { selecting = false; }
        }

        // Handlers on enabled components of an active object, exceptions logged as Unity does.
        internal static void Send<T>(GameObject go, Action<T> call)
        {
            if (!go || !go.activeInHierarchy) return;
            foreach (T handler in go.GetComponents<T>())
            {
                if (handler is Behaviour b && !b.isActiveAndEnabled) continue;
                try { call(handler); } catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}

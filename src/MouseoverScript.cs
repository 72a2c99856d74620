/*
 * Forwards UI events to two events set in the inspector. Selection and pointer entry both raise
 * mouseOver, and deselection and pointer exit both raise mouseLeave. As a result, keyboard or
 * controller navigation and mouse hover trigger the same responses.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;


public class MouseoverScript : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler,IPointerExitHandler
{
    [SerializeField] private UnityEvent mouseOver;
    [SerializeField] private UnityEvent mouseLeave;

    public void OnSelect(BaseEventData eventData)
    {
        mouseOver.Invoke();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        mouseOver.Invoke();
    }

    public void OnDeselect(BaseEventData eventData)
    {
        mouseLeave.Invoke();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        mouseLeave.Invoke();
    }
}

/*
 * Forwards drag events from the UI event system to the linked CreditsInstaller, so dragging the
 * credits area moves the scrolling credits.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CreditsDraghandler : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
{
    [SerializeField]
    private CreditsInstaller creditsInstaller;

    public void OnBeginDrag(PointerEventData eventData)
    {
        creditsInstaller.HandleOnBeginDrag();
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        creditsInstaller.HandleOnEndDrag();
    }

    public void OnDrag(PointerEventData eventData)
    {
        // Only the vertical part of the drag delta is passed on, so horizontal movement is
        // ignored.
        creditsInstaller.HandleOnDrag(eventData.delta.y);
    }
}

/*
 * Lets a UI missile icon follow the pointer while it is dragged, then puts it back where the drag
 * started.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace BrareLix
{
  namespace Controller
  {
    public class DragAndDropMissil : MonoBehaviour, IEndDragHandler, IDragHandler, IBeginDragHandler
    {
      public static GameObject itemDragged;
      public static string[] itemName;
      private Vector3 StartPosition;
      private Transform startParent;

      public void OnBeginDrag(PointerEventData eventData)
      {

        StartPosition = transform.position;
        // With raycast blocking off, drop targets under the dragged icon receive pointer events.
        // OnEndDrag turns it back on.
        GetComponent<CanvasGroup>().blocksRaycasts = false;

      }

      public void OnDrag(PointerEventData eventData)
      {
        transform.position = Input.mousePosition;
      }

      public void OnEndDrag(PointerEventData eventData)
      {
        GetComponent<CanvasGroup>().blocksRaycasts = true;
        transform.position = StartPosition;
      }
    }
  }
}

/*
 * Treats the slot's first child object as its item and returns null when there are no children;
 * OnDrop takes no action.
 */
using BrareLix.Model;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BrareLix.Controller
{
	public class Slot : MonoBehaviour, IDropHandler
	{
		private string tabSelected;

		#region IDropHandler implementation

		public void OnDrop(PointerEventData eventData)
		{

		}

		#endregion

		#region Properties

		public GameObject item {
			get {
				if (transform.childCount > 0) {
					return transform.GetChild(0).gameObject;
				}
				return null;
			}
		}
		#endregion

	}
}

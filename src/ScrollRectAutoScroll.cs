/*
 * Scrolls content toward the bottom at a steady rate until the user first drags it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class ScrollRectAutoScroll : MonoBehaviour, IBeginDragHandler{

	ScrollRect _scrollRect;
	bool autoscrolling = true;
	public float speed = 0.025f;
	
	
	void Start(){
		autoscrolling = true;
		_scrollRect = GetComponent<ScrollRect>();
	}
	
	public void OnBeginDrag(PointerEventData data){
		autoscrolling = false;
	}

	void Update(){
		if(autoscrolling)
			_scrollRect.verticalNormalizedPosition = Mathf.Max(_scrollRect.verticalNormalizedPosition - speed*Time.deltaTime, 0f);
	}
}

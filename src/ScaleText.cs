/*
 * Shrinks a button to the to scale while pressed, only if it is interactable, and restores the
 * from scale on release.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Button))]
public class ScaleText : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {

	Button _button = null;
	
	void Awake()
	{
		_button = GetComponent<Button>();
	}
	
	public Vector3 from = Vector3.one, to = Vector3.one * 0.9f;
	
	public void BtnScale(){
		GetComponent<RectTransform>().localScale = to;
	}
	
	public void BtnReScale(){
		GetComponent<RectTransform>().localScale = from;
	}
	
	public void OnPointerDown(PointerEventData eventData)
	{
		if (_button.interactable)
		{
			BtnScale();	
		}
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		// Restores the scale even if the button was not interactable on press.
		BtnReScale();	
	}
}

/*
 * Makes a button bounce on each click, using the Description field as a template applied to this
 * object.
 */
using BrareLix.Controller;
using BrareLix.Model;
using UnityEngine;
using UnityEngine.UI;

public class BounceAnimatorComponent : MonoBehaviour
{
	public Button CurrentButton;

	public BounceAnimation.BounceDescription Description;

	BounceAnimation _animator;

	public BounceAnimatorComponent()
	{
	}

	// Use this for initialization
	public void Start()
	{
		_animator = gameObject.AddComponent<BounceAnimation>();

		if (CurrentButton == null) {
			CurrentButton = GetComponent<Button>();
		}

		if (CurrentButton != null) {
			CurrentButton.onClick.AddListener(OnButtonPressed);
		}
	}

	private void OnButtonPressed()
	{
		// Stopping first restores the rest transform, so Create below captures it rather than a
		// mid-bounce pose.
		_animator.StopAnimation();

		_animator.AddAnimation(Description.Create(this.gameObject));

		_animator.StartAnimation();
	}
}

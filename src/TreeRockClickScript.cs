/*
 * Popup for the tree or rock entity read from KaboomScene.Context on enable. The shovel button
 * closes the popup, puts that entity back into the context and opens the TreeRockClickConfirmation
 * screen.
 */
using UnityEngine;
using BrareLix.Controller;
using BrareLix.Model;
using UnityEngine.UI;
using BrareLix.Lang;

public class TreeRockClickScript : MonoBehaviour {
	public Button shovelButton;

	PlayerEntity _playerEntity;
	void OnEnable()
	{
		SetEntity((PlayerEntity)KaboomScene.Context);
	}

	public void SetEntity(PlayerEntity pPlayerEntity)
	{
		// A null context leaves the previously stored entity in place.
		if(pPlayerEntity == null)
		{
			return;
		}
		_playerEntity = pPlayerEntity;
	}

	public void Close()
	{
		GetComponent<BaseScreenScript>().CloseScreen();
	}

	public void OnButtonShovel()
	{
		Close();
		KaboomScene.Context = _playerEntity;
		GameController.Instance.ScreenManager.Goto(ScreenManager.LayerName.SCREENS, "TreeRockClickConfirmation");
	}
}

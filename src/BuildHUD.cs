/*
 * Drives the build confirmation screen for the entity held in KaboomScene.Context. Enabling the
 * screen limits gestures to that entity, and accepting closes the screen and hands the entity to
 * the map view. Cancelling removes the entity. Closing this screen while a context is still set
 * validates the purchase and lifts the gesture limit.
 */
using BrareLix.Controller;
using BrareLix.Model;
using UnityEngine;
using BrareLix.Core;

public class BuildHUD : MonoBehaviour
{
	GameController _gc;

	private GestureListener _gestureComponent;

	#region MonoBehaviour
	private void Start()
	{
		_gc = GameController.Instance;
		_gc.ScreenManager.OnScreenClosed += OnClosed;
	}

	private void OnEnable()
	{
		Debug.ClearDeveloperConsole();

		PlayerEntity buildingEntity = (PlayerEntity)KaboomScene.Context;
		if (buildingEntity == null) {
			Debug.LogError("[BuildHUD.cs:OnEnable] Unable to get context entity");
			return;
		}

		if (_gestureComponent == null) {
			_gestureComponent = FindObjectOfType<GestureListener>();
		}

		_gestureComponent.AllowInteractionOnlyOn(buildingEntity);
	}
	#endregion MonoBehaviour

	#region methods
	/// <summary>
	/// Called when [closed].
	/// </summary>
	/// <param name="pScene">P scene.</param>
	private void OnClosed(BaseScreenScript pScene)
	{
		// OnScreenClosed reports every screen, so this handler filters for this one; a null
		// Context, as left by OnCancelBuild, skips validation.
		if (KaboomScene.Context != null && pScene == GetComponent<BaseScreenScript>()) {
			_gc.MapController.ValidateEntityPurchase(TimeProvider.GetServersNow().Ticks);

			_gestureComponent.AllowInteractionOnlyOn(null);
		}
	}

	/// <summary>
	/// Called when [accept build].
	/// </summary>
	public void OnAcceptBuild()
	{
		gameObject.GetComponent<BaseScreenScript>().CloseScreen();

		MapView.Instance.OnBuildingClick((PlayerEntity)KaboomScene.Context);
	}

	/// <summary>
	/// Called when [cancel build].
	/// </summary>
	public void OnCancelBuild()
	{
		if (!KaboomScene.AutoCloseIsAuthorized) {
			return;
		}

		PlayerEntity entity = (PlayerEntity)KaboomScene.Context;
		// Cleared before closing so that OnClosed, which needs a non-null Context, does not
		// validate the cancelled entity.
		KaboomScene.Context = null;

		EntityDefinitionModel entityDefinition = _gc.EntityDefinitionController.GetGameDefinition(entity.GetId());
		_gc.MapController.RemoveEntity(entity, entityDefinition, true);
		MapView.Instance.RemoveEntity(entity);

		_gestureComponent.AllowInteractionOnlyOn(null);

		gameObject.GetComponent<BaseScreenScript>().CloseScreen();
	}
	#endregion methods
}

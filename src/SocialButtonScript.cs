/*
 * Drives one connect/disconnect button for a social platform, targeting either the main or the OS
 * social controller. OnEnable picks the button state from whether the targeted controller matches
 * Plateform and is authenticated. Connecting builds a new controller, signs in and waits for its
 * events; on success it replaces the game's controller, links the account and raises OnConnected,
 * while a later link failure offers to save the connection and reload. Disconnecting unlinks,
 * signs out and disposes the controller, then installs a default main controller or clears the OS
 * one.
 */
using UnityEngine;
using UnityEngine.UI;
using BrareLix.Controller;
using BrareLix.Lang;
using System;

public class SocialButtonScript : MonoBehaviour
{
	public string Plateform;
	public bool IsMainPlateform;

	public Button FbButton;
	public GameObject FbButtonConnect;
	public GameObject FbButtonDisconnect;

	/// <summary>
	/// Explicit accessors expose only subscription; the delegate stays private and is raised after
	/// a successful sign-in.
	/// </summary>
	public event Action OnConnected
	{
		add { _onConnected_Internal += value; }
		remove { _onConnected_Internal -= value; }
	}

	private Action _onConnected_Internal;

	private BaseSocialController _newSocialController;
	private BaseSocialController _targetedController;

	private void OnEnable()
	{
		_targetedController = IsMainPlateform ? Singleton<GameController>.Instance.MainSocialController : Singleton<GameController>.Instance.OSSocialController;

		if (_targetedController != null && _targetedController.GetPlateformName() == Plateform && _targetedController.IsAuthenticated())
		{
			setButtonToDisconnect();
		}
		else
		{
			setButtonToConnect();
		}
	}

	private void setButtonToConnect()
	{
		// Run-time listeners are cleared first so switching state does not stack handlers on one
		// click.
		FbButton.onClick.RemoveAllListeners();
		FbButton.onClick.AddListener(onPressedConnectToFacebook);
		FbButtonConnect.SetActive(true);
		FbButtonDisconnect.SetActive(false);
	}

	private void setButtonToDisconnect()
	{
		FbButton.onClick.RemoveAllListeners();
		FbButton.onClick.AddListener(onPressedDisconnectFromFacebook);
		FbButtonConnect.gameObject.SetActive(false);
		FbButtonDisconnect.gameObject.SetActive(true);
	}

	private void onPressedConnectToFacebook()
	{
		_newSocialController = BaseSocialController.BuildController(Plateform);
		// Handlers are attached before SignIn so a result raised during that call is still caught.
		_newSocialController.OnAuthenticationSucceed += onAuthenticationSucceed;
		_newSocialController.OnFailed += onAuthenticationFailed;
		_newSocialController.SignIn();
	}

	private void onAuthenticationSucceed()
	{
		_newSocialController.OnAuthenticationSucceed -= onAuthenticationSucceed;
		// Both sign-in handlers are detached, so from here OnFailed reaches only the link-failure
		// handler added below.
		_newSocialController.OnFailed -= onAuthenticationFailed;

		if (IsMainPlateform)
		{
			Singleton<GameController>.Instance.ReplaceMainSocialController(_newSocialController);
			// As the main connection method, the controller also enables game friends loading.
			_newSocialController.UseAsMainConnectionMethod().EnableGameFriendsLoading();
		}
		else
		{
			Singleton<GameController>.Instance.ReplaceOSSocialController(_newSocialController);
		}

		_targetedController = _newSocialController;
		_newSocialController.LinkCurrentAccount();
		_newSocialController.OnFailed += onLinkAccountFailed;
		setButtonToDisconnect();

		if (_onConnected_Internal != null)
		{
			_onConnected_Internal();
		}
	}

	private void onLinkAccountFailed()
	{
		_newSocialController.OnFailed -= onLinkAccountFailed;

		// Choosing yes saves this connection to player prefs and reloads the game; choosing no
		// leaves the controller installed while the button reverts to connect.
		Singleton<GameController>.Instance.ScreenManager.ShowYesNoDialog(
			LocalizationManager.ToLocalized("$fail_link_account_title"),
			LocalizationManager.ToLocalized("$fail_link_account_desc"),
			() =>
			{
				_newSocialController.SaveConnectionInPlayerPrefs();
				GameController.Reload();
			},
			null);

		setButtonToConnect();
	}

	private void onAuthenticationFailed()
	{
		_newSocialController.OnAuthenticationSucceed -= onAuthenticationSucceed;
		_newSocialController.OnFailed -= onAuthenticationFailed;
		// On failure the unused controller is disposed and dropped, and the button stays in its
		// connect state.
		_newSocialController.Dispose();
		_newSocialController = null;
	}

	private void onPressedDisconnectFromFacebook()
	{
		if (IsMainPlateform)
		{
			// Stored connection prefs are reset only for the main platform.
			BaseSocialController.ResetPlayerPrefs();
		}

		_targetedController.UnlinkAccount();
		_targetedController.SignOut();
		_targetedController.Dispose();

		if (IsMainPlateform)
		{
			// After disconnecting, the main slot gets a "default" controller that is built, signed
			// in and installed in place of the old one.
			_newSocialController = BaseSocialController.BuildController("default").EnableGameFriendsLoading().UseAsMainConnectionMethod().SignIn();
			Singleton<GameController>.Instance.ReplaceMainSocialController(_newSocialController);
		}
		else
		{
			Singleton<GameController>.Instance.ReplaceOSSocialController(null);
		}

		setButtonToConnect();
	}
}

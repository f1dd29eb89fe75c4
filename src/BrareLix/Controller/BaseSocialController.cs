/*
 * Builds a platform-specific social login controller and tracks its setup as a bitmask of required
 * steps. Init stores the shared logger, linker and friend fetcher. BuildController picks a
 * subclass by name and hooks its handlers onto the logger and linker events. The fluent Enable*
 * calls add required steps and subscribe handlers, so they must run before SignIn, because SignIn
 * can report success synchronously. Each completion handler unsubscribes itself and calls
 * checkStep, which sets IsInitialized once every required flag is present. Friends is a static
 * dictionary that all controllers share.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;
using System.Linq;
using BrareLix.Model;
using System;
using BrareLix.Error;
using BrareLix.Core;

namespace BrareLix.Controller
{
	public abstract class BaseSocialController : InitializationControllerListener
	{
		/// <summary>
		/// PlayerPrefs key that holds the platform name of the last successful login or link when
		/// UseAsMainConnectionMethod was called. Login failure deletes it.
		/// </summary>
		public const string PLATEFORM_NAME_KEY = "hasLinkedAccount";

		/// <summary>
		/// Flags combine by bitwise OR: checkStep ORs completed steps into one value, and the
		/// Enable* methods OR required steps into another.
		/// </summary>
		[System.Flags]
		protected enum StepToInitializeController
		{
			None = 0,
			AuthenticationDone = 1 << 0,
			PlayFabLoginDone = 1 << 1,
			PlateformFriendsLoaded = 1 << 2,
			PlayfabFriendsLoaded = 1 << 3
		}

		#region static methods

		protected static IAccountLogger AccountLogger { get; private set; }

		protected static IAccountLinker AccountLinker { get; private set; }

		protected static IFriendFetcher FriendFetcher { get; private set; }

		/// <summary>
		/// Must be called before BuildController. BuildController checks only the logger and the
		/// linker, but the friend-loading paths also dereference FriendFetcher.
		/// </summary>
		public static void Init(IAccountLogger pAccountLogger, IAccountLinker pAccountLinker, IFriendFetcher pFriendFetcher)
		{
			AccountLogger = pAccountLogger;
			AccountLinker = pAccountLinker;
			FriendFetcher = pFriendFetcher;
		}

		/// <summary>
		/// Convenience overload for one object that implements all three interfaces; it is stored
		/// in all three slots.
		/// </summary>
		public static void Init<T>(T pAccountHelper) where T : IAccountLogger, IAccountLinker, IFriendFetcher
		{
			Init(pAccountHelper, pAccountHelper, pAccountHelper);
		}

		/// <summary>
		/// A name other than "facebook", including null, falls to the default controller. Friends
		/// is created on the first build and then reused by every later controller.
		/// </summary>
		public static BaseSocialController BuildController(string pPlateformName)
		{
			if(AccountLogger == null || AccountLinker == null)
			{
				throw new BrarelixCustomException("[BaseSocialController] you must call BaseSocialController.Init first");
			}

			if(Friends == null)
			{
				Friends = new Dictionary<string, SocialFriend>();
			}
			BaseSocialController controller = null;
			switch (pPlateformName)
			{
				case "facebook":
					controller = new FacebookSocialController();
					break;
				case "default":
				default:
					controller = new DefaultSocialController();
					break;
			}

			// Subscribes the new instance's handlers to the shared logger and linker events.
			// Without this, login and link results would never reach it.
			controller.initializeCallbacks();

			return controller;
		}

		#endregion

		#region properties

		public List<string> PlateformFriendIds { get; protected set; }

		public static Dictionary<string, SocialFriend> Friends { get; private set; }
		/// <summary>
		/// Builds a new list from the current values on each read. Reading it before any
		/// BuildController call dereferences a null Friends.
		/// </summary>
		public static List<SocialFriend> FriendsList { get { return Friends.Values.ToList<SocialFriend>(); } }

		#endregion

		/// <summary>
		/// Authentication is required from the start. The Enable* methods add further required
		/// steps.
		/// </summary>
		private StepToInitializeController _stepToFinishForControllerInitialization = StepToInitializeController.AuthenticationDone;

		#region events

		/// <summary>
		/// The public events wrap protected delegate fields, so subclasses and the handlers below
		/// can invoke them directly.
		/// </summary>
		public event Action OnFailed
		{
			add
			{
				OnFailed_Internal += value;
			}
			remove
			{
				OnFailed_Internal -= value;
			}
		}

		public event Action OnFriendListFilled
		{
			add
			{
				onFriendListFilled_Internal += value;
			}
			remove
			{
				onFriendListFilled_Internal -= value;
			}
		}

		public event Action OnAuthenticationSucceed
		{
			add
			{
				OnAuthenticationSucceed_Internal += value;
			}
			remove
			{
				OnAuthenticationSucceed_Internal -= value;
			}
		}

		#endregion

		protected BaseSocialController()
		{
		}

		#region public methods

		/// <summary>
		/// Makes the game-backend login a required step and starts it once platform authentication
		/// succeeds.
		/// </summary>
		public BaseSocialController EnableAutoLogin()
		{
			_stepToFinishForControllerInitialization |= StepToInitializeController.PlayFabLoginDone;
			OnAuthenticationSucceed += loginUsingSocial;
			return this;
		}

		/// <summary>
		/// Makes platform friends a required step and loads them once authentication succeeds.
		/// </summary>
		public virtual BaseSocialController EnableSocialFriendsLoading()
		{
			_stepToFinishForControllerInitialization |= StepToInitializeController.PlateformFriendsLoaded;
			OnAuthenticationSucceed += plateformFriendLoading_Callback;
			return this;
		}

		/// <summary>
		/// Game friends are fetched after the backend login succeeds, not after platform
		/// authentication.
		/// </summary>
		public BaseSocialController EnableGameFriendsLoading()
		{
			_stepToFinishForControllerInitialization |= StepToInitializeController.PlayfabFriendsLoaded;
			AccountLogger.OnGameLoginSucceed += LoadGameFriendList;
			return this;
		}

		/// <summary>
		/// Subscribes before issuing the request so that a result raised synchronously is still
		/// caught. Both handlers remove both subscriptions.
		/// </summary>
		protected virtual void plateformFriendLoading_Callback()
		{
			FriendFetcher.OnFriendsRequestSucceed += onFriendsLoaded;
			FriendFetcher.OnFriendsRequestFailed += onFriendsFailed;
			FriendFetcher.LoadFriends(GetPlateformName());
		}

		/// <summary>
		/// Swaps the failure handler, so a failed login starts account creation and linking instead
		/// of reporting failure.
		/// </summary>
		public BaseSocialController EnableAccountCreation()
		{
			AccountLogger.OnGameLoginFailed -= onLoginFailed;
			AccountLogger.OnGameLoginFailed += onLinkRequired;
			return this;
		}

		public BaseSocialController SetOnInitializedCallback(Action<InitializationControllerListener> onControllerInitialized)
		{
			OnInit += onControllerInitialized;

			return this;
		}

		/// <summary>
		/// On success the platform name is saved under PLATEFORM_NAME_KEY. Any OnFailed raise
		/// clears it.
		/// </summary>
		public BaseSocialController UseAsMainConnectionMethod()
		{
			_shouldSaveConnectionMethod = true;
			
			OnFailed += ResetPlayerPrefs;
			
			return this;
		}
		
		/// <summary>
		/// Links at once if already authenticated. Otherwise the link waits for the next
		/// authentication success, and linkAccount then detaches itself.
		/// </summary>
		public virtual BaseSocialController LinkCurrentAccount()
		{
			if(IsAuthenticated())
			{
				linkAccount();
			}
			else
			{
				OnAuthenticationSucceed += linkAccount;
			}

			return this;
		}

		/// <summary>
		/// When the Unity Social local user is already authenticated, onAuth runs synchronously
		/// inside this call.
		/// </summary>
		public virtual BaseSocialController SignIn()
		{
			Debug.LogFormat("[SocialController] {0} is signing in", GetPlateformName());

			if(!Social.localUser.authenticated)
			{
				Social.localUser.Authenticate(onAuth);
			}
			else
			{
                onAuth(true);
			}

			return this;
		}

		public virtual void SignOut( )
		{

		}

		public virtual void InviteFriends()
		{

		}

		/// <summary>
		/// Removes itself first, so a later game login does not reload the list. It queries the
		/// "default" source for game-side friends.
		/// </summary>
		public void LoadGameFriendList()
		{
			AccountLogger.OnGameLoginSucceed -= LoadGameFriendList;
			FriendFetcher.OnFriendsRequestSucceed += onPlayfabFriendLoaded;
			FriendFetcher.OnFriendsRequestFailed += onPlayfabFriendError;
			FriendFetcher.LoadFriends("default");
		}

		public abstract string GetPlateformName();

        public abstract bool IsAuthenticated();

		#endregion

		#region private methods

		/// <summary>
		/// Guarded per instance so repeated calls do not double-subscribe. Each handler removes
		/// itself after its first run.
		/// </summary>
		protected void initializeCallbacks()
		{
			if(!_areCallbacksSet)
			{
				AccountLogger.OnGameLoginSucceed += onLoginSucceed;
				AccountLogger.OnGameLoginSucceed += SaveConnectionInPlayerPrefs;
				AccountLogger.OnGameLoginFailed += onLoginFailed;

				AccountLinker.OnLinkSucceed += onLinkSuccess;
				AccountLinker.OnLinkSucceed += SaveConnectionInPlayerPrefs;
				AccountLinker.OnLinkFailed += onLinkFailed;

				_areCallbacksSet = true;
			}
		}

		/// <summary>
		/// Static, so it can be subscribed to OnFailed or called without an instance.
		/// </summary>
		public static void ResetPlayerPrefs()
		{
			PlayerPrefs.DeleteKey(PLATEFORM_NAME_KEY);
			PlayerPrefs.Save();
		}

		private bool _areCallbacksSet = false;
		private StepToInitializeController _currentStepsDone = StepToInitializeController.None;


		/// <summary>
		/// Reports failure through OnFailed and does not mark PlateformFriendsLoaded.
		/// </summary>
		private void onFriendsFailed()
		{
			FriendFetcher.OnFriendsRequestSucceed -= onFriendsLoaded;
			FriendFetcher.OnFriendsRequestFailed -= onFriendsFailed;
			if(OnFailed_Internal != null)
			{
				OnFailed_Internal();
			}
		}

		/// <summary>
		/// Records AuthenticationDone before notifying subscribers. For example, a default
		/// controller with no other required steps becomes initialized before the subscribers run.
		/// </summary>
		protected virtual void onAuth(bool pResult)
		{
			Debug.LogFormat("[SocialController] Authentication is {0}", pResult);
			if(pResult)
			{
				checkStep(StepToInitializeController.AuthenticationDone);
				if(OnAuthenticationSucceed_Internal != null)
				{
					OnAuthenticationSucceed_Internal();
				}
			}
			else if(OnFailed_Internal != null)
			{
				OnFailed_Internal();
			}
		}

		/// <summary>
		/// Takes the ids from Unity's Social.localUser.friends and asks the fetcher to convert them
		/// to game ids. The conversion callbacks then mark the step.
		/// </summary>
		protected void onFriendsLoaded()
		{
			FriendFetcher.OnFriendsRequestSucceed -= onFriendsLoaded;
			FriendFetcher.OnFriendsRequestFailed -= onFriendsFailed;
			if(FriendFetcher.FriendError == null)
			{
				var friendIds = Social.localUser.friends.Select((f) =>{return f.id;});

				FriendFetcher.OnConvertingIdsSucceed += convertFriendIdSuccess_callback;
				FriendFetcher.OnConvertingIdsFailed += convertFriendIdFail_callback;
				loadPlayfabIds(friendIds.ToList<string>());
			}
		}

        private bool _shouldSaveConnectionMethod = false;

		/// <summary>
		/// Conversion failure still marks the step, with an empty id list, so initialization is not
		/// held up.
		/// </summary>
		private void convertFriendIdFail_callback()
		{
			FriendFetcher.OnConvertingIdsSucceed -= convertFriendIdSuccess_callback;
			FriendFetcher.OnConvertingIdsFailed -= convertFriendIdFail_callback;

			PlateformFriendIds = new List<string>();
			checkStep(StepToInitializeController.PlateformFriendsLoaded);
		}

		private void convertFriendIdSuccess_callback()
		{
			FriendFetcher.OnConvertingIdsSucceed -= convertFriendIdSuccess_callback;
			FriendFetcher.OnConvertingIdsFailed -= convertFriendIdFail_callback;


			// The fetcher result is cast to a list of strings. Ids already in Friends are then
			// dropped, leaving platform friends who are not yet game friends. For example,
			// converted ["A","B"] with "A" in Friends leaves ["B"].
			PlateformFriendIds = (List<string>)FriendFetcher.FriendResult;
			PlateformFriendIds = PlateformFriendIds.FindAll((string id)=>{return !Friends.ContainsKey(id);});

			checkStep(StepToInitializeController.PlateformFriendsLoaded);
		}

		protected void loginUsingSocial()
		{
			Debug.LogFormat("[BaseSocialController] loginUsingSocial() where plateform is {0}", GetPlateformName());
			// _accessToken is whatever the subclass stored during authentication. It stays null
			// where none was set.
			AccountLogger.LogInWith(GetPlateformName(), shouldCreateAccount, _accessToken);
		}

		/// <summary>
		/// Detaches from both triggers that can call it, deferred authentication and login after
		/// account creation, so linking runs once per subscription.
		/// </summary>
		protected void linkAccount()
		{
			AccountLogger.OnGameLoginSucceed -= linkAccount;
			OnAuthenticationSucceed -= linkAccount;

			AccountLinker.LinkPlateform(GetPlateformName(), _accessToken);
		}

		public void UnlinkAccount()
		{
			AccountLinker.UnlinkPlateform(GetPlateformName());
		}

		protected void loadPlayfabIds(List<string> pSocialPlateformIds)
		{
			FriendFetcher.ConvertGameIds(pSocialPlateformIds, GetPlateformName());
		}

		/// <summary>
		/// Filled by subclasses during authentication and sent with login and link requests.
		/// </summary>
		protected string _accessToken;
		protected Action OnFailed_Internal;
		protected Action onFriendListFilled_Internal;
		protected Action OnAuthenticationSucceed_Internal;
		/// <summary>
		/// Passed to LogInWith. It is set to true by the default controller and by onLinkRequired.
		/// </summary>
		protected bool shouldCreateAccount;

		protected virtual void onLoginSucceed()
		{
			AccountLogger.OnGameLoginSucceed -= onLoginSucceed;
			Debug.Log("[SocialController] Login to playfab: SUCCESS");
			checkStep(StepToInitializeController.PlayFabLoginDone);
		}

		/// <summary>
		/// Removes itself from both login and link success, so only the first success writes the
		/// platform name.
		/// </summary>
		public void SaveConnectionInPlayerPrefs()
		{
			AccountLogger.OnGameLoginSucceed -= SaveConnectionInPlayerPrefs;
			AccountLinker.OnLinkSucceed -= SaveConnectionInPlayerPrefs;
            if (_shouldSaveConnectionMethod)
            {
                PlayerPrefs.SetString(PLATEFORM_NAME_KEY, GetPlateformName());
                PlayerPrefs.Save();
            }
		}

		protected virtual void onLoginFailed()
		{
			AccountLogger.OnGameLoginFailed -= onLoginFailed;
			// Clears any saved connection, so a failed login leaves no stored platform behind.
			PlayerPrefs.DeleteKey(PLATEFORM_NAME_KEY);
            PlayerPrefs.Save();
			if(OnFailed_Internal != null)
			{
				OnFailed_Internal();
			}
		}

		/// <summary>
		/// Also used for a missing result. A failed game-friend fetch still completes its step.
		/// </summary>
		private void onPlayfabFriendError()
		{
			FriendFetcher.OnFriendsRequestSucceed -= onPlayfabFriendLoaded;
			FriendFetcher.OnFriendsRequestFailed -= onPlayfabFriendError;
			checkStep(StepToInitializeController.PlayfabFriendsLoaded);
		}

		private void onPlayfabFriendLoaded()
		{
			PlayFab.ClientModels.GetFriendsListResult playfabFriendsResult = (PlayFab.ClientModels.GetFriendsListResult)FriendFetcher.FriendResult;
			if(playfabFriendsResult == null || playfabFriendsResult.Friends == null)
			{
				onPlayfabFriendError();
				return;
			}
			// Only adds ids that are not present, so entries already in the shared dictionary keep
			// their existing data.
			foreach(PlayFab.ClientModels.FriendInfo friend in playfabFriendsResult.Friends)
			{
				if (!Friends.ContainsKey(friend.FriendPlayFabId))
				{
					Friends.Add(
						friend.FriendPlayFabId,
						new SocialFriend()
						{
							id = friend.FriendPlayFabId,
							userName = friend.Username,
							state = UserState.Offline,
							facebookInfo = friend.FacebookInfo,
							image = null,
							isFriend = true
						}
					);
				}
			}
			FriendFetcher.OnFriendsRequestSucceed -= onPlayfabFriendLoaded;
			FriendFetcher.OnFriendsRequestFailed -= onPlayfabFriendError;
			// OnFriendListFilled fires before the step is checked, so listeners run before
			// IsInitialized can change.
			if(onFriendListFilled_Internal != null)
			{
				onFriendListFilled_Internal();
			}
			checkStep(StepToInitializeController.PlayfabFriendsLoaded);
		}

		/// <summary>
		/// Runs once on a failed platform login. It creates a "default" account with no token; on
		/// success linkAccount attaches this platform to it, and a second failure goes to
		/// onLoginFailed.
		/// </summary>
		protected void onLinkRequired()
		{
			AccountLogger.OnGameLoginFailed -= onLinkRequired;
			Debug.Log("[SocialController] onLinkRequired");
			shouldCreateAccount = true;
			AccountLogger.OnGameLoginSucceed += linkAccount;
			AccountLogger.OnGameLoginFailed += onLoginFailed;
			AccountLogger.LogInWith("default", shouldCreateAccount, null);
		}

		protected void onLinkSuccess()
		{
			AccountLinker.OnLinkSucceed -= onLinkSuccess;
			AccountLinker.OnLinkFailed -= onLinkFailed;
			Debug.Log("[SocialController] onLinkSuccess");
		}

		/// <summary>
		/// Link failure surfaces through OnFailed. Link success only unsubscribes and marks no
		/// step.
		/// </summary>
		protected virtual void onLinkFailed()
		{
			AccountLinker.OnLinkSucceed -= onLinkSuccess;
			AccountLinker.OnLinkFailed -= onLinkFailed;
			if(OnFailed_Internal != null)
			{
				OnFailed_Internal();
			}
		}

		/// <summary>
		/// Example: required is AuthenticationDone|PlayFabLoginDone. After onAuth the done value is
		/// AuthenticationDone, and the masked compare fails. After login both flags are set, so
		/// IsInitialized becomes true. Extra completed steps that are not required are ignored by
		/// the mask.
		/// </summary>
		protected void checkStep(StepToInitializeController pStepDone)
		{
			_currentStepsDone = _currentStepsDone | pStepDone;
			Debug.LogFormat("[BaseSocialController] step completed: {0}.\nAll required steps: {1}", _currentStepsDone.ToString(), _stepToFinishForControllerInitialization.ToString());
			if ((_currentStepsDone & _stepToFinishForControllerInitialization) == _stepToFinishForControllerInitialization)
			{
				IsInitialized = true;
			}
		}

		/// <summary>
		/// Drops all subscribers of the three public events before base disposal.
		/// </summary>
		public override void Dispose( )
		{
			OnFailed_Internal			=	null;
			OnAuthenticationSucceed_Internal	=	null;
			onFriendListFilled_Internal=null;
			
			base.Dispose();
		}

		#endregion
	}
}

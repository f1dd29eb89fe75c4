/*
 * Authenticates through the Facebook Unity SDK. SignIn initializes the SDK if needed, then reuses
 * an existing session or logs in with read permissions. AuthCallback stores the access token and
 * reports through onAuth.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Facebook.Unity;
using PlayFab;
using PlayFab.ClientModels;


namespace BrareLix.Controller
{
	public class FacebookSocialController : BaseSocialController
	{
		#region methods

		internal FacebookSocialController() : base()
		{

		}
		
		private void onFBInitialized()
		{
		   var permissions =  new List<string>()
		   {
		     "public_profile",
		     "email",
		     "user_friends"
		   };
			// An existing session goes to AuthCallback with a null result, which it treats as
			// success if a token is present.
			if(FB.IsLoggedIn)
			{
				AuthCallback(null);
			}
			else
			{
				FB.LogInWithReadPermissions(permissions, AuthCallback);
			}
		}
		
		public override BaseSocialController SignIn()
		{
			if(FB.IsInitialized)
			{
				onFBInitialized();
			}
			else
			{
				FB.Init(onFBInitialized, null);
			}
			return this;
		}

		public override void SignOut()
		{
			FB.LogOut();
		}

		/// <summary>
		/// Requires an initialized, logged-in SDK. It fetches the app link first and opens the
		/// mobile app invite only when that returns no error.
		/// </summary>
		public override void InviteFriends()
		{
			if( FB.IsInitialized && FB.IsLoggedIn )
			{
				FB.GetAppLink( (IAppLinkResult applink ) => {

					CustomDebug.LogFormat( "applink values::\napplink.Cancelled '{0}'\napplink.Error '{1}'\napplink.RawResult '{2}'\napplink.Ref '{3}'\napplink.TargetUrl '{4}'\napplink.Url '{5}'",
					                      applink.Cancelled,
					                      applink.Error,
					                      applink.RawResult,
					                      applink.Ref,
					                      applink.TargetUrl,
					                      applink.Url
					);
	                
	                if ( string.IsNullOrEmpty( applink.Error ) )
	                {
	                    FB.Mobile.AppInvite( new System.Uri( "https://fb.me/YOUR_APP_LINK_ID" ), new System.Uri( "https://cdn.example/res/app_icon.png" ), null );
					}
					else
					{
						CustomDebug.LogWarningFormat( "Can't get applink: {0}", applink.Error );
					}
	                
				} );
			}
			else
			{
				CustomDebug.LogWarning( "FB not ready" );
			}
		}
		
		private void AuthCallback(ILoginResult result)
		{
			Debug.LogFormat("[FacebookSocialController] authentication returned {0}", (result != null && !string.IsNullOrEmpty(result.Error) ? result.Error : "SUCCESS") );
			// A missing or empty token counts as failure, even when the result reports no error.
			if(AccessToken.CurrentAccessToken == null || string.IsNullOrEmpty(AccessToken.CurrentAccessToken.TokenString) )
			{
				onAuth(false);
				return;
			}
			// Success needs either a null result, meaning an existing session, or a result that is
			// neither cancelled nor in error. Otherwise the SDK session is logged out before
			// failure is reported.
			if(result == null || (!result.Cancelled && string.IsNullOrEmpty(result.Error)))
			{
				Debug.LogFormat("[FacebookSocialController] Access token is : {0}", AccessToken.CurrentAccessToken == null ? "NULL" : "<hidden>");
				_accessToken = AccessToken.CurrentAccessToken.TokenString;
				onAuth(true);
			}
			else
			{
				FB.LogOut();
				onAuth(false);
			}
		}
		#endregion

		#region implemented abstract members of SocialController

		public override string GetPlateformName()
		{
			return "facebook";
		}

		public override bool IsAuthenticated()
		{
			return FB.IsInitialized && FB.IsLoggedIn;
		}

		/// <summary>
		/// Replaces the fetcher-based flow with a Graph API call to the user's friends.
		/// </summary>
		protected override void plateformFriendLoading_Callback ()
		{
			FB.API("/me/friends", HttpMethod.GET, onFriendsLoaded);
		}

		/// <summary>
		/// Marks the step whatever the response holds. PlateformFriendIds is not filled on this
		/// path.
		/// </summary>
		private void onFriendsLoaded(IGraphResult result)
		{
			checkStep(StepToInitializeController.PlateformFriendsLoaded);
		}
		
		#endregion
	}
}

/*
 * Platform-free controller. SignIn reports success immediately, IsAuthenticated returns true,
 * logins request account creation, and platform friend loading adds no step.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using PlayFab.ClientModels;


namespace BrareLix.Controller
{
	public class DefaultSocialController : BaseSocialController
	{
		#region methods

		internal DefaultSocialController() : base()
		{
			shouldCreateAccount = true;
		}

		/// <summary>
		/// Overridden so the PlateformFriendsLoaded step is never required here.
		/// </summary>
		public override BaseSocialController EnableSocialFriendsLoading()
		{
			return this;
		}

		#endregion

		public override bool IsAuthenticated()
		{
			return true;
		}

		public override BaseSocialController SignIn()
		{
			onAuth(true);
			return this;
		}

		public override string GetPlateformName()
		{
			return "default";
		}
	}
}

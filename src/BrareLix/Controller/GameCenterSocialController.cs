/*
 * Game Center variant. The constructor starts Unity Social authentication at once, and onAuth
 * stores the local user id as the access token before the shared success handling runs.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;


namespace BrareLix.Controller
{
		#region methods

		public class GameCenterSocialController : BaseSocialController
		{
			internal GameCenterSocialController()
			{
				Social.localUser.Authenticate(onAuth);
			}
		#endregion

		#region implemented abstract members of SocialController

	
		protected override void onAuth(bool pResult)
		{
			_accessToken = Social.localUser.id;
			base.onAuth(pResult);
		}

		public override string GetPlateformName()
		{
			return "ios";
		}
		#endregion

		public override bool IsAuthenticated()
		{
			return Social.localUser.authenticated;
		}
	}
}

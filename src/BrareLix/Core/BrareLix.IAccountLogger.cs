/*
 * Contract for logging into the game through a platform, optionally creating an account; the
 * outcome is reported through events.
 */
using System;

namespace BrareLix.Core
{
	public interface IAccountLogger
	{
		object AccountError { get; }
		object AccountResult { get; }

		void LogInWith(string pPlateform, bool pAllowAccountCreation, string pAccessToken = null);

		event Action OnGameLoginSucceed;
		event Action OnGameLoginFailed;
	}
}

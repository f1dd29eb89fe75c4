/*
 * Contract for linking and unlinking a platform account with an optional access token; outcomes
 * arrive through events and untyped result and error properties.
 */
using System;

namespace BrareLix.Core
{
	public interface IAccountLinker
	{
		object LinkerError { get; }
		object LinkerResult { get; }

		void LinkPlateform(string pPlateform, string pAccessToken = null);
		void UnlinkPlateform(string pPlateform);

		event Action OnLinkSucceed;
		event Action OnUnlinkSucceed;
		event Action OnLinkFailed;
		event Action OnUnlinkFailed;
	}
}

/*
 * Contract for loading a platform's friend list and converting a list of ids from a platform; each
 * request reports success or failure through its own pair of events.
 */
using System;
using System.Collections.Generic;

namespace BrareLix.Core
{
	public interface IFriendFetcher
	{
		object FriendResult { get; }
		object FriendError { get; }

		void LoadFriends(string pPlateform);
		void ConvertGameIds(List<string> pListId, string pFromPlateform);

		event Action OnFriendsRequestSucceed;
		event Action OnFriendsRequestFailed;
		event Action OnConvertingIdsSucceed;
		event Action OnConvertingIdsFailed;
	}
}

/*
 * Serializable result carrying a friend's PlayFab id and a notification message.
 */
using System;

[Serializable]
public class CmdResultAddFriend
{
    public string FriendPlayFabId;
    public string NotificationMessage;
}

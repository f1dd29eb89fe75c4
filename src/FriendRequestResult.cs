/*
 * Serializable friend-request result: whether the players are now friends, plus error text.
 */
using UnityEngine;
using System;

[Serializable]
public class FriendRequestResult 
{
	public bool isNowFriend;
	public string Error;
}

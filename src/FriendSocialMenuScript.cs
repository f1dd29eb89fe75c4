/*
 * Friend menu subclass that adds nothing to FriendMenuScript's behaviour.
 */
using BrareLix.Lang;
using PlayFab;
using PlayFab.ClientModels;
using BrareLix.Controller;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Facebook.Unity;

public class FriendSocialMenuScript : FriendMenuScript
{
  
}

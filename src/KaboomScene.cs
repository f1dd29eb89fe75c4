/*
 * Holds static shared state: an upgradable Context and an AutoCloseIsAuthorized flag that starts
 * as true.
 */
using BrareLix.Model;

using UnityEngine;
using TouchScript.Gestures;
using BrareLix.Core;
using BrareLix.Controller;

public class KaboomScene
{
	public static IUpgradable Context { get; set; }
	public static bool AutoCloseIsAuthorized = true;
}

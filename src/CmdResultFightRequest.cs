/*
 * Serializable fight-request result: a success flag plus error text.
 */
using UnityEngine;
using System;

[Serializable]
public class CmdResultFightRequest
{
	public bool Success;
	public string Error;
}

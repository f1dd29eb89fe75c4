/*
 * Forwards a menu command string to CommandLineManager.ResolveCmd.
 */
using BrareLix.Core;
using UnityEngine;

public class GodMenuScript : MonoBehaviour
{
	
	public void ExecuteCommand(string pCommandToExecute)
	{
		CommandLineManager.ResolveCmd(pCommandToExecute);
	}
}

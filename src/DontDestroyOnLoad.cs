/*
 * Keeps one persistent object per game object name across scene loads. Awake registers the first
 * object under its name and destroys later ones while that entry is alive. Start marks the
 * survivor persistent, and Clean destroys every registered object and empties the registry.
 */
using UnityEngine;
using System.Collections.Generic;

public class DontDestroyOnLoad : MonoBehaviour
{
	private static Dictionary<string, DontDestroyOnLoad> _registeredItems;

    void Awake()
	{
		if (_registeredItems == null)
		{
			_registeredItems = new Dictionary<string, DontDestroyOnLoad>();
        }

		string _ObjetName = this.gameObject.name;
		
		if (_registeredItems.ContainsKey(_ObjetName))
		{
			// A destroyed Unity object compares equal to null, so the newcomer takes over a dead
			// entry.
			if (_registeredItems[_ObjetName] != null)
			{
				Destroy(this.gameObject);
			}
			else
			{
				_registeredItems[_ObjetName] = this;
			}
		}
		else
		{
			_registeredItems.Add(_ObjetName, this);
		}
	}

    void Start()
    {
        DontDestroyOnLoad(gameObject);
    }

	public static void Clean()
	{
		if (_registeredItems == null)
		{
			return;
		}

		foreach (DontDestroyOnLoad dontDestroyOnLoad in _registeredItems.Values)
		{
			Destroy(dontDestroyOnLoad.gameObject);
		}
		
		_registeredItems.Clear();
	}
}

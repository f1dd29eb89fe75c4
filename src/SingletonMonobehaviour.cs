/*
 * Generic base giving each subclass one static instance: reading Instance creates a new GameObject
 * with the component when none exists, Awake keeps the first instance and destroys the game object
 * of any later duplicate, and Free destroys the current one and clears the slot.
 */
using UnityEngine;

public abstract class SingletonMonoBehaviour<T> : MonoBehaviour where T : SingletonMonoBehaviour<T>
{
	protected static T instance;

	public static T Instance
	{
		get
		{
			if (instance == null)
			{
				Instantiate();
			}
			return instance;
		}
	}

	protected virtual void Awake()
	{
		if (instance == null)
		{
			// A component created by Instantiate or placed in a scene registers here; Instantiate
			// then assigns the same component again.
			instance = (T)this;
		}
		else if (instance != (T)this)
		{
			CustomDebug.LogWarningFormat("[SingletonMonobehaviour] Instance not null at initialization: there can be only one instance of {0} on the map -> Destroying", GetType().ToString());
			// The whole game object is destroyed, along with any other components on it.
			Destroy(gameObject);

			return;
		}
	}

	public static bool IsInstantiated
	{
		get
		{
			return instance != null;
		}
	}

	public static void Instantiate() {
		if (instance == null) {
			var t = typeof(T);
			GameObject obj = new GameObject(t.Name, t); 
			instance = obj.GetComponent<T>();
		}
	}

	public static void Free()
	{
		if (instance != null) {
			Destroy(instance.gameObject);
			// Cleared at once so the next Instance read builds a fresh object instead of returning
			// the one pending destruction.
			instance = null;
		}
	}
}

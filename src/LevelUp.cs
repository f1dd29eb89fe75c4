/*
 * Shows the level-up screen for 2.5 seconds, then returns to the default screen; the timer
 * restarts while the object stays active.
 */
using UnityEngine;

public class LevelUp : MonoBehaviour
{
	public Animator Anim;

	private float _time;

	// Use this for initialization
	void Start () 
	{

	}

	// Update is called once per frame
	void Update () 
	{
		_time += Time.deltaTime;

		if (_time > 2.5f)
		{
			BrareLix.Controller.Singleton<BrareLix.Controller.GameController>.Instance.ScreenManager.GotoScreen(string.Empty);
			_time = 0;
		}
	}
}

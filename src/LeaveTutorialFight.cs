/*
 * Leaves the tutorial fight. The exit button hides the arrow and bunker panel, shows the closing
 * doors, starts a network sync and waits for it; when the sync reports back, the handler
 * unsubscribes itself and loads the map scene, and Update copies that load's progress to the bar.
 */
using UnityEngine;
using UnityEngine.UI;
using BrareLix.Controller;
using BrareLix.Model;

public class LeaveTutorialFight : MonoBehaviour 
{
	private FightContext _fightContext;

	public GameObject Doors;
	public GameObject DoorsLeft;
	public GameObject Arrow;
	public Animator Anim;
	public Image ProgressBar;
	private AsyncOperation asyncOperation;

	// Use this for initialization
	void Start () 
	{
		_fightContext = SingletonMonoBehaviour<FightView>.Instance.Context;
		asyncOperation = null;
	}

	public void OnButtonExitFightPressed()
	{
		Arrow.SetActive (false);
		Doors.SetActive (true);

		Singleton<GameController>.Instance.NetworkController.Sync();
		SingletonMonoBehaviour<FightView>.Instance.BunkerPanel.SetActive(false);

		Anim.SetTrigger("ReadyToLoad");
		Anim.SetBool("IsWithText",false);
		Anim.SetBool("IsTuto",true);

		// The handler removes itself on its first call, so each press loads the map only once.
		Singleton<GameController>.Instance.NetworkController.OnSynch += SyncroDataPlayer;
	}

	// Update is called once per frame
	void Update () 
	{
		if ((asyncOperation != null) && ProgressBar != null)
		{
			ProgressBar.fillAmount = asyncOperation.progress;
		}
	}

	private void SyncroDataPlayer()
	{
		Singleton<GameController>.Instance.NetworkController.OnSynch -= SyncroDataPlayer;

		_fightContext.LoadMapScene(true);
		asyncOperation = _fightContext.LoadSceneOperation;
	}
}

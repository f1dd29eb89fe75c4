/// <summary>
/// Animator state hooks for the fight doors. Entering the state hides the whole main UI. Leaving it
/// returns to the default screen, restores the resources, user, build and attack panels,
/// deactivates the doors object and marks the tutorial door as open, touching each singleton only
/// when it exists.
/// </summary>
public class FightDoor : UnityEngine.StateMachineBehaviour
{
	public override void OnStateEnter(UnityEngine.Animator animator, UnityEngine.AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (SingletonMonoBehaviour<MainUIScript>.IsInstantiated)
		{
			SingletonMonoBehaviour<MainUIScript>.Instance.Display(UIMask.Nothing);
		}
	}

	public override void OnStateExit(UnityEngine.Animator animator, UnityEngine.AnimatorStateInfo stateInfo, int layerIndex)
	{
		BrareLix.Controller.Singleton<BrareLix.Controller.GameController>.Instance.ScreenManager.GotoScreen(string.Empty);
		
		if (SingletonMonoBehaviour<MainUIScript>.IsInstantiated)
		{
			SingletonMonoBehaviour<MainUIScript>.Instance.Display(UIMask.Resources | UIMask.User | UIMask.Build | UIMask.Attack);
		}
		
		animator.gameObject.SetActive(false);
		
		if (SingletonMonoBehaviour<TutorialManager>.IsInstantiated)
		{
			SingletonMonoBehaviour<TutorialManager>.Instance.IsDoorOpened = true;
		}
	}
}

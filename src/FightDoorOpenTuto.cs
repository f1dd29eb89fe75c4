/// <summary>
/// Tutorial variant of the door hooks: entering hides the main UI, and leaving only marks the
/// tutorial door as open, without changing screen, panels or the doors object.
/// </summary>
public class FightDoorOpenTuto : UnityEngine.StateMachineBehaviour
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
		if (SingletonMonoBehaviour<TutorialManager>.IsInstantiated)
		{
			SingletonMonoBehaviour<TutorialManager>.Instance.IsDoorOpened = true;
		}
	}
}

/// <summary>
/// Holds the doors closed while a scene loads. Entering marks the tutorial door as closed. Each
/// frame with no FightContext, both triggers fire at once; otherwise scene activation is allowed,
/// and ReadyToOpen fires once the load has finished.
/// </summary>
public class FightDoorsStay : UnityEngine.StateMachineBehaviour 
{
	public override void OnStateEnter(UnityEngine.Animator animator, UnityEngine.AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (SingletonMonoBehaviour<TutorialManager>.IsInstantiated)
		{
			SingletonMonoBehaviour<TutorialManager>.Instance.IsDoorOpened = false;
		}
	}

	public override void OnStateUpdate(UnityEngine.Animator animator, UnityEngine.AnimatorStateInfo stateInfo, int layerIndex)
	{
		FightContext context = UnityEngine.Object.FindObjectOfType<FightContext>();

		if (context == null)
		{
			animator.SetTrigger("ReadyToLoad");
			animator.SetTrigger("ReadyToOpen");
		}
		else if(context != null && context.LoadSceneOperation != null)
		{
			context.LoadSceneOperation.allowSceneActivation = true;

			if (context.LoadSceneOperation.isDone)
			{
				animator.SetTrigger("ReadyToOpen");
			}
		}
	}
}

/*
 * Opens the attack or defense arsenal edit screen when the matching arsenal's edit button is
 * clicked. Both handlers funnel into OnEditClicked, which picks the screen name from the flag and
 * logs a warning when the screen manager returns no screen.
 */
using UnityEngine;
using BrareLix.Lang;
using BrareLix.Controller;

public class ArsenalMenuScript : MonoBehaviour 
{
	public BoomizArsenalScript AttackArsenal;
	public BoomizArsenalScript DefenseArsenal;

	void Awake()
	{
		// Subscribed in Awake and removed in OnDestroy, so the handlers stay attached while this
		// object is disabled.
		AttackArsenal.OnArsenalEditButtonClicked += OnEditAttClicked;
		DefenseArsenal.OnArsenalEditButtonClicked += OnEditDefClicked;
    }

    private void OnDestroy()
    {
        AttackArsenal.OnArsenalEditButtonClicked -= OnEditAttClicked;
        DefenseArsenal.OnArsenalEditButtonClicked -= OnEditDefClicked;
    }

    private void OnEditAttClicked()
	{
		OnEditClicked(true);
	}

    private void OnEditDefClicked()
	{
		OnEditClicked(false);
	}

	private void OnEditClicked(bool pIsAttack)
	{
		string screenName = pIsAttack ? "ArsenalEditAttackMenu": "ArsenalEditDefenseMenu";
        BaseScreenScript screen = GameController.Instance.ScreenManager.Goto(ScreenManager.LayerName.SCREENS, screenName);
		if(screen == null)
		{
			CustomDebug.LogWarningFormat("[ArsenalMenuScript] Can't open {0} screen", screenName);
		}
	}
}

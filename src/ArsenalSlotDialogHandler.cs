/*
 * Shows a small dialog above an arsenal slot describing it, toggled by clicks. Start attaches the
 * handler to every BoomizArsenalScript below this object and creates one hidden dialog parented
 * here; OnDestroy detaches the same events. When an ArsenalEditMenuScript sits on this object,
 * only OnArsenalCadenasClicked opens the dialog, leaving cartouche clicks to that script;
 * otherwise missile and power cartouche clicks open it too.
 */
using BrareLix.Controller;
using BrareLix.Lang;
using BrareLix.Tools;
using UnityEngine;

public class ArsenalSlotDialogHandler : MonoBehaviour 
{
	DialogScript _slotDialog;
	GameObject _lastClickedSlot;

	void Start () 
	{
		// True when no ArsenalEditMenuScript is on this object.
		bool isMenuArsenal = this.GetComponent<ArsenalEditMenuScript>() == null ? true : false;

		BoomizArsenalScript[] arsenalScripts = GetComponentsInChildren<BoomizArsenalScript>();
		foreach(BoomizArsenalScript ia in arsenalScripts)
		{
			ia.OnArsenalCadenasClicked += onSlotClicked;

			if(isMenuArsenal == true)
			{
				ia.OnArsenalMissileCartoucheClicked += onSlotClicked;
				ia.OnArsenalPowerCartoucheClicked += onSlotClicked;
			}
		}


		_slotDialog = DialogScript.CreateDialogScript();
		_slotDialog.transform.SetParent(this.transform, false);
		_slotDialog.gameObject.SetActive(false);
	}

	void OnDisable()
	{
		if(_slotDialog != null)
			_slotDialog.gameObject.SetActive(false);
		// Forgetting the last slot makes the first click after re-enabling open the dialog rather
		// than close it.
		_lastClickedSlot = null;
	}

	void OnDestroy()
    {
        bool isMenuArsenal = this.GetComponent<ArsenalEditMenuScript>() == null ? true : false;

        BoomizArsenalScript[] arsenalScripts = GetComponentsInChildren<BoomizArsenalScript>();
        foreach (BoomizArsenalScript ia in arsenalScripts)
        {
            ia.OnArsenalCadenasClicked -= onSlotClicked;

            if (isMenuArsenal == true)
            {
                ia.OnArsenalMissileCartoucheClicked -= onSlotClicked;
                ia.OnArsenalPowerCartoucheClicked -= onSlotClicked;
            }
        }
    }
	
	private void onSlotClicked(BoomizArsenalScript.ArsenalSlotClickedArgs pArgs)
	{
		if(_slotDialog == null)
			return;

		// A second click on the same slot closes the dialog and clears the memory, so a third
		// click opens it again.
		if(_lastClickedSlot == pArgs.ClickedSlot)
		{
			_slotDialog.Close();
			_lastClickedSlot = null;
			return;
		}
		
		_lastClickedSlot = pArgs.ClickedSlot;
		_slotDialog.Open();

		
		string dialog = string.Empty;
        // An empty entity name selects the lock info text, chosen by whether the slot belongs to
        // the attack or the defense arsenal.
        if (string.IsNullOrEmpty(pArgs.FightEntityName))
        {
            if (pArgs.IsAttackArsenal)
                dialog = LocalizationManager.ToLocalized("$missile_menu_attack_lock_info");
            else
                dialog = LocalizationManager.ToLocalized("$missile_menu_defense_lock_info");
        }
        else
        {
            // Otherwise a key string is built and localized as a whole; for name "x" at level 2 it
            // reads "$x_name - $lvl 2".
            dialog = LocalizationManager.ToLocalized(string.Format("${0}_name - $lvl {1}", pArgs.FightEntityName, pArgs.FightEntityLevel));
        }
		
		RectTransform slotTransform = pArgs.ClickedSlot.GetComponent<RectTransform>();
		//send click slot to dialog placer
		Vector2 sizeSlot =  Utils.GetSizeOnScreen(slotTransform);
		// The anchor is the slot position raised by half its on-screen height, which is the top
		// edge centre when the pivot is centred; the dialog points Up at it.
		Vector2 _SlotPosition = ((Vector2)slotTransform.position + Vector2.up * (sizeSlot.y / 2));
        _slotDialog.SetData(slotTransform, _SlotPosition, DialogPointingPosition.Up, dialog);
	}
}

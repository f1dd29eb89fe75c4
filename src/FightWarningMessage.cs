/*
 * Shows a localized warning pop-up on the fight screen. Awake caches the Animator and Text on the
 * same object, and Start fills a key-to-text table from LocalizationManager. Each public handler
 * then writes one entry into the Text and fires the Animator's Show trigger.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using BrareLix.Lang;
using BrareLix.Model;
using BrareLix.Controller;

[RequireComponent(typeof(Animator))]
public class FightWarningMessage : MonoBehaviour
{
	private Animator _animator = null;
	private Text _content = null;
	private Dictionary<string, string> _messages = null;




	/* Create references to components */
	void Awake() 
	{
		_animator = GetComponent<Animator>();
		_content = GetComponent<Text>();

		_messages = new Dictionary<string, string>();
	}




	/* Retrieves the messages */
	void Start()
	{
		// The table is filled only here, so the handlers below must not run before Start, or the
		// Dictionary indexer throws KeyNotFoundException.
		_messages.Add( "BOOMIZ_COOLDOWN_WARNING", LocalizationManager.ToLocalized( "$boomiz_on_cooldown" ) );
		_messages.Add( "POWER_COOLDOWN_WARNING", LocalizationManager.ToLocalized( "$power_on_cooldown" ) );
		_messages.Add( "ENERGY_WARNING", LocalizationManager.ToLocalized( "$not_enough_energy" ) );
		_messages.Add( "TARGET_WARNING", LocalizationManager.ToLocalized( "$no_suitable_target" ) );
		_messages.Add( "POWER_BUILDING_DESTROYED", LocalizationManager.ToLocalized( "$power_building_destroyed" ) );
	}




	/* Display warning */
	private void Show()
	{
		if( _animator == null )
			return;

		_animator.SetTrigger( "Show" );
	}




	/* Called when unavailable to fire boomiz due to cooldown */
	public void OnCooldownBoomiz ()
	{
		// Without a Text component the shown text stays as it was, but the trigger still fires.
		if( _content != null )
			_content.text = _messages[ "BOOMIZ_COOLDOWN_WARNING" ];

		this.Show();
	}




	/* Called when unavailable to use power due to cooldown */
	public void OnCooldownPower ()
	{
		if( _content != null )
			_content.text = _messages[ "POWER_COOLDOWN_WARNING" ];

		this.Show();
	}








	/* Called when trying to do an action with energy */
	public void NotEnoughEnergy()
	{
		if( _content != null )
			_content.text = _messages[ "ENERGY_WARNING" ];

		this.Show();
	}




	/* Called when trying to do an action with a target */
	public void NoSuitableTarget()
	{
		if( _content != null )
			_content.text = _messages[ "TARGET_WARNING" ];

		this.Show();
	}






	/* Called when trying to do an action with POWER_BUILDING */
	public void ShowPowerBuildingDestroyedMessage()
	{
		if( _content != null )
			_content.text = _messages[ "POWER_BUILDING_DESTROYED" ];

		this.Show();
	}
	



}

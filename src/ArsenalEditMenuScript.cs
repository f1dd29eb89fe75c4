/*
 * Builds the edit screen's pick list of missile and power cartouches and keeps it in step with one
 * arsenal's slots. OnEnable instantiates a cartouche from a bundle prefab for each non-hidden
 * definition, parents it under the matching scroll content, and subscribes to the arsenal's slot
 * clicks; OnDisable destroys them and unsubscribes. Clicking a pick-list cartouche adds that
 * entity to the player data and, on success, to the arsenal view; clicking an arsenal slot removes
 * the entity at that slot index the same way. OnAnimationOpenFinished plays a staggered appear
 * animation, deferring it through _onCartouchesCreated when the lists are not built yet.
 */
using BrareLix.Lang;
using BrareLix.Model;
using BrareLix.Controller;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class ArsenalEditMenuScript : MonoBehaviour 
{
	public BoomizArsenalScript Arsenal;
	public RectTransform SelectionMissile;
	public RectTransform SelectionPower;
	/// <summary>
	/// Per-item step for the "DurationBeforeAppear" animator value: the n-th cartouche of each
	/// list, counted from zero, gets n times this.
	/// </summary>
	public float DelayBetweenEachCartouche;

	/// <summary>
	/// Cartouches currently instantiated under SelectionMissile and SelectionPower; filled in
	/// OnEnable, emptied in OnDisable, and used for the staggered display and for lookup by id.
	/// </summary>
	private List<GameObject> _missileCartoucheList;
	private List<GameObject> _powerCartoucheList;

	private FightEntityController _fightEntityController;

	private GameObject _cartoucheMissileModel;
	private GameObject _cartouchePowerModel;

	/// <summary>
	/// One-shot callback run once the cartouche lists are filled; DisplayCartouche is queued here
	/// when the open animation ends first, and it removes itself when it runs.
	/// </summary>
	private Action _onCartouchesCreated;
	/// <summary>
	/// True from the end of list building in OnEnable until OnDisable clears the lists.
	/// </summary>
	private bool _AreCartouchesCreated;

	void Awake()
	{
		// Awake reads GameController.Instance, so the game controller must exist before this
		// component wakes.
		_fightEntityController = GameController.Instance.FightEntityController;

		GameController gameCtrl = GameController.Instance;
		_cartoucheMissileModel = gameCtrl.AssetBundleController.GetAssetInBundle<GameObject>("screens", "Cartouche_Boomiz");
		_cartouchePowerModel = gameCtrl.AssetBundleController.GetAssetInBundle<GameObject>("screens", "Cartouche_Power");

        _missileCartoucheList = new List<GameObject>();
        _powerCartoucheList = new List<GameObject>();
        _AreCartouchesCreated = false;
    }

    void OnEnable()
	{
		createAvailableCartouches();

		// Slot clicks on the arsenal mean removal on this screen, so the handlers are attached
		// only while it is enabled.
		Arsenal.OnArsenalMissileCartoucheClicked += onArsenalMissileCartoucheClicked;
		Arsenal.OnArsenalPowerCartoucheClicked += onArsenalPowerCartoucheClicked;
    }

	public void OnAnimationOpenFinished()
	{
		// Animates at once if the lists exist; otherwise the animation is queued for
		// createAvailableCartouches.
		if(_AreCartouchesCreated)
			DisplayCartouche ();
		else
			_onCartouchesCreated += DisplayCartouche;

		// remise a zero du scroll view
        SelectionMissile.anchoredPosition = Vector2.zero;
        SelectionPower.anchoredPosition = Vector2.zero;
    }

    void OnDisable()
	{
		clearAll();

		Arsenal.OnArsenalMissileCartoucheClicked -= onArsenalMissileCartoucheClicked;
        Arsenal.OnArsenalPowerCartoucheClicked -= onArsenalPowerCartoucheClicked;
		// Reset after clearing so an OnAnimationOpenFinished before the next OnEnable queues the
		// animation instead of running it on destroyed cartouches.
		this._AreCartouchesCreated = false;
	}
		
	private void createAvailableCartouches()
	{
		// Powers are built before missiles; both lists are complete before the queued callback
		// fires and the flag is set.
		createAvailablePowerCartouche();
		createAvailableMissileCartouche();
		if (_onCartouchesCreated != null)
			_onCartouchesCreated ();
		this._AreCartouchesCreated = true;
	}

	private void createAvailablePowerCartouche()
	{
		foreach(KeyValuePair<string,PowerDefinition> p in _fightEntityController.AllPowerDefinitions)
		{
			// Hidden definitions get no cartouche, and a key whose definition lookup fails yields
			// null and is skipped.
			if(p.Value.Hidden)
				continue;
			GameObject go = CreatePowerCartouche(p.Key);
			if(go != null)
			{
				_powerCartoucheList.Add(go);
				// Passing false keeps the prefab's local position, rotation and scale under the
				// scroll content.
				go.transform.SetParent(SelectionPower, false);
			}
		}
	}

	private void createAvailableMissileCartouche()
	{
		foreach(KeyValuePair<string,MissileDefinition> m in _fightEntityController.AllMissileDefinitions)
		{
			if(m.Value.Hidden)
				continue;
			GameObject go = CreateMissileCartouche(m.Key);
			if(go != null)
			{
				_missileCartoucheList.Add(go);
				go.transform.SetParent(SelectionMissile, false);
			}
		}
	}

	private void DisplayCartouche()
	{
		// Removing itself first makes this a one-shot handler even though it was added with +=.
		this._onCartouchesCreated -= DisplayCartouche;
		// Each list counts from zero, so both columns animate in parallel; with a delay of 0.1 the
		// first three missiles get 0, 0.1 and 0.2, and so do the first three powers.
		int index = 0;
		foreach(GameObject cartouche in _missileCartoucheList)
		{
			// The walk stops at the first null entry instead of skipping it.
			if(cartouche == null)
				break;
			Animator animator = cartouche.GetComponent<Animator>();
			if(animator != null)
			{
				animator.SetFloat("DurationBeforeAppear", index * DelayBetweenEachCartouche);
				animator.SetBool("IsOnScreen",true);
			}
			index++;
		}

		index = 0;
		foreach(GameObject cartouche in _powerCartoucheList)
		{
			if(cartouche == null)
				break;
			Animator animator = cartouche.GetComponent<Animator>();
			if(animator != null)
			{
				animator.SetFloat("DurationBeforeAppear", index * DelayBetweenEachCartouche);
				animator.SetBool("IsOnScreen",true);
			}
			index++;
		}
	}
	
	private GameObject CreateMissileCartouche(string pId)
	{
		MissileDefinition missileDef = _fightEntityController.GetFightEntityDefinition<MissileDefinition>(pId);
		if(missileDef != null)
		{
			// The clone is named "Cartouche_" plus the id, and the click lambda captures pId so
			// each button adds its own entity.
			GameObject go = Instantiate(_cartoucheMissileModel) as GameObject;
			go.name = "Cartouche_" + pId;
			go.GetComponent<FightActorCartouche>().SetFightEntityDefinition(missileDef);
			go.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => onMissileCartoucheClicked(pId));
			return go;
        }
        else
        {
            // A missing definition is logged and the caller receives null.
            CustomDebug.LogError("[ArsenalEditMenuScript] No definition for " + pId);
        }
		return null;
	}

	private GameObject CreatePowerCartouche(string pId)
	{
		PowerDefinition powerDef = _fightEntityController.GetFightEntityDefinition<PowerDefinition>(pId);
		if(powerDef != null)
		{
			GameObject go = Instantiate(_cartouchePowerModel) as GameObject;
			go.name = "Cartouche_" + pId;
			FightActorCartouche actorCart = go.GetComponent<FightActorCartouche>();
			actorCart.SetFightEntityDefinition (powerDef);
			go.GetComponent<UnityEngine.UI.Button>().onClick.AddListener (() => onPowerCartoucheClicked(pId));
			return go;
        }
        else
        {
            CustomDebug.LogError("[ArsenalEditMenuScript] No definition for " + pId);
        }
		return null;
	}

	private void clearAll()
	{
		// Destroy only takes effect at the end of the frame, while Clear empties the lists right
		// away.
		_missileCartoucheList.ForEach((m) => 
		{
            m.GetComponent<UnityEngine.UI.Button>().onClick.RemoveAllListeners();
			Destroy(m);
		});

		_powerCartoucheList.ForEach((p) => Destroy(p));
		_missileCartoucheList.Clear();
		_powerCartoucheList.Clear();
	}

	private void onMissileCartoucheClicked(string pId)
	{
		// The player data decides whether the add is allowed, for the attack or defense arsenal
		// per Arsenal.IsAttackArsenal; the arsenal view changes only when it reports success.
		bool success = _fightEntityController.AddFightEntityToData(GameController.Instance.PlayerData, FightEntityType.Missile, pId, Arsenal.IsAttackArsenal);
		if(success)
			Arsenal.AddMissileCartouche(pId);
	}

	private void onPowerCartoucheClicked(string pId)
	{
		bool success = _fightEntityController.AddFightEntityToData(GameController.Instance.PlayerData, FightEntityType.Power, pId, Arsenal.IsAttackArsenal);
		if(success)
			Arsenal.AddPowerCartouche(pId);
	}

	private void onArsenalMissileCartoucheClicked(BoomizArsenalScript.ArsenalSlotClickedArgs pArgs)
	{
		// Removal uses the slot index from the click args, so the data and the view drop the same
		// position.
		bool success = _fightEntityController.RemoveFightEntityFromDataAt(GameController.Instance.PlayerData, FightEntityType.Missile, pArgs.SlotIndex, Arsenal.IsAttackArsenal);
		if(success)
			Arsenal.RemoveMissileCartoucheAt(pArgs.SlotIndex);
	}

	private void onArsenalPowerCartoucheClicked(BoomizArsenalScript.ArsenalSlotClickedArgs pArgs)
	{
		bool success = _fightEntityController.RemoveFightEntityFromDataAt(GameController.Instance.PlayerData, FightEntityType.Power, pArgs.SlotIndex, Arsenal.IsAttackArsenal);
		if(success)
			Arsenal.RemovePowerCartoucheAt(pArgs.SlotIndex);
	}

    public void SetArsenalAttack(bool pIsAttack)
    {
        Arsenal.SetAttack(pIsAttack);
    }

	public GameObject GetMissileCartouche(string pId)
	{
		// Matches on the definition id held by each cartouche's FightActorCartouche; returns null
		// when no cartouche has that id, including while the lists are empty.
		return _missileCartoucheList.Find((m) => m.GetComponent<FightActorCartouche>().Definition.id == pId);
    }

	public GameObject GetPowerCartouche(string pPowerName)
	{
		return _powerCartoucheList.Find((power) => power.GetComponent<FightActorCartouche>().Definition.id == pPowerName);
    }
}

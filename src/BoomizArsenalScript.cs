/*
 * The attack or defence arsenal: one row of missile slots and one row of power slots, showing the
 * equipped missiles and powers as cartouches, the slots beyond the player's capacity as locked
 * ("cadenas"), and an Edit button. A click on a filled slot raises the missile or power event, a click
 * on a locked slot raises OnArsenalCadenasClicked, both with the slot's index and content.
 */
using BrareLix.Controller;
using BrareLix.Model;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BoomizArsenalScript : MonoBehaviour
{
	public class ArsenalSlotClickedArgs
	{
		public int SlotIndex;
		public GameObject ClickedSlot;
		public string FightEntityName;
		public int FightEntityLevel;
		public bool IsAttackArsenal;
	}

	public bool IsAttackArsenal;
	public List<Button> MissileSlots;
	public List<Button> PowerSlots;
	public Button EditButton;

	public event Action<ArsenalSlotClickedArgs> OnArsenalMissileCartoucheClicked;
	public event Action<ArsenalSlotClickedArgs> OnArsenalPowerCartoucheClicked;
	public event Action<ArsenalSlotClickedArgs> OnArsenalCadenasClicked;
	public event Action OnArsenalEditButtonClicked;

	/// <summary>
	/// For each type, the cartouches in slot order: the cartouche at index i always sits under slot
	/// i of that type's row, so the list count is also the index of the next free slot.
	/// </summary>
	private Dictionary<FightEntityType, List<GameObject>> _cartouches;

	void Awake()
	{
		_cartouches = new Dictionary<FightEntityType, List<GameObject>>();
		_cartouches[FightEntityType.Missile] = new List<GameObject>();
		_cartouches[FightEntityType.Power] = new List<GameObject>();

		// Slots are wired once in Awake, so buttons added to the lists afterwards get no click
		// listener.
		wireSlots(FightEntityType.Missile, MissileSlots);
		wireSlots(FightEntityType.Power, PowerSlots);

		if (EditButton != null)
		{
			EditButton.onClick.AddListener(() => { if (OnArsenalEditButtonClicked != null) OnArsenalEditButtonClicked(); });
		}
	}

	void OnEnable()
	{
		refresh();
	}

	/// <summary>
	/// Switches which lists getEquipped reads (Attacks or Defenses) and rebuilds every cartouche
	/// from them.
	/// </summary>
	public void SetAttack(bool pIsAttack)
	{
		IsAttackArsenal = pIsAttack;
		refresh();
	}

	/// <summary>
	/// Adds a cartouche to the next free slot without touching the player's data; a refresh
	/// rebuilds from that data again.
	/// </summary>
	public void AddMissileCartouche(string pId)
	{
		addCartouche(FightEntityType.Missile, pId);
	}

	public void AddPowerCartouche(string pId)
	{
		addCartouche(FightEntityType.Power, pId);
	}

	public void RemoveMissileCartoucheAt(int pIndex)
	{
		removeCartoucheAt(FightEntityType.Missile, pIndex);
	}

	public void RemovePowerCartoucheAt(int pIndex)
	{
		removeCartoucheAt(FightEntityType.Power, pIndex);
	}

	private List<Button> getSlots(FightEntityType pType)
	{
		return pType == FightEntityType.Missile ? MissileSlots : PowerSlots;
	}

	private List<string> getEquipped(FightEntityType pType)
	{
		// Read through GameController.Instance on every call, so it reflects the player's lists at
		// the moment of the call.
		PlayerFightEntitiesModel data = GameController.Instance.PlayerData.FightEntityData[pType];
		return IsAttackArsenal ? data.Attacks : data.Defenses;
	}

	private void wireSlots(FightEntityType pType, List<Button> pSlots)
	{
		if (pSlots == null)
		{
			return;
		}

		for (int i = 0; i < pSlots.Count; i++)
		{
			// The loop variable is copied because a for loop's variable is shared by every
			// iteration: without the copy each listener would see the final value, the slot count.
			int index = i;
			pSlots[i].onClick.AddListener(() => onSlotClicked(pType, index));
		}
	}

	private void refresh()
	{
		// Nothing is drawn until Awake has built the dictionary and the game controller exists;
		// OnEnable or SetAttack later rebuilds.
		if (_cartouches == null || !GameController.IsInitialized)
		{
			return;
		}

		foreach (FightEntityType type in new[] { FightEntityType.Missile, FightEntityType.Power })
		{
			// Old cartouches are destroyed before the equipped ids are added again in order; ids
			// beyond the row's slot count are dropped by addCartouche.
			_cartouches[type].ForEach(c => Destroy(c));
			_cartouches[type].Clear();

			foreach (string id in getEquipped(type))
			{
				addCartouche(type, id);
			}
		}
	}

	private void addCartouche(FightEntityType pType, string pId)
	{
		List<GameObject> cartouches = _cartouches[pType];
		List<Button> slots = getSlots(pType);
		// The row is full when there are as many cartouches as slots: with 3 slots and 3
		// cartouches, the call returns without adding.
		if (slots == null || cartouches.Count >= slots.Count)
		{
			return;
		}

		GameController gameCtrl = GameController.Instance;
		GameObject model = gameCtrl.AssetBundleController.GetAssetInBundle<GameObject>("screens", pType == FightEntityType.Missile ? "Cartouche_Boomiz" : "Cartouche_Power");
		FightEntityDefinition definition = gameCtrl.FightEntityController.GetFightEntityDefinition<FightEntityDefinition>(pId);
		if (model == null || definition == null)
		{
			CustomDebug.LogError("[BoomizArsenalScript] No cartouche for " + pId);
			return;
		}

		GameObject go = Instantiate(model);
		go.name = "Cartouche_" + pId;
		go.GetComponent<FightActorCartouche>().SetFightEntityDefinition(definition);
		// Goes under the slot at the current count before being added: with 2 cartouches, the new
		// one lands in slot 2.
		go.transform.SetParent(slots[cartouches.Count].transform, false);
		cartouches.Add(go);
	}

	private void removeCartoucheAt(FightEntityType pType, int pIndex)
	{
		List<GameObject> cartouches = _cartouches[pType];
		if (pIndex < 0 || pIndex >= cartouches.Count)
		{
			return;
		}

		Destroy(cartouches[pIndex]);
		cartouches.RemoveAt(pIndex);

		// The following cartouches move one slot back
		List<Button> slots = getSlots(pType);
		// Later cartouches shift back one slot: with cartouches in slots 0, 1 and 2, removing 1
		// moves the old third one to index 1, under slot 1.
		for (int i = pIndex; i < cartouches.Count; i++)
		{
			cartouches[i].transform.SetParent(slots[i].transform, false);
		}
	}

	private void onSlotClicked(FightEntityType pType, int pIndex)
	{
		PlayerData playerData = GameController.Instance.PlayerData;
		ArsenalSlotClickedArgs args = new ArsenalSlotClickedArgs()
		{
			SlotIndex = pIndex,
			ClickedSlot = getSlots(pType)[pIndex].gameObject,
			IsAttackArsenal = IsAttackArsenal
		};

		// Capacity is checked first: with a capacity of 3, a click on slot 3 raises the
		// locked-slot event with no name or level set.
		if (pIndex >= playerData.GetFightEntityMaxCapacity(pType, IsAttackArsenal))
		{
			if (OnArsenalCadenasClicked != null) OnArsenalCadenasClicked(args);
			return;
		}

		List<string> equipped = getEquipped(pType);
		// An unlocked but empty slot raises nothing.
		if (pIndex >= equipped.Count)
		{
			return;
		}

		// Name and level come from the player's data at click time, not from the cartouche shown
		// in the slot.
		args.FightEntityName = equipped[pIndex];
		args.FightEntityLevel = playerData.FightEntityData[pType].GetFightEntityUpgradeLvl(equipped[pIndex]);

		Action<ArsenalSlotClickedArgs> handler = pType == FightEntityType.Missile ? OnArsenalMissileCartoucheClicked : OnArsenalPowerCartoucheClicked;
		if (handler != null) handler(args);
	}
}

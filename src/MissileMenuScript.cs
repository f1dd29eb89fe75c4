/*
 * Shared base for the missile selection screens. It shows a row of four equipped slots, unlocked
 * for as many missile launchers as the player has on the map, and lays the equipped missiles from
 * the subclass's list over them. Available missile cartouches are wired to OnAddMissilePressed,
 * and equipped ones to OnRemoveMissilePressed with their row index. Update calls Refresh once a
 * second or as soon as _needRefresh is set, and a rebuild clears the row before recreating it.
 * Subclasses supply the list, the timestamp, the add and remove handlers and the padlock text.
 */
using BrareLix.Model;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BrareLix.Controller;
using System;

public abstract class MissileMenuScript : BoomizSelection
{
	public ScrollRect ScrollRectangleContainer;
	public RectTransform SelectionViewEquipped;
	public RectTransform SelectionViewEquippedBackground;
	
	/// <summary>
	/// Equipped cartouches in row order; a position in this list is the index that remove handlers
	/// receive.
	/// </summary>
	protected List<GameObject> _selectedMissiles = new List<GameObject>();
	/// <summary>
	/// Empty and locked slot backgrounds, destroyed together with the cartouches.
	/// </summary>
	protected List<GameObject> _backGroundMissilesEquiped = new List<GameObject>();
	/// <summary>
	/// Queue cartouche prefab, loaded in InitModels along with the empty slot prefab.
	/// </summary>
	protected GameObject _missileEquiped = null;
	protected GameObject _newHudEmptySlot = null;
	/// <summary>
	/// Seconds since the last Refresh; Update refreshes once this passes 1.
	/// </summary>
	protected float _lastRefreshTime = 0f;
	protected ConvertLinearEquation _ConvertResource = null;

	protected GameObject _dialogue = null;
	/// <summary>
	/// Padlock whose dialog is open, so a second click on the same padlock closes it.
	/// </summary>
	private GameObject _clickedLock = null;

	/// <summary>
	/// Static, so disabling category changes or scrolling affects every menu at once. Scrolling is
	/// applied in OnEnable.
	/// </summary>
	public static bool AllowChangeOfCategory = true;
	public static bool AllowScroll = true;

	protected abstract long GetTimestamp();
	protected abstract void OnRemoveMissilePressed(int pIndex);
	protected abstract void OnAddMissilePressed(string pName);
	protected abstract List<MissileInProgress> GetListOfEquippedMissile();
	protected abstract string getLockedStringInfo();

	protected override void Awake()
	{
		_lastRefreshTime = 0.0f;
		// Conversion resources are loaded before base.Awake runs.
		_ConvertResource = Singleton<GameController>.Instance.ConvertLinearResource;
		_ConvertResource.LoadConversionRessources();

		base.Awake();
	}

	private void Start()
	{
		if (_missileCartouche == null)
		{
			CustomDebug.Log("[MissileMenuScript] : HUDMissile == null || missileConstructObject == null");
			return;
		}
	}

	protected override void InitModels()
	{
		_newHudEmptySlot = Singleton<GameController>.Instance.AssetBundleController.GetAssetInBundle<GameObject>("screens", "Slot_Equipped_Boomiz");
		_missileEquiped = Singleton<GameController>.Instance.AssetBundleController.GetAssetInBundle<GameObject>("screens", "Cartouche_Boomiz_Queue");
		base.InitModels();
	}

	protected override void OnDisable()
	{
		// The equipped row is destroyed on disable, so a Refresh(true) has to rebuild it once the
		// screen is shown again.
		ClearEquippedMissileDisplay();
		base.OnDisable();
	}

	protected override void OnEnable()
	{
		if(ScrollRectangleContainer!=null)
			ScrollRectangleContainer.enabled = AllowScroll;

		base.OnEnable();
	}

	void Update()
	{
		_lastRefreshTime += Time.deltaTime;
		// Periodic refreshes pass _needRefresh, which is false at that point, so they update
		// without rebuilding the row.
		if (_needRefresh || _lastRefreshTime > 1.0f)
		{
			Refresh(_needRefresh);
		}
	}

	protected override void Refresh(bool pShouldRecreateList)
	{
		// The timer restarts even when SelectionView is missing. In that case _needRefresh stays
		// set, so a requested rebuild is retried on the next Update.
		_lastRefreshTime = 0.0f;
		if (SelectionView == null)
		{
			return;
		}

		if (pShouldRecreateList)
		{
			// Clearing before creating makes each rebuild start from an empty row.
			ClearEquippedMissileDisplay();
			CreateEquippedMissileDisplay();
		}
		base.Refresh(pShouldRecreateList);
		_needRefresh = false;
	}

	protected virtual void ClearEquippedMissileDisplay()
	{
		foreach (var missile in _selectedMissiles)
		{
			Destroy(missile);
		}
		foreach (var slot in _backGroundMissilesEquiped)
		{
			Destroy(slot);
		}
		// Any open padlock dialog is removed together with the row.
		if (_dialogue != null)
		{
			Destroy(_dialogue);
		}
		_selectedMissiles.Clear();
		_backGroundMissilesEquiped.Clear();
	}

	protected virtual void CreateEquippedMissileDisplay()
	{
		int index = 0;
		List<MissileInProgress> missileList = GetListOfEquippedMissile();
		int nbAvailableMissileSlot = GetQuantitySlotAvalable();

		// There are always four slots. For example, with 2 launchers, slots 0 and 1 are open and
		// slots 2 and 3 are locked. Each slot is named by its index.
		for (; index < 4; ++index)
		{
			var emptyMissileSlot = CreatEmptySlot(((index < nbAvailableMissileSlot))); // is unclock slot ? isntLock = true : isntLock = false;
			if (emptyMissileSlot != null)
			{
				emptyMissileSlot.transform.name = index.ToString();
			}
		}

		foreach (MissileInProgress data in missileList)
		{
			GameObject missile = CreateEquipedMissile(data.name);
			if (missile != null)
			{
				// Captured on each iteration, so each remove handler passes its own row position.
				int i = _selectedMissiles.Count;
				MissileDefinition def = _missileController.GetMissileDefinition(data.name);

				if (i == 0)
				{
					int missileLevel = Singleton<GameController>.Instance.PlayerData.MissileData.GetMissileUpgradeLvl(data.name);
					// Only the first equipped stack gets a completion time: the timestamp plus
					// count times the build seconds at its upgrade level (level 1 reads entry 0),
					// converted to ticks.
					long finalTimeStamp = GetTimestamp() + (data.number * (def.MissileProductionData[missileLevel - 1].BuildTimeSec * GameConstants.NbOfTicksInOneSecond));
					missile.GetComponent<BoomizStack>().SetMissileDefinition(def, finalTimeStamp, data.number);
				}
				else
				{
					missile.GetComponent<BoomizStack>().SetMissileDefinition(def, 0, data.number);
				}

				missile.GetComponent<Button>().onClick.AddListener(() =>
				{
					OnRemoveMissilePressed(i);
				});
				_selectedMissiles.Add(missile);
				++index;
			}
		}
	}

	/// <summary>
	/// Virtual, so a screen can count its slots from another source.
	/// </summary>
	protected virtual int GetQuantitySlotAvalable()
	{
		return Singleton<GameController>.Instance.PlayerData.GetAmountOnTheMap("missile_launcher");
	}

	public void OnButtonPadLockPressed(GameObject pClickedGameObject)
	{
		// Clicking the open padlock again closes its dialog; clicking a different padlock replaces
		// the dialog.
		if (_clickedLock != pClickedGameObject)
		{
			_clickedLock = pClickedGameObject;
			GameObject dialoguePrefab = Singleton<GameController>.Instance.AssetBundleController.GetAssetInBundle<GameObject>("screens", "Dialogue");
			if (dialoguePrefab != null)
			{
				if (_dialogue != null)
				{
					Destroy(_dialogue);
				}

				_dialogue = Instantiate(dialoguePrefab);
				_dialogue.transform.SetParent(transform, false);
				// Keeps the prefab's x and z but aligns the dialog with the clicked padlock's
				// height.
				_dialogue.transform.position = new Vector3(_dialogue.transform.position.x, pClickedGameObject.transform.position.y, _dialogue.transform.position.z);
				_dialogue.SetActive(true);

				Text _valueToCraftMissile = _dialogue.GetComponentInChildren<Text>();
				_valueToCraftMissile.text = getLockedStringInfo();
			}
		}
		else
		{
			_clickedLock = null;
			if (_dialogue != null)
			{
				Destroy(_dialogue);
			}
		}
	}

	protected virtual void ResizeSelectionView(int xPos, int yPos)
	{
		// Only the height changes, taken from the absolute value of yPos; xPos is ignored.
		SelectionViewEquipped.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Math.Abs(yPos));
	}

	protected override GameObject CreateMissileCartouche(string pName)
	{
		GameObject newCartouche = base.CreateMissileCartouche(pName);

		// pName is captured, so each cartouche adds its own missile.
		newCartouche.GetComponent<Button>().onClick.AddListener(() =>
		{
			OnAddMissilePressed(pName);
		});

		return newCartouche;
	}

	public void OnAttackLineButtonPressed()
	{
		// Category switches are blocked while the static flag is off.
		if (AllowChangeOfCategory == true)
		{
			Singleton<GameController>.Instance.ScreenManager.GotoScreen("BoomizMenuAttack", false);
		}
	}

	public void OnDefenseLineButtonPressed()
	{
		if (AllowChangeOfCategory == true)
		{
			Singleton<GameController>.Instance.ScreenManager.GotoScreen("BoomizMenuDefense", false);
		}
	}

	public void OnConstructionButtonPressed()
	{
		if (AllowChangeOfCategory == true)
		{
			Singleton<GameController>.Instance.ScreenManager.GotoScreen("BoomizMenuFactory", false);
		}
	}

	protected GameObject CreateEquipedMissile(string pName)
	{
		if (SelectionViewEquipped == null || _missileEquiped == null)
		{
			return null;
		}

		string missileText = pName + "_Description";
		// The thumbnail is only checked for existence. A missile without "<name>_Description" in
		// the thumbnails bundle gets no cartouche, and null is returned.
		Texture2D missileSprite = Singleton<GameController>.Instance.AssetBundleController.GetAssetInBundle<Texture2D>("thumbnails", missileText);
		if (missileSprite == null)
		{
			return null;
		}

		GameObject smallMissile = GameObject.Instantiate<GameObject>(_missileEquiped);
		smallMissile.transform.SetParent(SelectionViewEquipped, false);
		return smallMissile;
	}

	protected GameObject CreatEmptySlot(bool pIsntLock)
	{
		GameObject newSlot = null;
		if (SelectionViewEquippedBackground == null)
		{
			return newSlot;
		}

		// This is the prefab loaded in InitModels. It is null if InitModels has not run or the
		// asset is absent.
		newSlot = _newHudEmptySlot;
		if (newSlot == null)
		{
			CustomDebug.LogError("[MissileMenuScript] Error. Not Find : Slot_Equipped_Boomiz in AssetBundle");
			return newSlot;
		}

		GameObject go = Instantiate<GameObject>(newSlot);
		go.transform.SetParent(SelectionViewEquippedBackground, false);

		EmptyMissileSlotScript missileSlot = go.GetComponent<EmptyMissileSlotScript>();
		if (missileSlot != null)
		{
			// Slots without EmptyMissileSlotScript get neither a lock state nor a padlock handler.
			missileSlot.isLock = !pIsntLock;
			if (pIsntLock == false)
			{
				Button removeButton = go.GetComponentInChildren<Button>();
				removeButton.onClick.AddListener(() =>
				{
					OnButtonPadLockPressed(go);
				});
			}
		}
		// Registered so that ClearEquippedMissileDisplay destroys it.
		_backGroundMissilesEquiped.Add(go);
		return go;
	}

	protected override void RefreshMissilesInfos()
	{
		// Updates every available cartouche in place without rebuilding it.
		this._availableMissiles.ForEach(delegate(GameObject go)
		{
			var cartouche = go.GetComponent<BoomizCartouche>();
			cartouche.RefreshInfo();
		});
	}
}

/*
 * Shows a floating icon above a map building. Each frame it finds the building's object and works
 * out a point above its mesh. Without a reward it moves a little below that point,
 * shows the upgrade sign and decides whether it is visible; with a reward it moves onto that point.
 * Setting PlayerEntity computes the building's current production and listens for currency
 * changes, so the collect button is disabled while storage for that production is full.
 */
using System.Collections.Generic;
using BrareLix.Controller;
using BrareLix.Model;
using UnityEngine;
using UnityEngine.UI;

public class StatusBuildingBar : MonoBehaviour
{
    private PlayerEntity _playerEntity;
    public PlayerEntity PlayerEntity
    {
        get { return _playerEntity; }
        set
        {
            _playerEntity = value;
            // Each assignment recomputes production and keeps a single currency-change handler.
            InitOnPlayerEntitySet();
        }
    }

    public CostAndReward CostAndReward;
	public GameObject ImageIcon;
	public Sprite RedBar, BlueFizz, NukenSoda, Sign;
	/// <summary>
	/// One-shot flag: set it after assigning CostAndReward, and Update swaps the sprite once and
	/// then clears it.
	/// </summary>
	public bool RewardTypeSet = false;

	private RectTransform _rectTransform;
	private Bounds _val;
	private Vector3 _position;
	private PlayerData _playerData;
	private Button _collectButton;
	private List<CostAndReward> _rewards;

	private void Awake()
	{
		_rectTransform = (RectTransform)gameObject.transform;
		_playerData = GameController.Instance.PlayerData;
		_collectButton = GetComponent<Button>();
	}

	public void OnButtonRecoltClick()
	{
		MapView.Instance.OnBuildingClick(_playerEntity);
	}

	// Update is called once per frame
	private void Update()
	{
		var pCurrBuilding = MapView.Instance.GetEntityGameObject(_playerEntity);
		if (pCurrBuilding != null)
		{
			positionSprite(pCurrBuilding);
		}

		if (RewardTypeSet == true)
		{

			if (ImageIcon != null)
			{
				// Reward types other than these three leave the sprite unchanged.
				switch (CostAndReward.type)
				{
					case CostAndRewardType.BlueFizz:
						ImageIcon.GetComponent<Image>().sprite = BlueFizz;
						break;
					case CostAndRewardType.NukeNSoda:
						ImageIcon.GetComponent<Image>().sprite = NukenSoda;
						break;
					case CostAndRewardType.RedBar:
						ImageIcon.GetComponent<Image>().sprite = RedBar;
						break;
				}
			}
			RewardTypeSet = false;

		}

	}

	public void positionSprite(GameObject pCurrBuilding)
	{
		_val = pCurrBuilding.GetComponent<MeshFilter>().mesh.bounds;
		// Lifts the building's position by the half-height of its mesh bounds.
		_position = pCurrBuilding.transform.position + _val.extents.y * Vector3.up;
		// For example, a spriteWidth of 200 gives 200 / 100 * 70 = 140, the amount the sign
		// position is lowered.
		float height = pCurrBuilding.GetComponent<BuildingAnimTexture>().spriteWidth / 100f * 70f;
		if (CostAndReward == null)
		{
			_position = new Vector3(_position.x, _position.y - height, _position.z);
			_rectTransform.position = RectTransformUtility.WorldToScreenPoint (Camera.main, _position);
			if (ImageIcon != null)
			{
				ImageIcon.GetComponent<Image>().sprite = Sign;
			}
			activeSprite();
		}
		else
		{
			// The reward branch moves the icon to the unlowered screen point.
			_rectTransform.position = RectTransformUtility.WorldToScreenPoint (Camera.main, _position);
		}
	}

	private void activeSprite()
	{
		EntityDefinitionModel definition = GameController.Instance.EntityDefinitionController.GetGameDefinition(_playerEntity.gameDefinitionId);
		EntityDefinitionNode node = definition.FindNodeOrEntry(n => n.Id == _playerEntity.currentNode);
		EntityDefinitionEdge edgeUpgrade = node.Edges.Find(e => e.Value.actionId == "UPGRADE");
		var currentScreen = GameController.Instance.ScreenManager.GetCurrent();
		// True when a screen is open and it is none of the three building or rock click screens.
		var data = currentScreen != null && (currentScreen.GetComponent<BuildingClickScript>() == null && currentScreen.GetComponent<TreeRockClickScript>() == null && currentScreen.GetComponent<BuildingClickIfUpgradeScript>() == null);
		// The sign shows only for nodes with an UPGRADE edge, and only when no other screen is
		// open or a click screen is open.
		if (edgeUpgrade != null && !data)
		{
			ImageIcon.SetActive(true);
		}
		else
		{
			ImageIcon.SetActive(false);
		}

	}

	public void DestroyGameObject()
	{
		Destroy(gameObject);
	}

	private void OnDestroy()
	{
		GameController.Instance.PlayerData.OnVirtualCurrencyChanged -= onPlayerVirtualCurrencyChanged;
	}

	private void InitOnPlayerEntitySet()
	{
		EntityDefinitionModel definition = GameController.Instance.EntityDefinitionController.GetGameDefinition(_playerEntity.gameDefinitionId);
		EntityDefinitionNode node = definition.FindNode(n => n.Id == _playerEntity.currentNode);
		_rewards = GameController.Instance.MapController.GetCurrentProduction(_playerEntity, node);
		GameController.Instance.PlayerData.OnVirtualCurrencyChanged -= onPlayerVirtualCurrencyChanged;
		GameController.Instance.PlayerData.OnVirtualCurrencyChanged += onPlayerVirtualCurrencyChanged;
		// Called once at once, so the button is in the right state before any currency change
		// happens.
		onPlayerVirtualCurrencyChanged();
	}

	private void onPlayerVirtualCurrencyChanged()
	{
		if (_collectButton != null)
		{
			// Collecting is allowed only while storage for these rewards is not at its maximum.
			_collectButton.interactable = !_playerData.AreMaxStorageCapacitiesReached(_rewards);
		}
	}

}

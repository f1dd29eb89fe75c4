using System.Collections.Generic;
using System.Linq;
using BrareLix.Controller;
using BrareLix.Model;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Available missiles display on available missile structure.
/// </summary>
public class BoomizSelection : MonoBehaviour
{
	#region Fields
	/// <summary>
	/// Get infos about what you can use while fight.
	/// </summary>
	private FightEntityController _fightEntityController;

	/// <summary>
	/// Graphical element for display ammo.
	/// </summary>
	private GameObject _cartoucheModel;

	public bool CanUpgradeSelection = false;

	public FightEntityType SelectableFightEntityType = FightEntityType.Missile;

	public string CartouchePrefabName = "Cartouche_Boomiz";

	public RectTransform SelectionView;

	/// <summary>
	/// List of display ammo on available missile structure.
	/// </summary>
	private readonly List<GameObject> _availableMissiles = new List<GameObject>();

	private float _delayBetweenEachCartouche = 0.05f;

	#endregion Fields

	/// <summary>
	/// Awake this instance.
	/// </summary>
	private void Awake()
	{
		_fightEntityController = GameController.Instance.FightEntityController;

		InitModels();
	}

	/// <summary>
	/// Raises the enable event.
	/// </summary>
	private void OnEnable()
	{
		SelectionView.anchoredPosition = Vector2.zero;

		refresh(true);
	}

	private void OnDisable()
	{
		ClearAvailableMissileDisplay();
	}

	/// <summary>
	/// Initializes the models.
	/// </summary>
	private void InitModels()
	{
		_cartoucheModel = GameController.Instance.AssetBundleController.GetAssetInBundle<GameObject>("screens", CartouchePrefabName);
	}

	/// <summary>
	/// Refresh element.
	/// </summary>
	private void refresh(bool pShouldRecreateList)
	{
		// Refresh missiles list
		if (pShouldRecreateList) {
			if (_availableMissiles.Count == 0) {
				CreateAvailableMissileDisplay();
			}
			else {
				refreshMissilesInfos();
			}
		}
	}
	/// <summary>
	/// Create graphical elements and display them.
	/// </summary>
	public void CreateAvailableMissileDisplay()
	{
		IEnumerable<KeyValuePair<string, FightEntityDefinition>> fightEntityDefs = null;
		if (SelectableFightEntityType == FightEntityType.Missile) {
			fightEntityDefs = _fightEntityController.AllMissileDefinitions.Select(kvp => { return new KeyValuePair<string, FightEntityDefinition>(kvp.Key, (FightEntityDefinition)kvp.Value); });
		}
		else if (SelectableFightEntityType == FightEntityType.Power) {
			fightEntityDefs = _fightEntityController.AllPowerDefinitions.Select(kvp => { return new KeyValuePair<string, FightEntityDefinition>(kvp.Key, (FightEntityDefinition)kvp.Value); });
		}

		foreach (var fightEntityDef in fightEntityDefs) {
			// Is available
			if (fightEntityDef.Value.Hidden) {
				continue;
			}

			// Create graphical element what represent the missile and add it into game scene
			GameObject newCartouche = createMissileCartouche(fightEntityDef.Key);

			// Add it in all available missileCartouche
			if (newCartouche != null) {
				_availableMissiles.Add(newCartouche);
			}
		}

		displayCartouche();
	}

	private void displayCartouche()
	{
		int i = 0;
		foreach (GameObject item in _availableMissiles) {
			if (item == null) {
				break;
			}

			Animator anim = item.GetComponent<Animator>();
			if (anim != null) {
				anim.SetFloat("DurationBeforeAppear", i * _delayBetweenEachCartouche);
				anim.SetBool("IsOnScreen", true);
			}

			i++;
		}
	}

	/// <summary>
	/// Create graphical element.
	/// </summary>
	/// <param name="pName">Missile to create.</param>
	private GameObject createMissileCartouche(string pName)
	{
		FightEntityDefinition fightAvailable = _fightEntityController.GetFightEntityDefinition<FightEntityDefinition>(pName);
		if (fightAvailable.Hidden) {
			return null;
		}

		GameObject cartouche = Instantiate(_cartoucheModel);
		cartouche.name = "Cartouche_" + pName;
		cartouche.transform.SetParent(SelectionView, false);
		cartouche.transform.localScale = Vector3.one;

		FightActorCartouche fightActorCartouche = cartouche.GetComponent<FightActorCartouche>();
		fightActorCartouche.SetFightEntityDefinition(fightAvailable);

		// Register to button click
		if (CanUpgradeSelection) {
			fightActorCartouche.DisplayUpgradeInformations();
			cartouche.GetComponent<Button>().onClick.AddListener(() => { onUpgradeClick(pName); });
		}

		return cartouche;
	}

	/// <summary>
	/// Refresh missiles informations.
	/// </summary>
	private void refreshMissilesInfos()
	{
		foreach (GameObject element in _availableMissiles) {
			string name = element.name.Substring("Cartouche_".Length);

			MissileDefinition missileDefinition = _fightEntityController.GetFightEntityDefinition<MissileDefinition>(name);
			if (missileDefinition == null) {
				Debug.LogError("[BoomizSelection] " + name + " definition doesn't exist");
				return;
			}

			element.GetComponent<FightActorCartouche>().SetFightEntityDefinition(missileDefinition);
		}
	}

	/// <summary>
	/// Called when [upgrade click].
	/// </summary>
	/// <param name="pName">P name.</param>
	private void onUpgradeClick(string pName)
	{
		PlayerData player = GameController.Instance.PlayerData;

		PlayerFightEntity pFightEntity = null;
		if (SelectableFightEntityType == FightEntityType.Missile) {
			pFightEntity = _fightEntityController.GetPlayerFightEntity<PlayerMissile>(player, SelectableFightEntityType, pName);
		}
		else if (SelectableFightEntityType == FightEntityType.Power) {
			pFightEntity = _fightEntityController.GetPlayerFightEntity<PlayerPower>(player, SelectableFightEntityType, pName);
		}

		UpgradeData nextUpgradeData = _fightEntityController.GetFightEntityUpgradeDataForCurrentLevel(player, pFightEntity.Definition);

		// Go to upgrade screen
		BaseScreenScript newScreenLaunched = GameController.Instance.ScreenManager.Goto(ScreenManager.LayerName.SUBSCREENS, "BuildingUpgrade");

		long completeDelay = nextUpgradeData.UpgradeTimeSec * System.TimeSpan.TicksPerSecond - player.Bonuses.GetNewTimestampWithBonus(pFightEntity, _fightEntityController, player, 0);

		newScreenLaunched.GetComponent<LaunchBuildingUpgrade>().SetEntity(pFightEntity, nextUpgradeData.UpgradeCosts, nextUpgradeData.UpgradeConditions, completeDelay);
	}

	/// <summary>
	/// Clears the available missile display.
	/// </summary>
	private void ClearAvailableMissileDisplay()
	{
		_availableMissiles.ForEach(go => Destroy(go));
		_availableMissiles.Clear();
	}

	/// <summary>
	/// Return the BoomizCartouche of the stack of the selected BoomizTarget
	/// </summary>
	/// <returns>The boomiz cartouche.</returns>
	/// <param name="pTargetMissileId">P target missile identifier.</param>
	public FightActorCartouche GetBoomizCartouche(string pTargetMissileId)
	{
		foreach (var cartouche in _availableMissiles) {
			var cartoucheComponent = cartouche.GetComponent<FightActorCartouche>();
			if (cartoucheComponent.Definition.id == pTargetMissileId) {
				return cartoucheComponent;
			}
		}

		return null;
	}
}

/*
 * Shows a building inside a fight. SetBuilding looks up the defending player's city entity and its
 * definition node, then sets the sprites, collider, stats and owner, and calls init, which sets
 * the depth values and builds the HP HUD. Each frame, Update redraws the HUD's health and bonus
 * bars from the current, base and max "hitpoint" stats. A missile that touches the building is
 * told to explode. Explode swaps the building to its destroyed sprite, removes its collider and
 * reports the explosion to the fight context. Update does no HUD work until init has set its flag,
 * so SetBuilding must run first.
 */
using BrareLix.Controller;
using BrareLix.Core;
using BrareLix.Model;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class BuildingView : FightActor
{
    /// <summary>
    /// HUD instance made by createHUD; the two filled images below are found by name inside it.
    /// </summary>
    private GameObject _hudGO;
    private Image _currentHPImage;
    private Image _bonusHPImage;

    public GameObject CooldownLevel;
    public GameObject childBuilding;

    public PlayerEntity BuildingEntity { get; private set; }

    /// <summary>
    /// Set only by init; Update skips all HUD drawing until then.
    /// </summary>
    private bool _isBuildingInit = false;
    private EntityDefinitionController _entityDefController;
    /// <summary>
    /// Makes SelfDestroy swap the sprite only once; init resets it to false.
    /// </summary>
    private bool _isDestroyed = false;
    /// <summary>
    /// Cached in Awake; Explode destroys this Collider2D component itself.
    /// </summary>
    private Collider2D _collider;
    /// <summary>
    /// -1 while no entity has been assigned.
    /// </summary>
    public int Id { get { return BuildingEntity == null ? -1 : BuildingEntity.id; } }

    public Collider2D Collider2D { get { return _collider; } }



    protected override void Awake()
    {
        base.Awake();

        _entityDefController = GameController.Instance.EntityDefinitionController;
        _collider = GetComponent<Collider2D>();

    }

    protected override void Update()
    {
        base.Update();

        if(_isBuildingInit)
        {
            float currentHp = GetCurrentStat("hitpoint");
            float maxHp = MaxStats.GetStat("hitpoint");
            // Hidden at full health and at zero or below, so only damaged, living buildings show a
            // bar.
            bool hpShouldBeDisplayed = currentHp > 0 && currentHp < maxHp;
            _hudGO.SetActive(hpShouldBeDisplayed);
            if (hpShouldBeDisplayed)
            {
                // Example: with current 80, base 60 and max 100, bonus is 20, so the current bar
                // fills 80/120 ≈ 0.67 and the bonus bar fills min(80, 20)/120 ≈ 0.17.
                float bonusHp = currentHp - GetBaseStat("hitpoint");
                _currentHPImage.fillAmount = currentHp / (maxHp + bonusHp);
                // The bonus image is hidden whenever current HP does not exceed the base value.
                if (bonusHp > 0)
                {
                    _bonusHPImage.fillAmount = Mathf.Min(currentHp, bonusHp) / (maxHp + bonusHp);
                    _bonusHPImage.gameObject.SetActive(true);
                }
                else
                {
                    _bonusHPImage.gameObject.SetActive(false);
                }
            }
        }

    }

    private void init(BoomizFightingPlayer pOwner, PlayerEntity pPlayerEntity)
    {
        ZIndex = FightActorZIndex.BuildingSocle;
        
        // Only z changes; x and y keep the position already set.
        transform.position = new Vector3(transform.position.x, transform.position.y, FightActorZIndexManager.Instance.GetBaseZIndex(ZIndex));
        
		//WE USE SAME Z_INDEX FOR CHILD LEVEL BOTH DEFEND AND ATTACK (BECAUSE IT MAKE ASSET RESS USAGE), HERE ITS THE LOCAL DELTA INDEX
		float index = fightView.Context.Player.IsDefending ? FightActorZIndexManager.Instance.GetBaseZIndex(FightActorZIndex.Building_LocalIsDefending) : FightActorZIndexManager.Instance.GetBaseZIndex(FightActorZIndex.Building_LocalIsAttacking);
        childBuilding.transform.position = new Vector3(childBuilding.transform.position.x, childBuilding.transform.position.y, index);

        // Resetting this flag lets SelfDestroy run again after a new init.
        _isDestroyed = false;
        _isBuildingInit = true;
		
        // createHUD reads this object's collider bounds, so it relies on the collider size that
        // SetBuilding sets before calling init.
        createHUD(pOwner, pPlayerEntity);
    }

    public void SetPlayerEntity(PlayerEntity pPlayerEntity)
    {
        BuildingEntity = pPlayerEntity;
    }

    /// <summary>
    /// Hides the HUD, resolves the entity's definition and current node, then puts that node's
    /// destroyed sprite on the base BuildingAnimTexture and hides the child building. If the
    /// definition or node is not found, it returns before setting _isDestroyed, so a later call
    /// tries again.
    /// </summary>
    private void SelfDestroy()
    {
        if (_isDestroyed || BuildingEntity == null)
            return;

        // The HUD is hidden first, so it stays hidden even when a lookup below fails.
        _hudGO.SetActive(false);

        EntityDefinitionModel model = _entityDefController.GetGameDefinition(BuildingEntity.gameDefinitionId);

        if (model == null)
            return;

        EntityDefinitionNode node = model.FindNodeOrEntry(n => n.Id == BuildingEntity.currentNode);

        if (node == null)
            return;

        var sprite = _entityDefController.GetSpriteDefinition(node.Value.destroyedSpriteName);
        // A missing sprite is only logged; the SetSpriteDefinition call below still runs with that
        // result.
        if (sprite == null)
            CustomDebug.Log("Can't find the destroyed sprite Name: " + node.Value.destroyedSpriteName);
        
        GetComponent<BuildingAnimTexture>().SetSpriteDefinition(sprite);
        childBuilding.SetActive(false);
        _isDestroyed = true;
    }

    public bool IsDestroyed
    {
        get { return _isDestroyed; }
    }

    public override void TookDamage(FightActor pOther)
    {
        // Shakes the first Shake found on this object or its children before the base damage
        // handling runs.
        Shake action = transform.GetComponentInChildren<Shake>();
        if (action != null) { action.DoShake(); }
        base.TookDamage(pOther);
    }

    public override void Explode()
    {
        SelfDestroy();

        Collider2D collider2D = GetComponent<Collider2D>();
        UnityEngine.Object.Destroy(collider2D); //pour ne pas interagir deux fois avec l'obus
        // The fight context is told after the destroyed look is applied; the main camera then
        // shakes if it carries a Shake component.
        fightView.Context.InvokeFightActorExplodes(this);

        Shake cameraAction = Camera.main.gameObject.GetComponent<Shake>();
        if (cameraAction != null) { cameraAction.DoShake(); }
    }

    protected override float GetCurrentLifeTime()
    {
        return float.MaxValue;
    }

    protected override void DoInteractionOn(FightActor fightActor)
    { 
        // Only missiles react: the missile is made to explode, and no damage is applied to the
        // building here.
        if(fightActor is MissileView)
        {
            fightActor.Explode();
        }
    }

    /// <summary>
    /// Sets up this view for the city entity pBuildingId. The building belongs to whichever side is
    /// defending: the local player when IsDefending, otherwise the opponent. The sprite and child
    /// position follow the local player's role, so a defender sees the def variants and an attacker
    /// sees the atk variants.
    /// </summary>
    public void SetBuilding(int pBuildingId, float pHorizontalSize, float pVerticalSize)
    {
        transform.SetParent(SingletonMonoBehaviour<FightView>.Instance.transform);

        BoomizFightingPlayer boomizPlayer = fightView.Context.Player.IsDefending? fightView.Context.Player : fightView.Context.Opponent;

        PlayerData pd = boomizPlayer.GetPlayerData();

        PlayerEntity pe = pd.GetCityEntity(pBuildingId);
        string nodeId = pe.currentNode;

        EntityDefinitionModel pm = _entityDefController.GetGameDefinition(pe.gameDefinitionId);

        EntityDefinitionNode node = pm.FindNodeOrEntry((n) => n.Id == nodeId);
        int sizeOnMap = pm.sizeOnMap;
        string name = node.Value.fightSpriteNameAtk;
        if(fightView.Context.Player.IsDefending)
            name = node.Value.fightSpriteNameDef;

        var baseAnimTexture = childBuilding.GetComponent<BaseAnimTexture>();
        var sprite = _entityDefController.GetSpriteDefinition(name);
        // The child sprite is sized to sizeOnMap times pHorizontalSize; for example, 2 cells at
        // 1.5 gives 3.
        baseAnimTexture.SetSpriteDefinition(sprite, sizeOnMap * pHorizontalSize);
        
        if (fightView.Context.Player.IsDefending)
            childBuilding.transform.localPosition = pm.BuildingPositionDef;
        else
            childBuilding.transform.localPosition = pm.BuildingPositionAtk;
		
        childBuilding.transform.localScale = pm.BuildingScale;
            
        var sprite2 = _entityDefController.GetSpriteDefinition("S_Base_Building");
        BuildingAnimTexture buildingAnimTextur = this.gameObject.GetComponent<BuildingAnimTexture>();
        
        buildingAnimTextur.SetValueForPivotCalculation(pHorizontalSize, pVerticalSize, sizeOnMap);
        
        buildingAnimTextur.SetSpriteDefinition(sprite2, pHorizontalSize * sizeOnMap);

        // The square collider's side is half the base sprite width times √2: a spriteWidth of 4
        // gives 2 × 1.414 ≈ 2.83.
        float _magicalBoxColliderSizeSquareValue = (float)((base.gameObject.GetComponent<BuildingAnimTexture>().spriteWidth) / 2.0f * System.Math.Sqrt(2f));
        base.gameObject.GetComponent<BoxCollider2D>().size = new Vector2(_magicalBoxColliderSizeSquareValue, _magicalBoxColliderSizeSquareValue);

        float width = buildingAnimTextur.GetSizeOnMap();
        // Footprints larger than 3 keep the collider centred; smaller ones shift it by a quarter
        // of its side on both axes, about 0.71 for a 2.83 side.
        if(width > 3 ) 
        {
            base.gameObject.GetComponent<BoxCollider2D>().offset = new Vector2(0f, 0f);
        }
        else
            base.gameObject.GetComponent<BoxCollider2D>().offset = new Vector2(_magicalBoxColliderSizeSquareValue / 4f, _magicalBoxColliderSizeSquareValue/ 4f);

        BuildingView b = this.gameObject.GetComponent<BuildingView>();
        b.Owner = boomizPlayer;

        // Current and max are two separate Stats objects built from the same node stats, and the
        // HP bar in Update compares them.
        CurrentStats = new Stats(node.Value.buildingStats);
        MaxStats = new Stats(node.Value.buildingStats);

        // The entity is stored before init so that Id, GameDefinitionId and SelfDestroy can see it
        // once Update starts drawing the HUD.
        SetPlayerEntity(pe);
        init(boomizPlayer, pe);

        // The view is registered only after init, so the owner's DefenseBuildings list receives
        // views that are already set up.
        boomizPlayer.DefenseBuildings.Add(this);

    }

    /// <summary>
    /// Instantiates the "buildingHUD" prefab from the "hud" bundle as a child; if the prefab is
    /// missing, it returns and leaves _hudGO unset. The bars and the level text are found by
    /// lowercased name fragments, so the prefab's child names must contain them.
    /// </summary>
    void createHUD(BoomizFightingPlayer pOwner, PlayerEntity pPlayerEntity)
    {
        var prefab = GameController.Instance.AssetBundleController.GetAssetInBundle<GameObject>("hud", "buildingHUD");
        if (prefab == null)
            return;

        _hudGO = Instantiate(prefab);
        _hudGO.transform.SetParent(transform);

        Image[] images = _hudGO.transform.GetComponentsInChildren<Image>();
        _currentHPImage = images.FirstOrDefault(child => child.type == Image.Type.Filled && child.name.ToLower().Contains("currenthp"));
        _bonusHPImage = images.FirstOrDefault(child => child.type == Image.Type.Filled && child.name.ToLower().Contains("bonushp"));

        Text[] textsInPrefab = _hudGO.GetComponentsInChildren<Text>();
        Text levelText = textsInPrefab.FirstOrDefault(child => child.name.ToLower().Contains("level"));
        if (levelText != null)
        {
            // The level text is written once, at creation.
            int level = GameController.Instance.DataController.GetCityEntityLevel(pOwner.GetPlayerData(), pPlayerEntity);
            levelText.text = level.ToString();
        }


        Vector3 boundCenter = GetComponent<Collider2D>().bounds.center;
        // x follows the collider's bounds centre, y is fixed, and z sits 0.0001 below the child
        // building's z.
        _hudGO.transform.position = new Vector3(boundCenter.x, -116f, childBuilding.transform.position.z - 0.0001f);
        // Buildings that the local player does not own are turned 180° around z.
        _hudGO.transform.localRotation = pOwner == fightView.Context.Player ? Quaternion.identity : Quaternion.Euler(0, 0, 180);
    }

    public override string GameDefinitionId
    {
        // Empty string while no entity is assigned.
        get { if(BuildingEntity != null) return BuildingEntity.gameDefinitionId; return string.Empty; }
    }
}

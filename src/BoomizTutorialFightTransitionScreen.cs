/*
 * Runs the door transition into the tutorial fight or back to the map. OnEnable resets the flags
 * for a fight, and ExitToMap closes the doors and switches to map mode. When the animator reaches
 * doors_stay, Update starts the load once. For a fight it builds a local context with the scripted
 * island; for the map it uses the context given through setContext. It then copies load progress
 * to the bar and triggers the door opening once the operation is done. Missile must be set before
 * a fight load starts.
 */
using System.Collections.Generic;
using BrareLix.Controller;
using BrareLix.Model;
using UnityEngine;
using UnityEngine.UI;

public class BoomizTutorialFightTransitionScreen : MonoBehaviour
{
  /// <summary>
  /// Static hand-off of the player's chosen missile, read when the fight context is built.
  /// </summary>
  public static PlayerMissile Missile;

  //private
  private FightContext _context;
  private bool _isDoorOpen;
  private bool _isSceneLoading;
  /// <summary>
  /// True sends the next load to the tutorial fight, false sends it to the map.
  /// </summary>
  private bool _isFight;

  //public
  public Animator Anim;
  public Image ProgressBar;

  //Members
  private AsyncOperation _loadingState;

  void Start()
  {

  }

  void Update()
  {
    // _isSceneLoading makes this branch run only once per transition, even though doors_stay lasts
    // many frames.
    if (!_isSceneLoading && Anim.GetCurrentAnimatorStateInfo(0).IsName("doors_stay"))
    {
      _isSceneLoading = true;
      Anim.SetTrigger("LoadScene");

      if (_isFight)
      {
        CreateLocalContext();
        _context.LoadBoomizTutorialFightScene();
      }
      else
      {
        MainUIScript.IsNeedToDisplayUI = false;
        _context.LoadMapScene(false);
      }

      // The operation is read right after the load call. If it is null, IsSceneLoaded never
      // returns true and the doors stay shut.
      _loadingState = _context.LoadSceneOperation;
    }
    else if (!_isDoorOpen && IsSceneLoaded())
    {
      openDoor();
    }

    // Progress stops updating once the doors open; openDoor then forces the bar to full.
    if (!_isDoorOpen && _isSceneLoading && ProgressBar != null && _loadingState != null)
    {
      ProgressBar.fillAmount = _loadingState.progress;
    }
  }

  private bool IsSceneLoaded()
  {
    return _loadingState != null && _loadingState.isDone;
  }

  void openDoor()
  {
    _isDoorOpen = true;
    ProgressBar.fillAmount = 1;
    if (Anim != null)
    {
      Anim.SetTrigger("ReadyToOpen");
    }
  }

  void OnEnable()
  {
    InitTutorialFightTransition();
  }

  public void setContext(FightContext pContext)
  {
    _context = pContext;
  }

  private void CreateLocalContext()
  {
    PlayerData localPlayer = generateBoomizTutorialPlayerData(Missile);
    PlayerData opponentPlayer = generateBoomizTutorialPlayerData(Missile);

    // The context lives on its own GameObject that survives scene loads, and it replaces any
    // context set earlier.
    var context = new GameObject("Fight Context", typeof(BoomizFightContext));
    _context = context.GetComponent<BoomizFightContext>();
    UnityEngine.Object.DontDestroyOnLoad(context);

    PlayerMissile pMissile = new PlayerMissile();
    // The player's missile is rebuilt at level 1, keeping only its id.
    pMissile.FightEntity = new FightEntityInfo { Id = Missile.FightEntity.Id, Lvl = 1 };
    pMissile.Missile = Singleton<GameController>.Instance.FightEntityController.GetFightEntityDefinition<MissileDefinition>(Missile.GetId());
    _context.SetBoomizTutorialMissile(pMissile);

    PlayerMissile pIAMissile = new PlayerMissile();
    // The scripted opponent always uses the bill missile at level 1.
    pIAMissile.FightEntity = new FightEntityInfo { Id = "bill", Lvl = 1 };
    pIAMissile.Missile = Singleton<GameController>.Instance.FightEntityController.GetFightEntityDefinition<MissileDefinition>("bill");
    _context.SetBoomizTutorialIAMissile(pIAMissile);
 
    // Both sides get the same generated island. The local side takes the HumanPlayerAttack role
    // and the opponent takes IAPlayerDefense.
    _context.InitFightingPlayers<HumanPlayerAttack, IAPlayerDefense>(localPlayer, opponentPlayer);
   _context.UpdateCurrentMissileForPlayer(pMissile.Missile.id, pIAMissile.Missile.id);
  }

  private PlayerData generateBoomizTutorialPlayerData(PlayerMissile pMissile)
  {
    // Builds a player whose only data is a defence map with a bunker at (2,20) and a missile
    // launcher at (2,27).
    PlayerData defensePlayerBoomizTutorialData = new PlayerData();

    PlayerMapModel defenseMapData = new PlayerMapModel();

    PlayerEntity localShield = PlayerEntityOnIsland(PlayerEntityTutorial.Bunker, new int2 { i = 2, j = 20 });
    PlayerEntity target = PlayerEntityOnIsland(PlayerEntityTutorial.Missile_launcher, new int2 { i = 2, j = 27 });
    defenseMapData.Add(localShield, localShield.id);
    defenseMapData.Add(target, target.id);

    defensePlayerBoomizTutorialData.defenseMapData = defenseMapData;

    return defensePlayerBoomizTutorialData;
  }

  private List<MissileItem> generateMissileDataInfos(int pAmount, string pId, int pLvl)
  {
    List<MissileItem> attacksData = new List<MissileItem>();
    MissileItem missileData = new MissileItem { Amount = pAmount, Id = pId, Lvl = pLvl };
    attacksData.Add(missileData);
    return attacksData;
  }

  private PlayerEntity PlayerEntityOnIsland(PlayerEntityTutorial pType, int2 pPosition)
  {
    // Maps a tutorial entity kind to a fixed entity id, definition id and node. Unlisted kinds
    // fall back to a missile launcher with id 51.
    PlayerEntity playerEntity = new PlayerEntity();
    switch (pType)
    {
      case PlayerEntityTutorial.Missile_launcher:
        playerEntity.id = 46;
        playerEntity.gameDefinitionId = "missile_launcher";
        playerEntity.currentNode = "242617d28e9fc";
        break;

      case PlayerEntityTutorial.Target:
        playerEntity.id = 46;
        playerEntity.gameDefinitionId = "target";
        playerEntity.currentNode = "242617d28e9fc";
        break;

      case PlayerEntityTutorial.Emp_tower:
        playerEntity.id = 50;
        playerEntity.gameDefinitionId = "emp_tower";
        playerEntity.currentNode = "242617d2832c5";
        break;

      case PlayerEntityTutorial.Bunker:
        playerEntity.id = 60;
        playerEntity.gameDefinitionId = "bunker";
        playerEntity.currentNode = "242617d28e9fc";
        break;

      case PlayerEntityTutorial.Local_shield:
        playerEntity.id = 58;
        playerEntity.gameDefinitionId = "local_shield";
        playerEntity.currentNode = "242617d2832c5";
        break;

      case PlayerEntityTutorial.Rock:
        playerEntity.id = 45;
        playerEntity.gameDefinitionId = "rock_5";
        playerEntity.currentNode = "2426b9112d265";
        break;

      default:
        playerEntity.id = 51;
        playerEntity.gameDefinitionId = "missile_launcher";
        playerEntity.currentNode = "242617d28e9fc";
        break;
    }

    // The position is applied to every kind after the switch.
    playerEntity.coordonates = pPosition;

    return playerEntity;
  }

  public void InitTutorialFightTransition()
  {
    // Resets to fight mode. OnEnable calls this, so each activation starts a fresh fight
    // transition.
    _isDoorOpen = false;
    _isSceneLoading = false;
    _isFight = true;
    _loadingState = null;
    ProgressBar.fillAmount = 0;
  }

  public void ExitToMap()
  {
    ProgressBar.fillAmount = 0;
    // Plays the door-close state directly and switches to map mode, so the next doors_stay loads
    // the map using the context from setContext.
    Anim.Play("fight_doors_close");
    _isDoorOpen = false;
    _isSceneLoading = false;
    _isFight = false;
    _loadingState = null;
  }
}

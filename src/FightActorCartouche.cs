/*
 * A selectable card for one weapon or power definition: it loads the thumbnail, decides from the
 * unlock condition whether the card can be used, and can show the upgrade level or the condition
 * that still blocks the next upgrade. SetFightEntityDefinition must run before the other methods,
 * because it fills Definition, isUnlock and playerData. The static Current tracks the one selected
 * card across all instances, and changing it hides the previous card's selection frame and shows
 * the new one's. The info button opens a sub screen and hands it the player's entity for this
 * definition.
 */
using BrareLix.Controller;
using BrareLix.Lang;
using BrareLix.Model;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class FightActorCartouche : MonoBehaviour
{
    public string InfoScreenName = "MissileInfo";
    public string ImagePrefabSuffix = "_Description";

    public Image SelectionButton;
    public RawImage Thumbnail;
    public Text Message;
    public Button InfoButton;
    public Image Gradiant;

    public FightEntityDefinition Definition { get; protected set; }

    protected Button button;
    protected bool isUnlock;
    protected PlayerData playerData;

    /// <summary>
    /// Shared by every card and meant to be set through Current, so that the selection frames stay
    /// in step.
    /// </summary>
    public static FightActorCartouche _current = null;
    public static FightActorCartouche Current
    {
        get { return _current; }
        set
        {
            // Assigning the card that is already current does nothing, so its frame is not hidden
            // and shown again.
            if (_current == value)
            {
                return;
            }

            if (_current != null)
            {
                _current.SelectionButton.gameObject.SetActive(false);
            }

            _current = value;

            if (_current != null)
            {
                _current.SelectionButton.gameObject.SetActive(true);
            }
        }
    }

    protected virtual void Awake()
    {
        button = GetComponent<Button>();

        if (InfoButton != null)
        {
            InfoButton.onClick.AddListener(() => { onInfoPressed(); });
        }
    }

    private void onInfoPressed()
    {
        // Locked cards never open the info screen.
        if (!isUnlock)
        {
            return;
        }

        BaseScreenScript lScreen = Singleton<GameController>.Instance.ScreenManager.Goto(BrareLix.Controller.ScreenManager.LayerName.SUBSCREENS, InfoScreenName);

        // Only missiles and powers pass an entity to the screen; other types open the screen
        // without one.
        if (Definition.Type == FightEntityType.Missile)
        {
            lScreen.GetComponent<SetFightEntityDescription>().FightEntity = Singleton<GameController>.Instance.FightEntityController.GetPlayerFightEntity<PlayerMissile>(playerData, Definition.Type, Definition.id);
        }
        else if (Definition.Type == FightEntityType.Power)
        {
            lScreen.GetComponent<SetFightEntityDescription>().FightEntity = Singleton<GameController>.Instance.FightEntityController.GetPlayerFightEntity<PlayerPower>(playerData, Definition.Type, Definition.id);
        }
    }

    public void DisplayUpgradeInformations()
    {
        if (Definition == null)
        {
            return;
        }

        PlayerFightEntitiesModel lPlayerFightEntitiesModel = null;
        if (Definition.Type == FightEntityType.Missile)
        {
            lPlayerFightEntitiesModel = playerData.MissileData;
        }
        else if (Definition.Type == FightEntityType.Power)
        {
            lPlayerFightEntitiesModel = playerData.PowerData;
        }

        if (lPlayerFightEntitiesModel == null)
        {
            return;
        }

        Message.gameObject.SetActive(true);
        Message.text = string.Empty;
        // On this card the upgrade text takes the place of the info button.
        InfoButton.gameObject.SetActive(false);

        // Levels start at 1 here, while AllLevelUpgradeData is indexed from 0 through lLvl - 1.
        int lLvl = lPlayerFightEntitiesModel.GetFightEntityUpgradeLvl(Definition.id);

        if (Definition.AllLevelUpgradeData.Count < lLvl - 1)
        {
            CustomDebug.LogErrorFormat("Fight entity data not set for {0}", Definition.id);
            return;
        }

        // When lLvl - 1 equals the count, there is no next upgrade entry: with 3 entries, level 4
        // shows the max level text and disables the button.
        if (Definition.AllLevelUpgradeData.Count == lLvl - 1)
        {
            Message.text = isUnlock ? "$level_max".ToLocalized() : string.Empty;
            button.interactable = false;
            return;
        }

        // Keeps the indexing below from running on an empty list.
        if (Definition.AllLevelUpgradeData.Count == 0)
        {
            return;
        }

        // The conditions at index lLvl - 1 belong to the next upgrade, for example index 0 for a
        // level 1 entity.
        System.Collections.Generic.List<Condition> lConditions = Definition.AllLevelUpgradeData[lLvl - 1].UpgradeConditions;
        
        // A locked card keeps an empty message.
        if (isUnlock)
        {
            if (Singleton<GameController>.Instance.CheckConditions(lConditions))
            {
                Message.text = string.Format("$current_level".ToLocalized(), lLvl);
            }
            else
            {
                // Shows the first condition that fails, so the player sees what still blocks the
                // upgrade.
                Condition lCondition = lConditions.Find(c => !Singleton<GameController>.Instance.CheckConditions(c));
                Message.text = string.Format("$current_level \n{1}".ToLocalized(), lLvl, lCondition);
            }
        }
    }

    /// <summary>
    /// Set the fightactorcartouche with the good data and display the correct thumbnail
    /// </summary>
    /// <param name="pDefinition"></param>
    public virtual void SetFightEntityDefinition(FightEntityDefinition pDefinition)
    {
        Definition = pDefinition;
        // The unlock state is computed once here and changes again only through ForceUnlock.
        isUnlock = Singleton<GameController>.Instance.CheckConditions(Definition.UnlockCondition);
        playerData = Singleton<GameController>.Instance.PlayerData;

        button.interactable = isUnlock;
        string lImageName = Definition.id + ImagePrefabSuffix;
        // Thumbnails are looked up by id plus ImagePrefabSuffix, so an id of rocket gives
        // rocket_Description.
        Texture2D lImage = Singleton<GameController>.Instance.AssetBundleController.GetAssetInBundle<Texture2D>("thumbnails", lImageName);
        // Locked cards are drawn in black, as a silhouette.
        Thumbnail.color = isUnlock ? Color.white : Color.black;
        Thumbnail.texture = lImage;

        if (InfoButton != null)
        {
            InfoButton.gameObject.SetActive(isUnlock);
        }

        if (Message != null)
        {
            Message.gameObject.SetActive(false);
        }

        if (Gradiant != null)
        {
            Gradiant.gameObject.SetActive(isUnlock);
        }
    }

    /// <summary>
    /// Unlocks the card's look and button without checking conditions; the gradient and message are
    /// left as they are.
    /// </summary>
    public void ForceUnlock()
    {
        isUnlock = true;

        if (InfoButton != null)
        {
            InfoButton.gameObject.SetActive(true);
        }

        Thumbnail.color = Color.white;
        button.interactable = true;
    }
}

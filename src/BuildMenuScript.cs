/*
 * Fills a scrolling build menu with one purchasable slot per building and price currency, for
 * either city or defense buildings, and drives a tutorial arrow over it. ShowCityBuilding and
 * ShowDefenseBuilding clear the previous slots, fetch catalog items and sort them with
 * sortCatalog. They then create slots through createBuyButton, which records each slot in
 * _displayedShopItems, and reorder and stagger the slots' appear animation. currentMode makes a
 * repeat call for the category already shown a no-op, so OnEnable resets it to force a rebuild.
 * The tutorial path points Arrow at a slot by item id and disables the other slots, or points at
 * the category switch button, whose click re-runs the search.
 */
using BrareLix.Controller;
using BrareLix.Model;
using BrareLix.Lang;
using PlayFab.ClientModels;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class BuildMenuScript : MonoBehaviour
{
    public Transform ScrollPanel;
    public float SecondsBetweenDisplayButton = 0.05f;

    /// <summary>
    /// Slot prefab loaded in Awake from the "screens" bundle; createBuyButton returns null while it
    /// is missing.
    /// </summary>
    private GameObject _buildMenuObjectModel;
    /// <summary>
    /// Slots currently under ScrollPanel, in creation order until a Show method reorders them;
    /// clearCurrentButtons destroys exactly these.
    /// </summary>
    private List<ShopItemSlot> _displayedShopItems = new List<ShopItemSlot>();

    private enum DisplayedMode
    {
        NotInitialized,
        City,
        Defense
    }

    /// <summary>
    /// Category whose slots are on screen; the Show methods return at once when asked for this same
    /// category.
    /// </summary>
    private DisplayedMode currentMode;
    // where we find category buttons
    private Transform _cityBuildingButtonSelectedIntoBuildMenu;
    /// <summary>
    /// The "Selected" pair marks the category shown and the other pair are the switch buttons; each
    /// Show method activates its own Selected button and the opposite switch button and hides the
    /// other two.
    /// </summary>
    private Transform _defenseBuildingButtonSelectedIntoBuildMenu;
    private Transform _cityBuildingButtonIntoBuildMenu;
    private Transform _defenseBuildingButtonIntoBuildMenu;

    public GameObject Arrow;
    public UnityAction OnSwitchCategoryTutorial;
    /// <summary>
    /// Item id last passed to SetTutorialTarget, kept so the parameterless overload can search
    /// again after a category switch.
    /// </summary>
    private string _tutorialTarget;
    /// <summary>
    /// Category button that received the tutorial listener, kept so the parameterless
    /// SetTutorialTarget can remove it.
    /// </summary>
    private Transform _tutorialSwitchCategory;
    /// <summary>
    /// Slot that Arrow follows in Update; null stops the following.
    /// </summary>
    private ShopItemSlot targetOfArrow = null;

    private void Awake() {
        _buildMenuObjectModel = BrareLix.Controller.Singleton<GameController>.Instance.AssetBundleController.GetAssetInBundle<GameObject>("screens", "BuildMenuObject");
        _cityBuildingButtonSelectedIntoBuildMenu = transform.FindChild("CityBuildingButtonSelected");
        _defenseBuildingButtonSelectedIntoBuildMenu = transform.FindChild("DefenseBuildingButtonSelected");
        _cityBuildingButtonIntoBuildMenu = transform.FindChild("CityBuildingButton");
        _defenseBuildingButtonIntoBuildMenu = transform.FindChild("DefenseBuildingButton");
        ShowCityBuilding();
        // Subscribed once here; displaySwitchCategoryArrow adds this delegate to a category
        // button's onClick, and the parameterless SetTutorialTarget removes it again.
        OnSwitchCategoryTutorial += SetTutorialTarget;
    }

    void Update()
    {
        if (targetOfArrow != null)
        {
            // Follows the target every frame, 100 units above it, with z then pinned to -5
            // whatever the target's depth.
            Arrow.transform.position = targetOfArrow.transform.position + Vector3.up * 100;
            Arrow.transform.position = new Vector3(Arrow.transform.position.x, Arrow.transform.position.y, -5f);
        }
    }

    void OnEnable()
    {
        // Clearing the mode defeats the early return in ShowCityBuilding, so the city list is
        // rebuilt, with fresh unlock states, each time the menu is enabled.
        currentMode = DisplayedMode.NotInitialized;
        ShowCityBuilding();
    }

    /// <summary>
    /// Compares catalog items by unlock level, then by availability, then by localized name
    /// </summary>
    private static int sortCatalog(CatalogItem x, CatalogItem y)
    {
        EntityDefinitionController entityDefinitionController = BrareLix.Controller.Singleton<GameController>.Instance.EntityDefinitionController;
        EntityDefinitionModel xEntityDefinition = entityDefinitionController.GetGameDefinition(x.ItemId);
        EntityDefinitionModel yEntityDefinition = entityDefinitionController.GetGameDefinition(y.ItemId);
        // The first index with a nonzero entry in numMaxPerLevel is the earliest level that allows
        // the building; e.g. {0,0,2} gives 2 and sorts after {1,...}, which gives 0. A missing
        // definition or list gives int.MaxValue.
        int xLvlMax = xEntityDefinition != null && xEntityDefinition.numMaxPerLevel != null ? xEntityDefinition.numMaxPerLevel.FindIndex(i => i != 0) : int.MaxValue;
        int yLvlMax = yEntityDefinition != null && yEntityDefinition.numMaxPerLevel != null ? yEntityDefinition.numMaxPerLevel.FindIndex(i => i != 0) : int.MaxValue;
        // FindIndex returns -1 when every entry is zero; such items sort last, like items without
        // a definition.
        if (xLvlMax < 0) { xLvlMax = int.MaxValue; }
        if (yLvlMax < 0) { yLvlMax = int.MaxValue; }
        if (xLvlMax < yLvlMax)
        {
            return -1;
        }
        if (xLvlMax > yLvlMax)
        {
            return 1;
        }
        PlayerData playerData = BrareLix.Controller.Singleton<GameController>.Instance.PlayerData;
        DataController dataController = BrareLix.Controller.Singleton<GameController>.Instance.DataController;
        // Ties on level are broken by whether the player can add the entity now, placeable ones
        // first, and then by localized display name.
        bool xIsUnlock = dataController.CanAddCityEntity(playerData, xEntityDefinition);
        bool yIsUnlock = dataController.CanAddCityEntity(playerData, yEntityDefinition);
        if (xIsUnlock && !yIsUnlock)
        {
            return -1;
        }
        if (!xIsUnlock && yIsUnlock)
        {
            return 1;
        }
        return string.Compare(x.DisplayName.ToLocalized(), y.DisplayName.ToLocalized());
    }

    /// <summary>
    /// Runs when the category switch button under the arrow is clicked: it hides the arrow and
    /// detaches itself from that button so it fires only once. It then searches again for the
    /// stored target in the list now shown.
    /// </summary>
    public void SetTutorialTarget() {
        Arrow.SetActive(false);
        _tutorialSwitchCategory.GetComponent<Button>().onClick.RemoveListener(OnSwitchCategoryTutorial);
        SetTutorialTarget(_tutorialTarget);
    }
    void logDepth(Transform root, int depth) {
        Transform[] allChild = root.GetComponentsInChildren<Transform>();
        foreach (Transform child in allChild) {
            if (child.parent == root) {
                print(child + ": " + (depth + 1));
                logDepth(child, depth + 1);
            }
        }
    }
    public void SetTutorialTarget(string entityName)
    {
        // These two ids are looked for in the defense list, so that list is shown first; any other
        // id is searched in whichever list is displayed.
        if (entityName == "bunker" || entityName == "missile_launcher")
        {
            ShowDefenseBuilding();
        }
        _tutorialTarget = entityName;
        targetOfArrow = null;
        int i = 0;
        // i is the slot's position among the active ShopItemSlot children; every slot that does
        // not match is made non-interactable, so only the target can be pressed.
        foreach (ShopItemSlot shopItem in ScrollPanel.GetComponentsInChildren<ShopItemSlot>())
        {
            ShopItemSlot scriptShopSlot = shopItem.GetComponent<ShopItemSlot>();
            if (scriptShopSlot.ShopItem.catalogItem.ItemId == entityName)
            {
                targetOfArrow = scriptShopSlot;
                Vector3 pos = ScrollPanel.transform.localPosition;
                // Slots past index 2 shift the panel left by this formula; e.g. i = 3 gives x =
                // -530*3 - 275 = -1865, while the first three slots leave x at 0.
                if (i > 2)
                {
                    pos.x = -530 * i - 275;
                }
                else
                {
                    pos.x = 0;
                }
                ScrollPanel.transform.localPosition = pos;
                // Parenting to the tutorial manager and back leaves Arrow under this object but as
                // its last child, so it is drawn above the slots.
                Arrow.transform.SetParent(SingletonMonoBehaviour<TutorialManager>.Instance.gameObject.transform);
                Arrow.transform.SetParent(gameObject.transform);
                Arrow.SetActive(true);
                Arrow.transform.localEulerAngles = Vector3.zero;
            }
            else
            {
                Button scriptShopButton = shopItem.GetComponent<Button>();
                scriptShopButton.interactable = false;
            }
            i++;
        }
        // No slot matched, so the arrow points at the switch button to lead to the other category.
        if (targetOfArrow == null)
        {
            displaySwitchCategoryArrow();
        }
    }

    void displaySwitchCategoryArrow()
    {
        // Whichever switch button is active leads to the category not shown: the defense button is
        // active while city is shown, and the city button is used otherwise.
        _tutorialSwitchCategory = _defenseBuildingButtonIntoBuildMenu.gameObject.GetActive() ? _defenseBuildingButtonIntoBuildMenu : _cityBuildingButtonIntoBuildMenu;
        if (_tutorialSwitchCategory != null && Arrow != null)
        {
            Arrow.SetActive(true);
            Arrow.transform.position = _tutorialSwitchCategory.position;
            // Vector3.back * 90 sets a z rotation of -90 degrees, unlike the zero rotation used
            // when pointing at a slot.
            Arrow.transform.localEulerAngles = Vector3.back * 90;
            // Removed again by the parameterless SetTutorialTarget once clicked.
            _tutorialSwitchCategory.GetComponent<Button>().onClick.AddListener(OnSwitchCategoryTutorial);
        }
    }

    public void ShowCityBuilding()
    {
        if (currentMode != DisplayedMode.City)
        {
            clearCurrentButtons();
        }
        else
        {
            return;
        }
        currentMode = DisplayedMode.City;

        List<CatalogItem> cityBuildings = BrareLix.Controller.Singleton<GameController>.Instance.ShopController.GetItemsWithClass("Building:City");
        cityBuildings.Sort(sortCatalog);

        List<Button> displayedButtons = new List<Button>();

        foreach (CatalogItem item in cityBuildings)
        {
            // One slot is made per currency key, so an item priced in two currencies shows two
            // slots; items without prices get none.
            if (item.VirtualCurrencyPrices != null)
                foreach (string currencyType in item.VirtualCurrencyPrices.Keys)
                {
                    GameObject o = createBuyButton(new ShopItem() { catalogItem = item, currencyToUse = currencyType });
                    if (o != null)
                    {
                        displayedButtons.Add(o.GetComponent<Button>());
                    }
                }
        }
        // An empty catalog leaves the menu cleared, with category buttons and scroll position
        // untouched and no animation delays set.
        if (cityBuildings.Count == 0)
        {
            return;
        }
        // OrderByDescending on a bool puts enabled buttons first and keeps the sort order within
        // each group. Moving each button to the last sibling in turn rebuilds the hierarchy in
        // this order, and the slot list is reordered the same way so animation delays match the
        // visual order.
        displayedButtons = displayedButtons.OrderByDescending(obj => obj.enabled).ToList();
        _displayedShopItems = _displayedShopItems.OrderByDescending(obj => obj.GetComponent<Button>().enabled).ToList();
        foreach (Button displayedButton in displayedButtons)
        {
            displayedButton.gameObject.transform.SetAsLastSibling();
        }
        // The four buttons are toggled only when the city Selected marker is inactive, so a menu
        // already marked as city keeps its button state.
        if (_cityBuildingButtonSelectedIntoBuildMenu != null && !_cityBuildingButtonSelectedIntoBuildMenu.gameObject.activeSelf)
        {
            _cityBuildingButtonSelectedIntoBuildMenu.gameObject.SetActive(true);
            if (_defenseBuildingButtonSelectedIntoBuildMenu != null)
            {
                _defenseBuildingButtonSelectedIntoBuildMenu.gameObject.SetActive(false);
            }
            if (_cityBuildingButtonIntoBuildMenu != null)
            {
                _cityBuildingButtonIntoBuildMenu.gameObject.SetActive(false);
            }
            if (_defenseBuildingButtonIntoBuildMenu != null)
            {
                _defenseBuildingButtonIntoBuildMenu.gameObject.SetActive(true);
            }
        }
        // Scrolls back to the start so the first slot is visible.
        ScrollPanel.transform.localPosition = Vector3.zero;
        displayButtonWithDelay();
    }

    public void ShowDefenseBuilding()
    {
        if (currentMode != DisplayedMode.Defense)
        {
            clearCurrentButtons();
        }
        else
        {
            return;
        }
        currentMode = DisplayedMode.Defense;

        List<CatalogItem> defenseBuildings = BrareLix.Controller.Singleton<GameController>.Instance.ShopController.GetItemsWithClass("Building:Defense");
        // Three catalog classes are merged into one list and sorted together, so defense, whale
        // zone and mine buildings interleave by the sort key.
        defenseBuildings.AddRange(BrareLix.Controller.Singleton<GameController>.Instance.ShopController.GetItemsWithClass("Building:Whale_Zone"));
        defenseBuildings.AddRange(BrareLix.Controller.Singleton<GameController>.Instance.ShopController.GetItemsWithClass("Building:Defense_Mine"));
        defenseBuildings.Sort(sortCatalog);

        List<Button> displayedButtons = new List<Button>();

        foreach (CatalogItem item in defenseBuildings)
        {
            if (item.VirtualCurrencyPrices != null)
                foreach (string currencyType in item.VirtualCurrencyPrices.Keys)
                {
                    GameObject o = createBuyButton(new ShopItem() { catalogItem = item, currencyToUse = currencyType });
                    if (o != null)
                    {
                        displayedButtons.Add(o.GetComponent<Button>());
                    }
                }
        }
        if (defenseBuildings.Count == 0)
        {
            return;
        }
        displayedButtons = displayedButtons.OrderByDescending(obj => obj.enabled).ToList();
        _displayedShopItems = _displayedShopItems.OrderByDescending(obj => obj.GetComponent<Button>().enabled).ToList();
        foreach (Button displayedButton in displayedButtons)
        {
            displayedButton.gameObject.transform.SetAsLastSibling();
        }
        if (_defenseBuildingButtonSelectedIntoBuildMenu != null && !_defenseBuildingButtonSelectedIntoBuildMenu.gameObject.activeSelf)
        {
            _defenseBuildingButtonSelectedIntoBuildMenu.gameObject.SetActive(true);
            if (_cityBuildingButtonSelectedIntoBuildMenu != null)
            {
                _cityBuildingButtonSelectedIntoBuildMenu.gameObject.SetActive(false);
            }
            if (_defenseBuildingButtonIntoBuildMenu != null)
            {
                _defenseBuildingButtonIntoBuildMenu.gameObject.SetActive(false);
            }
            if (_cityBuildingButtonIntoBuildMenu != null)
            {
                _cityBuildingButtonIntoBuildMenu.gameObject.SetActive(true);
            }
        }
        ScrollPanel.transform.localPosition = Vector3.zero;
        displayButtonWithDelay();
    }

    private void displayButtonWithDelay()
    {
        int i = 0;
        foreach (ShopItemSlot shopItem in _displayedShopItems)
        {
            // The loop stops at the first null entry, so later slots keep whatever delay they had.
            if (shopItem == null)
            {
                break;
            }
            Animator anim = shopItem.GetComponent<Animator>();
            if (anim != null)
            {
                // The delay grows by SecondsBetweenDisplayButton per slot; with the default 0.05,
                // the fifth slot (i = 4) waits 0.2.
                anim.SetFloat("DurationBeforeAppear", i * SecondsBetweenDisplayButton);
            }
            i++;
        }
    }

    private GameObject createBuyButton(ShopItem pShopItem)
    {
        // Returns null without creating a slot when the prefab or the panel is missing or the item
        // has no entity definition; callers skip null results.
        if (_buildMenuObjectModel == null || ScrollPanel == null)
        {
            return null;
        }

        EntityDefinitionModel defModel = GameController.Instance.EntityDefinitionController.GetGameDefinition(pShopItem.catalogItem.ItemId);
        if (defModel == null)
        {
            return null;
        }

        GameObject buyButtonContainer = Instantiate(_buildMenuObjectModel);
        buyButtonContainer.name = "Cartouche_" + pShopItem.catalogItem.ItemId;
        // Passing false keeps the prefab's local position, rotation and scale under ScrollPanel.
        buyButtonContainer.transform.SetParent(ScrollPanel, false);
        // The lambda captures this ShopItem, so each slot buys its own item with its own currency.
        buyButtonContainer.GetComponent<Button>().onClick.AddListener(() => onBuyButtonClick(pShopItem));
        ShopItemSlot v_shopItemSlot = buyButtonContainer.GetComponent<ShopItemSlot>();
        v_shopItemSlot.SetData(pShopItem, GameController.Instance.DataController.CanAddCityEntity(GameController.Instance.PlayerData, defModel));
        // Recording the slot here is what lets clearCurrentButtons destroy it and
        // displayButtonWithDelay animate it.
        _displayedShopItems.Add(v_shopItemSlot);
        // Every Text under the slot, after SetData has run, is passed through ToLocalized.
        foreach (Text textButtonBuyContainerField in buyButtonContainer.GetComponentsInChildren<Text>())
        {
            textButtonBuyContainerField.text = textButtonBuyContainerField.text.ToLocalized();
        }
        return buyButtonContainer;
    }

    private void clearCurrentButtons()
    {
        if (_displayedShopItems != null && _displayedShopItems.Count > 0)
        {
            foreach (ShopItemSlot button in _displayedShopItems)
            {
                // DestroyImmediate removes the old slots at once, whereas Destroy waits until the
                // end of the frame. As a result, a SetTutorialTarget call in the same frame after
                // a category switch scans only the new slots.
                DestroyImmediate(button.gameObject);
            }
            _displayedShopItems.Clear();
        }
    }

    private void onBuyButtonClick(ShopItem pShopItem)
    {
        // While an entity is busy, the click offers to rush it instead of starting a purchase.
        if (BrareLix.Controller.Singleton<GameController>.Instance.MapController.CurrentBusyEntity != null)
        {
            // proposer de faire payer pour terminer la construction actuelle
            BrareLix.Controller.Singleton<GameController>.Instance.OfferToRushCurrentBusyEntity();
        }
        else
        {
            // Only a successful start of placement ends the tutorial pointing, by clearing the
            // arrow target and hiding the arrow.
            if (BrareLix.Controller.Singleton<GameController>.Instance.ShopController.StartPlaceAndBuyItem(pShopItem))
            {
                targetOfArrow = null;
                Arrow.SetActive(false);
            }
        }
    }
}

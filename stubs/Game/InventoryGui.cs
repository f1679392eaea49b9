// Stand-in for the game's InventoryGui: the inventory and crafting panel, with its scene objects built for the host (game, not rebuilt).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Drives the inventory and crafting panel: Show and the tab buttons rebuild the recipe rows
/// through UpdateCraftingPanel, Update steps the craft timer and redraws the selected recipe each
/// frame, and DoCrafting pays the cost and adds the item when the timer ends. CreateForHost builds
/// the panel's objects in code and leaves them inactive until every field is filled.
/// </summary>
public class InventoryGui : MonoBehaviour
{
    public struct RecipeDataPair
    {
        public Recipe Recipe;
        public ItemDrop.ItemData ItemData;
        public GameObject InterfaceElement;
    }

    public static InventoryGui instance;
    public RectTransform m_inventoryRoot, m_crafting, m_recipeListRoot;
    public Button m_tabCraft, m_tabUpgrade, m_craftButton, m_repairButton;
    public GameObject m_recipeElementPrefab;
    public GameObject[] m_recipeRequirementList;
    public TMP_Text m_recipeName, m_recipeDecription, m_itemCraftType;
    public GuiBar m_craftProgressBar;
    public InventoryGrid m_playerGrid;
    public SkillsDialog m_skillsDialog;
    public TextsDialog m_textsDialog;
    public UIGroupHandler m_inventoryGroup;
    public UIGroupHandler[] m_uiGroups;
    public int m_activeGroup = 1;
    public float m_recipeListSpace = 32f, m_recipeListBaseSize = 300f, m_craftDuration = 2f, m_craftTimer = -1f;
    public List<RecipeDataPair> m_availableRecipes = new();
    public RecipeDataPair m_selectedRecipe;
    public Recipe m_craftRecipe;
    public ItemDrop.ItemData m_craftUpgradeItem;

    /// <summary>
    /// Awake only records the instance; it wires no events and loads no settings.
    /// </summary>
    void Awake() => instance = this;

    static string L(string text, params string[] words) => Localization.instance.Localize(text, words);
    public static bool IsVisible() => instance && instance.m_inventoryRoot.gameObject.activeSelf;
    public bool InCraftTab() => !m_tabCraft.interactable;

    /// <summary>Opens the inventory and crafting panel; a station's use opens it with the crafting group (3) active.</summary>
    public void Show(int activeGroup = 1)
    {
        m_inventoryRoot.gameObject.SetActive(true);
        m_inventoryGroup.IsActive = true;
        m_activeGroup = activeGroup;
        for (int i = 0; i < m_uiGroups.Length; i++) m_uiGroups[i].IsActive = i == activeGroup;
        UpdateCraftingPanel(true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Hide()
    {
        m_inventoryRoot.gameObject.SetActive(false);
        m_inventoryGroup.IsActive = false;
        m_craftTimer = -1f;
        if (Player.m_localPlayer) Player.m_localPlayer.m_currentStation = null;
    }

    void Update()
    {
        Player player = Player.m_localPlayer;
        if (!player || !IsVisible()) return;
        m_playerGrid.UpdateInventory(player.GetInventory(), player, null);
        UpdateGamepad();
        UpdateRecipe(player, Time.deltaTime);
    }

    static bool Fits(Recipe recipe, CraftingStation station, int quality) =>
        recipe.m_craftingStation == null || station && recipe.m_craftingStation.m_name == station.m_name && station.GetLevel() >= recipe.GetRequiredStationLevel(quality);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateCraftingPanel(bool focusView = false)
    {
        CraftingStation station = Player.m_localPlayer.GetCurrentCraftingStation();
        if (station && !station.m_hasCraftTab) { m_tabCraft.interactable = true; m_tabUpgrade.interactable = false; }
        // Every enabled recipe that fits the station is listed, whether or not the player has
        // learned it; the game lists only learned recipes unless the no-cost cheat is on.
        UpdateRecipeList(ObjectDB.instance.m_recipes.FindAll(r => r.m_enabled && r.m_item && Fits(r, station, 1)));
        int index = GetSelectedRecipeIndex();
        SetRecipe(Mathf.Max(0, index));
    }

    /// <summary>The craft tab lists the station's recipes; the upgrade tab the carried items the station can take a level up.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateRecipeList(List<Recipe> recipes)
    {
        Player player = Player.m_localPlayer;
        CraftingStation station = player.GetCurrentCraftingStation();
        foreach (RecipeDataPair pair in m_availableRecipes) Destroy(pair.InterfaceElement);
        m_availableRecipes.Clear();
        if (InCraftTab())
            foreach (Recipe recipe in recipes) AddRecipeToList(player, recipe, null, player.HaveRequirements(recipe, false, 1));
        else
            foreach (ItemDrop.ItemData item in player.GetInventory().GetAllItems())
            {
                Recipe recipe = ObjectDB.instance.GetRecipe(item);
                if (recipe && item.m_quality < item.m_shared.m_maxQuality && Fits(recipe, station, item.m_quality + 1))
                    AddRecipeToList(player, recipe, item, player.HaveRequirements(recipe, false, item.m_quality + 1));
            }
        m_recipeListRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Max(m_recipeListBaseSize, m_availableRecipes.Count * m_recipeListSpace));
    }

    public void AddRecipeToList(Player player, Recipe recipe, ItemDrop.ItemData item, bool canCraft)
    {
        GameObject element = Instantiate(m_recipeElementPrefab, m_recipeListRoot);
        element.SetActive(true);
        ((RectTransform)element.transform).anchoredPosition = new Vector2(0f, -m_availableRecipes.Count * m_recipeListSpace);
        ItemDrop.ItemData data = item ?? recipe.m_item.m_itemData;
        Transform t = element.transform;
        t.Find("icon").GetComponent<Image>().sprite = data.GetIcon();
        TMP_Text name = t.Find("name").GetComponent<TMP_Text>();
        name.text = L(data.m_shared.m_name) + (recipe.m_amount > 1 ? " x" + recipe.m_amount : "");
        name.color = canCraft ? Color.white : new Color(0.66f, 0.66f, 0.66f);
        t.Find("Durability").gameObject.SetActive(item != null && item.m_shared.m_useDurability && item.m_durability < item.GetMaxDurability());
        TMP_Text quality = t.Find("QualityLevel").GetComponent<TMP_Text>();
        quality.gameObject.SetActive(item != null);
        quality.text = item?.m_quality.ToString() ?? "";
        element.GetComponent<Button>().onClick.AddListener(() => OnSelectedRecipe(element));
        m_availableRecipes.Add(new RecipeDataPair { Recipe = recipe, ItemData = item, InterfaceElement = element });
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSelectedRecipe(GameObject button) => SetRecipe(m_availableRecipes.FindIndex(p => p.InterfaceElement == button));

    public void SetRecipe(int index)
    {
        foreach (RecipeDataPair pair in m_availableRecipes) pair.InterfaceElement.transform.Find("selected").gameObject.SetActive(false);
        m_selectedRecipe = index >= 0 && index < m_availableRecipes.Count ? m_availableRecipes[index] : default;
        if (m_selectedRecipe.InterfaceElement) m_selectedRecipe.InterfaceElement.transform.Find("selected").gameObject.SetActive(true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetSelectedRecipeIndex() =>
        m_availableRecipes.FindIndex(p => p.Recipe == m_selectedRecipe.Recipe && p.ItemData == m_selectedRecipe.ItemData);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnTabCraftPressed() { m_tabCraft.interactable = false; m_tabUpgrade.interactable = true; UpdateCraftingPanel(); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnTabUpgradePressed() { m_tabCraft.interactable = true; m_tabUpgrade.interactable = false; UpdateCraftingPanel(); }

    /// <summary>Starts the craft timer; <see cref="UpdateRecipe"/> crafts once it reaches the progress bar's end.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnCraftPressed()
    {
        if (!m_selectedRecipe.Recipe) return;
        m_craftRecipe = m_selectedRecipe.Recipe;
        m_craftUpgradeItem = m_selectedRecipe.ItemData;
        m_craftTimer = 0f;
    }

    /// <summary>Each frame: the craft timer runs on (crafting at its end), and the selected recipe's details are shown.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateRecipe(Player player, float dt)
    {
        if (m_craftTimer >= 0f && (m_craftTimer += dt) >= m_craftProgressBar.m_maxValue) { DoCrafting(player); m_craftTimer = -1f; }
        m_craftProgressBar.gameObject.SetActive(m_craftTimer >= 0f);
        m_craftProgressBar.SetValue(m_craftTimer);
        RecipeDataPair selected = m_selectedRecipe;
        ItemDrop.ItemData data = selected.ItemData ?? (selected.Recipe ? selected.Recipe.m_item.m_itemData : null);
        CraftingStation station = player.GetCurrentCraftingStation();
        // An upgrader station's items cost their upgrader resources, whatever the item's quality.
        int quality = selected.ItemData != null && !(station && station.m_upgrader) ? selected.ItemData.m_quality + 1 : 1;
        bool can = data != null && (player.HaveRequirements(selected.Recipe, false, quality) || player.NoCostCheat());
        m_recipeName.text = data != null ? L(data.m_shared.m_name) : "";
        m_recipeDecription.enabled = true;
        m_recipeDecription.text = data != null ? L(ItemDrop.ItemData.GetTooltip(data, quality, true, Game.m_worldLevel)) : "";
        m_itemCraftType.gameObject.SetActive(selected.ItemData != null);
        m_itemCraftType.text = selected.ItemData != null ? L("$inventory_upgradeitem") : "";
        for (int i = 0; i < m_recipeRequirementList.Length; i++)
        {
            Piece.Requirement req = data != null && i < selected.Recipe.m_resources.Length ? selected.Recipe.m_resources[i] : null;
            int amount = req != null && req.m_resItem ? req.GetAmount(quality) : 0;
            Transform element = m_recipeRequirementList[i].transform;
            element.gameObject.SetActive(amount > 0);
            if (amount <= 0) continue;
            element.Find("res_icon").GetComponent<Image>().sprite = req.m_resItem.m_itemData.GetIcon();
            element.Find("res_name").GetComponent<TMP_Text>().text = L(req.m_resItem.m_itemData.m_shared.m_name);
            element.Find("res_amount").GetComponent<TMP_Text>().text = player.GetInventory().CountItems(req.m_resItem.m_itemData.m_shared.m_name) + "/" + amount;
        }
        m_craftButton.interactable = can && m_craftTimer < 0f;
        m_craftButton.GetComponentInChildren<TMP_Text>().text = L(selected.ItemData != null ? "$inventory_upgradebutton" : "$inventory_craftbutton");
        m_craftButton.GetComponent<UITooltip>().m_text = can ? "" : L("$msg_missingrequirement");
    }

    /// <summary>Crafts the recipe, or takes the upgraded item a level up in its own slot; pays the cost.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoCrafting(Player player)
    {
        int quality = m_craftUpgradeItem != null ? m_craftUpgradeItem.m_quality + 1 : 1;
        Inventory inventory = player.GetInventory();
        if (!m_craftRecipe || !player.HaveRequirements(m_craftRecipe, false, quality) && !player.NoCostCheat()) return;
        if (m_craftUpgradeItem != null && !inventory.ContainsItem(m_craftUpgradeItem)) return;
        Vector2i pos = new(-1, -1);
        if (m_craftUpgradeItem != null)
        {
            pos = m_craftUpgradeItem.m_gridPos;
            player.UnequipItem(m_craftUpgradeItem);
            inventory.RemoveItem(m_craftUpgradeItem);
        }
        ItemDrop.ItemData made = inventory.AddItem(m_craftRecipe.m_item.name, m_craftRecipe.m_amount, quality, m_craftUpgradeItem?.m_variant ?? 0,
            player.GetPlayerID(), player.GetPlayerName(), pos, false, false, false);
        if (made != null && pos.x >= 0) made.m_gridPos = pos;
        if (!player.NoCostCheat()) player.ConsumeResources(m_craftRecipe.m_resources, quality);
        CraftingStation station = player.GetCurrentCraftingStation();
        if (station) station.m_craftItemDoneEffects.Create(player.transform.position, Quaternion.identity);
        UpdateCraftingPanel();
    }

    /// <summary>The controller's left stick steps through the recipe list while the crafting group has the focus.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateGamepad()
    {
        if (!m_inventoryGroup.IsActive || m_activeGroup != 3 || m_availableRecipes.Count == 0) return;
        int index = GetSelectedRecipeIndex();
        if (ZInput.GetButtonDown("JoyLStickDown")) SetRecipe(Mathf.Min(m_availableRecipes.Count - 1, index + 1));
        if (ZInput.GetButtonDown("JoyLStickUp")) SetRecipe(Mathf.Max(0, index - 1));
    }

    /// <summary>Repairs the first worn-down item the station can repair.</summary>
    public void OnRepairPressed()
    {
        Player player = Player.m_localPlayer;
        foreach (ItemDrop.ItemData item in player.GetInventory().GetAllItems())
            if (item.m_shared.m_useDurability && item.m_durability < item.GetMaxDurability() && CanRepair(item))
            {
                item.m_durability = item.GetMaxDurability();
                player.Message(MessageHud.MessageType.Center, L("$msg_repaired", item.m_shared.m_name));
                return;
            }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CanRepair(ItemDrop.ItemData item)
    {
        CraftingStation station = Player.m_localPlayer.GetCurrentCraftingStation();
        Recipe recipe = ObjectDB.instance.GetRecipe(item);
        CraftingStation need = recipe ? recipe.m_repairStation ?? recipe.m_craftingStation : null;
        return item.m_shared.m_canBeReparied && station && station.m_canRepair && need && need.m_name == station.m_name && station.GetLevel() >= recipe.m_minStationLevel;
    }

    /// <summary>A UI object with a RectTransform and the given components under a parent (none: a prefab).</summary>
    public static GameObject Ui(string name, Transform parent, params Type[] components)
    {
        GameObject go = new(name, typeof(RectTransform));
        foreach (Type type in components) go.AddComponent(type);
        go.transform.SetParent(parent, false);
        return go;
    }

    public static TMP_Text Text(string name, Transform parent) => Ui(name, parent, typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();

    static Button NewButton(string name, Transform parent, string label, UnityEngine.Events.UnityAction onClick)
    {
        Button button = Ui(name, parent, typeof(Image), typeof(Button), typeof(ButtonSfx)).GetComponent<Button>();
        Text("Text", button.transform).text = label;
        button.onClick.AddListener(onClick);
        return button;
    }

    static void Pad(GameObject target, string key)
    {
        UIGamePad pad = target.AddComponent<UIGamePad>();
        pad.m_zinputKey = key;
        pad.m_hint = Ui("gamepad_hint", target.transform, typeof(UIInputHint));
        Text("text", pad.m_hint.transform).text = key;
        pad.m_hint.SetActive(false);
    }

    /// <summary>
    /// The game's GUI scene, which the host has not: this panel with every child object the game and the plug-in look up
    /// (tabs, recipe list in its scroll view, element and slot prefabs, craft button with text and tooltip, requirements,
    /// progress bar, player grid, skills dialog with its gamepad hint, texts dialog), the hotkey bar, the message hud
    /// (with its discovery prefab), the minimap and the tutorial. Their Awake runs once all is set, as in a scene.
    /// </summary>
    public static InventoryGui CreateForHost()
    {
        GameObject go = new("GUI", typeof(RectTransform));
        // AddComponent on an inactive object defers Awake, so no component wakes before its fields
        // are filled; go.SetActive(true) at the end wakes them all at once.
        go.SetActive(false);
        InventoryGui gui = go.AddComponent<InventoryGui>();
        gui.m_inventoryGroup = go.AddComponent<UIGroupHandler>();
        Transform root = gui.m_inventoryRoot = (RectTransform)Ui("root", go.transform).transform;
        gui.m_uiGroups = new UIGroupHandler[4];
        // The rows are built in the order Player, Group1, Group2, Crafting, so that Show(3) and
        // the m_activeGroup check in UpdateGamepad find the crafting group at index 3.
        for (int i = 0; i < 4; i++) gui.m_uiGroups[i] = Ui(i == 0 ? "Player" : i == 3 ? "Crafting" : "Group" + i, root, typeof(UIGroupHandler)).GetComponent<UIGroupHandler>();

        GameObject tip = Ui("InventoryTooltip", null);
        Text("Topic", tip.transform);
        Text("Text", tip.transform);
        tip.SetActive(false);

        InventoryGrid grid = gui.m_playerGrid = gui.m_uiGroups[0].gameObject.AddComponent<InventoryGrid>();
        grid.m_tooltipAnchor = (RectTransform)grid.transform;
        // Slot and row prefabs are built without a parent and left inactive. AddRecipeToList
        // activates each copy, and its lookups of icon, name, Durability, QualityLevel and
        // selected depend on the child names given here.
        GameObject slot = grid.m_elementPrefab = Ui("InventoryElement", null, typeof(Image), typeof(Button), typeof(UITooltip), typeof(InventoryElement));
        ((RectTransform)slot.transform).sizeDelta = new Vector2(64f, 64f);
        InventoryElement element = slot.GetComponent<InventoryElement>();
        Image Img(string name) => Ui(name, slot.transform, typeof(Image)).GetComponent<Image>();
        element.m_icon = Img("icon");
        element.m_equiped = Img("equiped");
        element.m_queued = Img("queued");
        element.m_noteleport = Img("noteleport");
        element.m_food = Img("foodicon");
        element.m_amount = Text("amount", slot.transform);
        element.m_quality = Text("quality", slot.transform);
        element.m_durability = Ui("durability", slot.transform, typeof(GuiBar)).GetComponent<GuiBar>();
        element.m_selected = Ui("selected", slot.transform, typeof(Image));
        element.m_selected.SetActive(false);
        element.m_button = slot.GetComponent<Button>();
        element.m_tooltip = slot.GetComponent<UITooltip>();
        element.m_tooltip.m_tooltipPrefab = tip;
        slot.SetActive(false);

        Transform craft = gui.m_crafting = (RectTransform)gui.m_uiGroups[3].transform;
        gui.m_tabCraft = NewButton("TabCraft", craft, "CRAFT", gui.OnTabCraftPressed);
        gui.m_tabCraft.interactable = false;
        Pad(gui.m_tabCraft.gameObject, "JoyLTrigger");
        gui.m_tabUpgrade = NewButton("TabUpgrade", craft, "UPGRADE", gui.OnTabUpgradePressed);
        ((RectTransform)gui.m_tabUpgrade.transform).anchoredPosition = new Vector2(100f, 0f);
        Pad(gui.m_tabUpgrade.gameObject, "JoyRTrigger");

        ScrollRect scroll = Ui("RecipeList", craft, typeof(Image), typeof(ScrollRect)).GetComponent<ScrollRect>();
        scroll.viewport = (RectTransform)scroll.transform;
        RectTransform list = gui.m_recipeListRoot = scroll.content = (RectTransform)Ui("Recipes", scroll.transform).transform;
        list.anchorMin = new Vector2(0f, 1f);
        list.anchorMax = Vector2.one;
        list.pivot = new Vector2(0.5f, 1f);
        GameObject row = gui.m_recipeElementPrefab = Ui("RecipeElement", null, typeof(Image), typeof(Button));
        ((RectTransform)row.transform).sizeDelta = new Vector2(260f, 32f);
        Ui("bkg", row.transform, typeof(Image));
        Ui("icon", row.transform, typeof(Image));
        Text("name", row.transform);
        Ui("Durability", row.transform, typeof(GuiBar));
        Text("QualityLevel", row.transform);
        Ui("selected", row.transform, typeof(Image)).SetActive(false);
        row.SetActive(false);

        gui.m_recipeName = Text("RecipeName", craft);
        gui.m_recipeDecription = Text("RecipeDescription", craft);
        gui.m_itemCraftType = Text("ItemCraftType", craft);
        Transform requirements = Ui("Requirements", craft).transform;
        gui.m_recipeRequirementList = new GameObject[4];
        for (int i = 0; i < 4; i++)
        {
            GameObject res = gui.m_recipeRequirementList[i] = Ui("res_" + i, requirements);
            Ui("res_icon", res.transform, typeof(Image));
            Text("res_name", res.transform);
            Text("res_amount", res.transform);
        }
        gui.m_craftButton = NewButton("CraftButton", craft, "", gui.OnCraftPressed);
        gui.m_craftButton.gameObject.AddComponent<UITooltip>().m_tooltipPrefab = tip;
        gui.m_repairButton = NewButton("RepairButton", craft, "", gui.OnRepairPressed);
        gui.m_craftProgressBar = Ui("CraftProgress", craft, typeof(GuiBar)).GetComponent<GuiBar>();
        // The craft time is fixed at m_craftDuration, 2 seconds, because UpdateRecipe compares the
        // timer with the bar's m_maxValue.
        gui.m_craftProgressBar.m_maxValue = gui.m_craftDuration;

        gui.m_skillsDialog = Ui("SkillsDialog", root, typeof(SkillsDialog)).GetComponent<SkillsDialog>();
        Pad(NewButton("Close", gui.m_skillsDialog.transform, "", () => gui.m_skillsDialog.gameObject.SetActive(false)).gameObject, "JoyButtonB");
        gui.m_skillsDialog.gameObject.SetActive(false);

        TextsDialog texts = gui.m_textsDialog = Ui("TextsDialog", go.transform, typeof(TextsDialog)).GetComponent<TextsDialog>();
        ScrollRect area = Ui("TextArea", texts.transform, typeof(ScrollRect)).GetComponent<ScrollRect>();
        ((RectTransform)area.transform).sizeDelta = new Vector2(800f, 600f);
        // The content grows with the page (its text, and any table put under it); the text spans its width.
        area.content = (RectTransform)Ui("Content", area.transform, typeof(VerticalLayoutGroup), typeof(ContentSizeFitter)).transform;
        texts.m_textArea = Text("Text", area.content);
        foreach (RectTransform rt in new[] { area.content, texts.m_textArea.rectTransform })
            (rt.anchorMin, rt.anchorMax, rt.pivot, rt.sizeDelta) = (new Vector2(0f, 1f), Vector2.one, new Vector2(0.5f, 1f), Vector2.zero);
        texts.m_rightScrollbar = area.verticalScrollbar = Ui("Scrollbar", texts.transform, typeof(Image), typeof(Scrollbar)).GetComponent<Scrollbar>();
        texts.gameObject.SetActive(false);

        Ui("HotKeyBar", go.transform, typeof(HotkeyBar));
        MessageHud hud = Ui("MessageHud", go.transform).AddComponent<MessageHud>();
        hud.m_messageCenterText = Text("CenterText", hud.transform);
        hud.m_biomeFoundPrefab = Ui("BiomeFound", null);
        Text("Title", hud.m_biomeFoundPrefab.transform).fontSize = 48f;
        hud.m_biomeFoundPrefab.SetActive(false);
        Ui("Minimap", go.transform, typeof(Minimap));
        Ui("Tutorial", go.transform, typeof(Tutorial));

        // The root is switched off before go is activated, so IsVisible stays false and Update
        // does nothing until Show is called.
        root.gameObject.SetActive(false);
        go.SetActive(true);
        return gui;
    }
}

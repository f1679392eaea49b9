/*
 * Adds the forge's mode tabs (trophies, remove, merge) beside the vanilla crafting tabs and drives
 * the panel they share. Tab buttons and the choice panel are built once, on first use. After that,
 * the game's crafting-panel update calls UpdatePanel each frame. UpdatePanel hands the selected
 * item to the open ForgeTabMode, which supplies rows, texts, previews and the action. All state is
 * static: the open tab, the cached list key, the row markers and the gamepad hint objects.
 * UpdateGamepad adds controller support on top of this: triggers step between tabs, and the right
 * stick steps through rows and scrolls the pool.
 */
using System;
using System.Collections.Generic;
using ForgeOfEnchantment.Core;
using ForgeOfEnchantment.Style;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ForgeOfEnchantment.UI;

public static class ForgeTab
{
    internal static ForgeTabMode OpenTab => s_tab;
    public static bool IsActive => s_tab != null;

    /// <summary>
    /// Kept in its own field because the reel panel's click handler is wired straight to it when
    /// the panel is built.
    /// </summary>
    private static readonly TrophiesTab Trophies = new();
    /// <summary>
    /// The order here sets each button's position and its index in _tabButtons, which runs parallel
    /// to this array.
    /// </summary>
    private static readonly ForgeTabMode[] Tabs = { Trophies, new RemoveTab(), new MergeTab() };
    private static readonly Button[] _tabButtons = new Button[Tabs.Length];
    private static readonly List<GameObject> _rowMarkers = [];
    private static ForgeTabMode s_tab;
    private static ChoicePanel _choice;
    private static RectTransform _panel;
    private static RectTransform _listContent;
    private static TMP_Text _preview;
    /// <summary>
    /// Negative means not measured yet; Activate resets it so the space is measured again for each
    /// opened tab.
    /// </summary>
    private static float _requirementSpace = -1f;
    private static string _previewText = "";
    private static bool _buildFailed;
    private static ItemDrop.ItemData _listItem;
    /// <summary>
    /// The item, raw socket string, tab and list state last used to build the rows; a change to any
    /// of them forces a rebuild.
    /// </summary>
    private static string _listRaw;
    private static ForgeTabMode _listTab;
    private static bool _listState;
    private static string _previewKey;
    private static string _huntGroupKey;
    private const int CraftingGroup = 3;
    /// <summary>
    /// Vanilla tab at position 0, plus one position for each of the three forge tabs.
    /// </summary>
    private const int TabCount = 4;
    /// <summary>
    /// Seconds of unscaled time that must pass between two stick steps through the rows.
    /// </summary>
    private const float MinStepInterval = 0.08f;
    private const float SidewaysStick = 0.3f;
    private static readonly List<GameObject> _rowFocus = [];
    private static GameObject _shownFocus;
    private static GameObject _hintPrevious;
    private static GameObject _hintNext;
    private static InventoryGui _hintsFor;
    private static float _lastStepAt;
    private static bool _gamepadFailed;

    public enum Mode { Insert, Remove, Merge }

    /// <summary>
    /// Builds lazily and only once. A failed build is remembered, so every later call returns false
    /// without trying again.
    /// </summary>
    private static bool EnsureBuilt(InventoryGui gui)
    {
        if (_panel) return true;
        if (_buildFailed) return false;
        try
        {
            for (var i = 0; i < Tabs.Length; i++)
            {
                var tab = Tabs[i];
                _tabButtons[i] = ForgeTabView.CloneTab(gui, tab.LabelKey, i + 1, () => Activate(gui, tab));
            }

            _choice = ForgeTabView.CreateChoicePanel(gui);
            _panel = _choice.Root;
            _listContent = _choice.ListContent;
            _preview = _choice.Preview;
            _choice.Reels.Clicked = Trophies.ChooseCandidate;

            _panel.gameObject.SetActive(false);
            return true;
        }
        catch (Exception e)
        {
            _buildFailed = true;
            // Hides any buttons cloned before the exception, so no half-built tabs remain usable.
            foreach (var button in _tabButtons)
                if (button) button.gameObject.SetActive(false);
            Plugin.Log.LogError($"Forge tabs could not be built; the forge works without them: {e}");
            return false;
        }
    }

    /// <summary>
    /// Unity's bool conversion: true once the first button exists and has not been destroyed.
    /// </summary>
    private static bool TabsBuilt => _tabButtons[0];

    /// <summary>
    /// Showing the tabs builds them first. Hiding them also closes an open forge tab, so vanilla
    /// crafting comes back.
    /// </summary>
    public static void SetAvailable(InventoryGui gui, bool available)
    {
        if (available && !EnsureBuilt(gui)) return;
        if (available) Compendium.Teach(Compendium.Topic.Forge);
        if (!TabsBuilt) return;
        foreach (var button in _tabButtons) if (button) button.gameObject.SetActive(available);
        SetVanillaTabKeys(gui, available);
        if (available) return;
        Deactivate(gui);
        HideSocketRow();
    }

    private static void Activate(InventoryGui gui, ForgeTabMode tab)
    {
        RollShow.Clear();
        s_tab = tab;
        tab.Opened();
        ResetChoices();
        // Forces UpdateLayout to measure the free space again for this tab.
        _requirementSpace = -1f;
        gui.m_tabCraft.interactable = true;
        gui.m_tabUpgrade.interactable = true;
        SetTabStates();
        // A negative timer stops any craft that was counting down before the switch.
        gui.m_craftTimer = -1f;
        gui.UpdateCraftingPanel(false);
        HuntGroupPanel.SetVisible(gui, true);
    }

    public static void Deactivate(InventoryGui gui)
    {
        RollShow.Clear();
        HuntGroupPanel.SetVisible(gui, false);
        // With no forge tab open, only the button states need syncing; the panel is already
        // hidden.
        if (!IsActive)
        {
            SetTabStates();
            return;
        }
        if (gui) gui.m_craftTimer = -1f;
        s_tab = null;
        SetTabStates();
        HidePanel(gui);
        ResetChoices();
    }

    public static void SyncTabButtons(InventoryGui gui)
    {
        // Skipped while the tabs are hidden, so vanilla tab handling is left alone.
        if (!TabsBuilt || !_tabButtons[0].gameObject.activeSelf) return;
        if (IsActive) gui.m_tabUpgrade.interactable = true;
        SetTabStates();
    }

    private static void SetTabStates()
    {
        if (!TabsBuilt) return;
        for (var i = 0; i < Tabs.Length; i++)
            if (_tabButtons[i]) _tabButtons[i].interactable = !ReferenceEquals(s_tab, Tabs[i]);
    }

    internal static void ResetChoices()
    {
        foreach (var tab in Tabs) tab.ResetChoice();
    }

    /// <summary>
    /// Per-frame update. With no recipe item it hides the panel and may show the empty-gear hint.
    /// Otherwise it shows the socket row and the panel, then lays them out. The rows are rebuilt
    /// only when the cache key changes. For example, adding a gem to the same item changes the raw
    /// string and triggers one rebuild.
    /// </summary>
    public static void UpdatePanel(InventoryGui gui, Player player)
    {
        if (!_panel || s_tab == null) return;
        var item = gui.m_selectedRecipe.ItemData;
        if (item == null)
        {
            HidePanel(gui);
            HideSocketRow();
            ShowEmptyHint(gui);
            return;
        }

        RollShow.Update(gui);
        s_tab.BeforeFrame(gui, item);
        s_tab.SocketRowPreview(player, item, out var preview, out var removed, out var revealing);
        CraftingSocketRow.Show(gui, item, preview, removed, revealing);
        gui.m_recipeDecription.enabled = false;
        _panel.gameObject.SetActive(true);
        UpdateLayout(gui);

        // A missing raw string counts as empty, so an item with no socket data still compares
        // equal from frame to frame.
        var raw = ItemSockets.ReadRaw(item) ?? "";
        if (!ReferenceEquals(item, _listItem) || raw != _listRaw || !ReferenceEquals(s_tab, _listTab) ||
            s_tab.ListState != _listState)
        {
            ResetChoices();
            RebuildChoiceList(gui, player, item, raw);
        }

        UpdateTexts(gui, player, item);
    }

    private static void UpdateLayout(InventoryGui gui)
    {
        // A tab with a cost keeps the vanilla requirement list visible and gets no extra space.
        var space = 0f;
        if (!s_tab.HasCost)
        {
            if (_requirementSpace < 0f)
            {
                var scroll = gui.m_recipeListRoot
                    ? gui.m_recipeListRoot.GetComponentInParent<ScrollRect>(true)
                    : null;
                // Measured once, down to the recipe list's scroll view when there is one, then
                // reused until the next Activate.
                _requirementSpace = _choice.SpaceDownTo(gui.m_recipeRequirementList,
                    scroll ? (RectTransform)scroll.transform : null);
            }

            space = _requirementSpace;
        }

        SetRequirementsVisible(gui, s_tab.HasCost);
        _choice.Apply(space, s_tab.Mode);
    }

    private static void SetRequirementsVisible(InventoryGui gui, bool visible)
    {
        if (gui.m_recipeRequirementList == null || gui.m_recipeRequirementList.Length == 0) return;
        var first = gui.m_recipeRequirementList[0];
        if (!first || !first.transform.parent) return;
        var box = first.transform.parent.gameObject;
        if (box.activeSelf != visible) box.SetActive(visible);
    }

    private static void ShowEmptyHint(InventoryGui gui)
    {
        // Shown only when the station offers no items at all.
        if (gui.m_availableRecipes.Count > 0) return;
        gui.m_itemCraftType.gameObject.SetActive(true);
        gui.m_itemCraftType.text = TextStyle.L(s_tab.EmptyGearKey);
    }

    public static void HidePanel(InventoryGui gui)
    {
        if (_panel) _panel.gameObject.SetActive(false);
        ClearTooltipFocus();
        if (gui) SetRequirementsVisible(gui, true);
        // Clearing the list and hunt keys makes the next UpdatePanel rebuild the rows and the
        // hunt-group preview.
        _listItem = null;
        _listRaw = null;
        _huntGroupKey = null;
        HuntGroupPanel.ClearPreview();
    }

    public static void HideSocketRow()
    {
        CraftingSocketRow.Hide();
    }

    private static void RebuildChoiceList(InventoryGui gui, Player player, ItemDrop.ItemData item, string raw)
    {
        // The cache key is stored before the build. If the build throws, it is not retried each
        // frame until something in the key changes.
        _listItem = item;
        _listRaw = raw;
        _listTab = s_tab;
        _listState = s_tab.ListState;
        try
        {
            ForgeTabView.Clear(_listContent);
            _rowMarkers.Clear();
            _rowFocus.Clear();
            var count = s_tab.FillChoices(new ChoiceRows(gui), gui, player, item);
            // A negative count leaves the list as filled, with no highlights or tooltip focus
            // added.
            if (count < 0) return;
            if (count == 0)
                ForgeTabView.CreateRow(gui, _listContent, 0,
                    new ForgeTabView.RowSpec { Name = TextStyle.L(s_tab.EmptyChoicesKey) });
            RefreshHighlights();
            AddTooltipFocus(gui);
        }
        catch (Exception e)
        {
            Plugin.Log.LogError($"Choice list failed: {e}");
        }
    }

    /// <summary>
    /// Handed to FillChoices; each added row takes the next index, so row indices match _rowMarkers
    /// positions.
    /// </summary>
    internal sealed class ChoiceRows(InventoryGui gui)
    {
        public int Count => _rowMarkers.Count;

        public void Add(ForgeTabView.RowSpec row) =>
            _rowMarkers.Add(ForgeTabView.CreateRow(gui, _listContent, _rowMarkers.Count, row));
    }

    /// <summary>
    /// Minus one when no tab is open or nothing is chosen.
    /// </summary>
    private static int ChosenRow => s_tab?.ChosenRow ?? -1;

    internal static void RefreshHighlights()
    {
        var chosen = ChosenRow;
        for (var i = 0; i < _rowMarkers.Count; i++)
            ForgeTabView.SetSelected(_rowMarkers[i], i == chosen);
    }

    private static void UpdateTexts(InventoryGui gui, Player player, ItemDrop.ItemData item)
    {
        var data = ItemSockets.Read(item);
        var texts = s_tab.Texts(gui, player, item, data);
        // A tab's live preview takes priority over the cached preview text.
        var preview = s_tab.LivePreview ?? Preview(item, data, texts.Enabled);
        var hint = texts.Hint.Length > 0 ? TextStyle.L(texts.Hint) : "";
        if (s_tab.HintInPreview)
        {
            gui.m_itemCraftType.gameObject.SetActive(false);
            if (hint.Length > 0)
                preview = TextStyle.Colored("#" + ColorUtility.ToHtmlStringRGBA(gui.m_itemCraftType.color),
                              hint) + (preview.Length > 0 ? "\n" + preview : "");
        }
        else
        {
            gui.m_itemCraftType.gameObject.SetActive(true);
            gui.m_itemCraftType.text = hint;
        }

        _preview.text = preview;
        UpdateHuntGroupPreview(player, item, data);
        s_tab.ShowBottom(_choice, gui, item, data);

        // The tab decides whether the craft button is enabled and what it reads; its tooltip is
        // cleared.
        gui.m_craftButton.interactable = texts.Enabled;
        gui.m_craftButton.GetComponentInChildren<TMP_Text>().text = TextStyle.L(texts.ButtonKey);
        gui.m_craftButton.GetComponent<UITooltip>().m_text = "";
    }

    private static void UpdateHuntGroupPreview(Player player, ItemDrop.ItemData item, SocketData data)
    {
        // Built from the mode, the item, its raw sockets, the chosen row and the effect service
        // version, so HuntGroupChange runs only when one of them changes.
        var key = s_tab.Mode + "|" + item.GetHashCode() + "|" + _listRaw + "|" + s_tab.ChosenRow + "|" +
                  Effects.SocketEffectService.Version;
        if (key == _huntGroupKey) return;
        _huntGroupKey = key;
        HuntGroupPanel.SetPreview(s_tab.HuntGroupChange(player, item, data));
    }

    private static string Preview(ItemDrop.ItemData item, SocketData data, bool valid)
    {
        // A null key stands for invalid, which gives empty text. Valid states are cached under the
        // same parts as the hunt-group key.
        var key = valid ? s_tab.Mode + "|" + item.GetHashCode() + "|" + _listRaw + "|" + s_tab.ChosenRow + "|" + Effects.SocketEffectService.Version : null;
        if (key == _previewKey) return _previewText;
        _previewKey = key;
        _previewText = valid ? s_tab.Preview(item, data) : "";
        return _previewText;
    }

    public static void OnCraftStarted(InventoryGui gui, Player player)
    {
        s_tab?.CraftStarted(gui, player);
    }

    public static void ExecuteAction(InventoryGui gui, Player player)
    {
        // The upgrade item, when set, comes before the selected recipe's item.
        var item = gui.m_craftUpgradeItem ?? gui.m_selectedRecipe.ItemData;
        if (item == null || s_tab == null) return;
        var ok = s_tab.Execute(gui, player, item);
        var station = player.GetCurrentCraftingStation();
        // Tabs whose effects must wait skip the station's done or fail effects here.
        if (station != null && !s_tab.EffectsWait(item))
            (ok ? station.m_craftItemDoneEffects : station.m_craftItemDoneFailEffects).Create(
                player.transform.position, Quaternion.identity);
        // After a successful action the choices are cleared, so the rebuilt list starts with
        // nothing chosen.
        if (ok) ResetChoices();
        gui.UpdateCraftingPanel(false);
    }

    public static void OnItemSelected()
    {
        // A running roll animation survives a selection change; otherwise its state is cleared.
        if (!RollShow.IsRunning) RollShow.Clear();
    }

    private static bool TabsShown => TabsBuilt && _tabButtons[0].gameObject.activeSelf;

    // 0 = the vanilla tab, otherwise the forge tab's position plus one
    private static int CurrentTab => s_tab == null ? 0 : Array.IndexOf(Tabs, s_tab) + 1;

    /// <summary>
    /// Runs only while the tabs are shown. Any exception turns controller input off for good and
    /// gives the vanilla tab keys back.
    /// </summary>
    public static void UpdateGamepad(InventoryGui gui)
    {
        if (_gamepadFailed || !TabsShown) return;
        try
        {
            var active = HasController(gui);
            // A trigger press uses up the frame, so rows are not stepped in the same update that
            // switches tabs.
            if (active && !StepTab(gui) && ChoiceShown(gui))
            {
                StepChoice();
                ScrollPool();
            }

            UpdateTabHints(gui, active);
            UpdateTooltipFocus(active);
        }
        catch (Exception e)
        {
            _gamepadFailed = true;
            SetVanillaTabKeys(gui, false);
            ClearTooltipFocus();
            Plugin.Log.LogError($"Forge controller input failed and is switched off: {e}");
        }
    }

    private static bool HasController(InventoryGui gui)
    {
        // True only with a gamepad alone in use, no touch, no console, and the crafting group
        // (index 3) holding focus.
        return ZInput.IsExclusiveGamepadActive() && !ZInput.IsTouchActive() && !Console.IsVisible() &&
               gui.m_inventoryGroup && gui.m_inventoryGroup.IsActive && gui.m_activeGroup == CraftingGroup &&
               gui.m_uiGroups.Length > CraftingGroup && gui.m_uiGroups[CraftingGroup].IsActive;
    }

    private static bool ChoiceShown(InventoryGui gui)
    {
        return IsActive && _panel && _panel.gameObject.activeSelf &&
               _listItem != null && ReferenceEquals(_listItem, gui.m_selectedRecipe.ItemData);
    }

    /// <summary>
    /// Resting turns off the vanilla tabs' own gamepad keys and their hints, so the triggers are
    /// left to StepTab. Leaving that state also hides the forge's own hints.
    /// </summary>
    private static void SetVanillaTabKeys(InventoryGui gui, bool resting)
    {
        resting &= !_gamepadFailed;
        RestTabKey(gui.m_tabCraft, resting);
        RestTabKey(gui.m_tabUpgrade, resting);
        if (resting) return;
        SetShown(_hintPrevious, false);
        SetShown(_hintNext, false);
    }

    private static void RestTabKey(Button tab, bool resting)
    {
        var key = tab ? tab.GetComponent<UIGamePad>() : null;
        // Returns early when the component is missing or already in the wanted state.
        if (!key || key.enabled == !resting) return;
        key.enabled = !resting;
        if (resting && key.m_hint) key.m_hint.SetActive(false);
    }

    private static bool StepTab(InventoryGui gui)
    {
        var step = ZInput.GetButtonDown("JoyLTrigger") ? -1 : ZInput.GetButtonDown("JoyRTrigger") ? 1 : 0;
        if (step == 0) return false;
        // Example: on the last forge tab (3), the right trigger gives 4, which is clamped back to
        // 3.
        var next = Mathf.Clamp(CurrentTab + step, 0, TabCount - 1);
        if (next == CurrentTab) return true; // held at the end: eat the press, nothing to step to
        // Position 0 goes back to vanilla through the upgrade tab; any other position maps to
        // forge button next - 1.
        var button = next == 0 ? gui.m_tabUpgrade : _tabButtons[next - 1];
        button.OnSubmit(null);
        return true;
    }

    /// <summary>
    /// Hints are created once for each InventoryGui instance. The previous hint sits on the upgrade
    /// tab, laid out like the craft tab's hint. The next hint sits on the last forge tab, laid out
    /// like the upgrade tab's hint.
    /// </summary>
    private static void UpdateTabHints(InventoryGui gui, bool active)
    {
        if (active && _hintsFor != gui)
        {
            _hintsFor = gui;
            _hintPrevious = TabHint(gui.m_tabUpgrade, "JoyLTrigger", gui.m_tabCraft);
            _hintNext = TabHint(_tabButtons[_tabButtons.Length - 1], "JoyRTrigger", gui.m_tabUpgrade);
        }

        // Each hint shows only when a step in its direction is possible.
        SetShown(_hintPrevious, active && CurrentTab > 0);
        SetShown(_hintNext, active && CurrentTab < TabCount - 1);
    }

    // copies the placement of the vanilla hint on the given tab
    private static GameObject TabHint(Button tab, string key, Button like)
    {
        // Without a vanilla hint to copy from, the new hint keeps its default layout.
        var hint = GamepadHints.CreateHint(tab.transform, key);
        var vanilla = like ? like.GetComponent<UIGamePad>() : null;
        if (!hint || !vanilla || !vanilla.m_hint) return hint;
        CopyPlacement(vanilla.m_hint.transform as RectTransform, hint.transform as RectTransform);
        var from = vanilla.m_hint.GetComponentInChildren<TMP_Text>(true);
        var to = hint.GetComponentInChildren<TMP_Text>(true);
        if (!from || !to) return hint;
        CopyPlacement(from.rectTransform, to.rectTransform);
        to.enableAutoSizing = from.enableAutoSizing;
        to.fontSize = from.fontSize;
        return hint;
    }

    private static void CopyPlacement(RectTransform from, RectTransform to)
    {
        if (!from || !to) return;
        to.anchorMin = from.anchorMin;
        to.anchorMax = from.anchorMax;
        to.pivot = from.pivot;
        to.anchoredPosition = from.anchoredPosition;
        to.sizeDelta = from.sizeDelta;
    }

    private static void SetShown(GameObject go, bool shown)
    {
        if (go && go.activeSelf != shown) go.SetActive(shown);
    }

    /// <summary>
    /// Vertical stick steps through rows. Horizontal steps too, but only for tabs that list
    /// candidates. The dominant stick axis decides which one counts. Example: with five rows and
    /// row 2 chosen, down gives 3; at row 4, down clamps to 4 and nothing happens.
    /// </summary>
    private static void StepChoice()
    {
        var up = ZInput.GetButtonDown("JoyRStickUp");
        var down = ZInput.GetButtonDown("JoyRStickDown");
        var left = ZInput.GetButtonDown("JoyRStickLeft");
        var right = ZInput.GetButtonDown("JoyRStickRight");
        if (!(up || down || left || right) || _rowMarkers.Count == 0) return;
        // Uses unscaled time, so the throttle still works while the game is paused.
        if (Time.unscaledTime - _lastStepAt < MinStepInterval) return;

        var stick = ZInput.GetJoyRightStick();
        int delta;
        if (Mathf.Abs(stick.y) >= Mathf.Abs(stick.x))
            delta = (down ? 1 : 0) - (up ? 1 : 0);
        else
            delta = s_tab.ListsCandidates ? (right ? 1 : 0) - (left ? 1 : 0) : 0;
        if (delta == 0) return;

        var current = ChosenRow;
        var next = current >= 0 && current < _rowMarkers.Count
            ? Mathf.Clamp(current + delta, 0, _rowMarkers.Count - 1)
            : 0;
        if (next == current) return;
        var button = ForgeTabView.RowButton(_rowMarkers[next]);
        if (!button || !button.IsInteractable()) return;
        // The time is stamped only on a real step, so blocked presses do not delay the next one.
        _lastStepAt = Time.unscaledTime;
        // Invokes the row's click handler, the same path a mouse click takes.
        button.onClick.Invoke();
        ForgeTabView.EnsureVisible(_rowMarkers[next]);
        if (GamepadRumble.instance) GamepadRumble.instance.PlayGlobalSelectVibration();
    }

    private static void ScrollPool()
    {
        if (!_choice.Pool.IsShown) return;
        var stick = ZInput.GetJoyRightStick();
        float raw = 0;
        // Horizontal scrolling needs more than 0.3 of deflection and a dominant x axis. Vertical
        // scrolls the pool, inverted, only when there are no rows to step through.
        if (Mathf.Abs(stick.x) > SidewaysStick && Mathf.Abs(stick.x) > Mathf.Abs(stick.y)) raw = stick.x;
        else if (_rowMarkers.Count == 0 && Mathf.Abs(stick.y) > ScrollKit.StickDeadZone) raw = -stick.y;
        if (raw != 0) _choice.Pool.Scroll(raw, Time.deltaTime);
    }

    private static void AddTooltipFocus(InventoryGui gui)
    {
        var anchor = gui.m_playerGrid ? gui.m_playerGrid.m_tooltipAnchor : null;
        // Adds one focus object per row, so _rowFocus shares its indices with _rowMarkers.
        foreach (var marker in _rowMarkers) _rowFocus.Add(ForgeTabView.AddGamepadFocus(marker, anchor));
    }

    /// <summary>
    /// Keeps at most one focus object active: the one for the chosen row, while a controller is in
    /// use and the panel is shown.
    /// </summary>
    private static void UpdateTooltipFocus(bool active)
    {
        GameObject wanted = null;
        var index = ChosenRow;
        if (active && IsActive && _panel && _panel.gameObject.activeSelf &&
            index >= 0 && index < _rowFocus.Count)
            wanted = _rowFocus[index];
        if (wanted == _shownFocus) return;
        if (_shownFocus) _shownFocus.SetActive(false);
        if (wanted) wanted.SetActive(true);
        _shownFocus = wanted;
    }

    private static void ClearTooltipFocus()
    {
        if (_shownFocus) _shownFocus.SetActive(false);
        _shownFocus = null;
    }

    // a provider may report no glyph for a button: then the hint names no key
    internal static string ChooseEffectHint()
    {
        // Without exclusive gamepad input, returns the plain key. With a gamepad and a glyph,
        // returns text already localized with the glyph.
        if (!ZInput.IsExclusiveGamepadActive()) return "$foe_ui_choose_effect";
        var glyph = GamepadHints.Glyph("rightStick");
        return glyph.Length > 0 ? TextStyle.L("$foe_ui_choose_effect_gamepad", glyph) : "$foe_ui_choose_effect";
    }
}

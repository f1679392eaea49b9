namespace ForgeOfEnchantment.UI;

using System.Collections.Generic;
using ForgeOfEnchantment.Core;
using ForgeOfEnchantment.Core.Catalogs;
using ForgeOfEnchantment.Integration;
using ForgeOfEnchantment.Style;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The "Remove" tab: destroys the trophy in one chosen filled socket.
///
/// Lists socketable gear with at least one filled socket. The choice rows are the
/// gear's filled sockets; choosing one marks it as removed in the socket preview and
/// names the destroyed effect. The recipe shown is the shared socket recipe.
/// </summary>
internal sealed class RemoveTab : ForgeTabMode
{
    /// <summary>
    /// -1 means no socket is chosen. Every read checks the index against the current filled count
    /// before using it.
    /// </summary>
    private int _filled = -1;

    public override ForgeTab.Mode Mode => ForgeTab.Mode.Remove;
    public override string LabelKey => "$foe_tab_remove";
    public override string EmptyGearKey => "$foe_ui_empty_filled";
    public override string EmptyChoicesKey => "$foe_ui_no_filled";
    public override int ChosenRow => _filled;

    public override void ResetChoice() => _filled = -1;

    public override bool ListsItem(Player player, ItemDrop.ItemData item, out Recipe recipe, out bool canPay)
    {
        recipe = null;
        canPay = true;
        // Filled only: gear without a trophy has nothing to remove.
        if (!SocketRules.IsSocketable(item) || ItemSockets.Read(item).Filled.Count == 0) return false;

        recipe = SocketRecipeCache.GetDisplay(item);
        return recipe != null;
    }

    public override void BeforeFrame(InventoryGui gui, ItemDrop.ItemData item)
    {
        // The bar's maximum may exceed the craft duration: advance the timer faster so
        // the bar still fills within the craft's own duration.
        float span = gui.m_craftProgressBar.m_maxValue;
        // The timer > 0 check limits this to a running craft, and the duration check keeps the
        // division away from zero. With a bar maximum of 3 and a craft duration of 1.5, each frame
        // adds one extra deltaTime.
        if (gui.m_craftTimer > 0f && gui.m_craftDuration > 0f && span > gui.m_craftDuration)
            gui.m_craftTimer += UnityEngine.Time.deltaTime * (span / gui.m_craftDuration - 1f);
    }

    public override void SocketRowPreview(
        Player player, ItemDrop.ItemData item,
        out TrophySocket ghost, out int removed, out int revealing)
    {
        ghost = null;
        revealing = -1;
        // A chosen index past the filled count, for example after the filled list shrank, marks
        // nothing as removed.
        removed = _filled >= 0 && _filled < ItemSockets.Read(item).Filled.Count ? _filled : -1;
    }

    public override int FillChoices(ForgeTab.ChoiceRows rows, InventoryGui gui, Player player, ItemDrop.ItemData item)
    {
        SocketData data = ItemSockets.Read(item);
        for (int i = 0; i < data.Filled.Count; i++)
        {
            // Copied per pass so each row's click captures its own socket index.
            int index = i;
            TrophySocket socket = data.Filled[i];
            rows.Add(new ForgeTabView.RowSpec
            {
                Icon = ItemPrefabs.Icon(socket.TrophyPrefab),
                Name = SocketText.ListLabel(socket),
                Quality = socket.Rarity,
                QualityIsRarity = true,
                Scars = socket.Scars,
                GroupColor = SocketText.GroupColor(socket.TrophyPrefab),
                TooltipTopic = ItemPrefabs.SharedName(socket.TrophyPrefab),
                TooltipText = ItemTooltip.SetTrophyTooltip(socket),
                OnClick = () => Choose(index),
            });
        }

        return data.Filled.Count;
    }

    public override TabTexts Texts(InventoryGui gui, Player player, ItemDrop.ItemData item, SocketData data)
    {
        if (data.Filled.Count == 0) return new TabTexts("$foe_ui_no_filled", "$foe_btn_destroy", false);
        if (_filled < 0 || _filled >= data.Filled.Count)
            return new TabTexts("$foe_ui_choose_filled", "$foe_btn_destroy", false);

        return new TabTexts("$foe_ui_remove_ready", "$foe_btn_destroy", true);
    }

    /// <summary>
    /// Indexes _filled unchecked, so it needs a chosen socket that is still in range.
    /// </summary>
    public override string Preview(ItemDrop.ItemData item, SocketData data) =>
        SocketText.Preview(data.Filled[_filled]);

    public override HuntGroupPlan HuntGroupChange(
        Player player, ItemDrop.ItemData item, SocketData data)
    {
        // Forecasts the hunt groups with the chosen socket's trophy taken out.
        if (_filled < 0 || _filled >= data.Filled.Count) return null;
        // The forecast compares every filled trophy now against the same list without the chosen
        // one.
        List<string> active = new List<string>();
        List<string> after = new List<string>();
        for (int i = 0; i < data.Filled.Count; i++)
        {
            active.Add(data.Filled[i].TrophyPrefab);
            if (i != _filled) after.Add(data.Filled[i].TrophyPrefab);
        }

        // The last argument names the single trophy being taken out.
        return HuntGroupForecast.Trophies(item, active, after, data.OpenSockets, new[] { data.Filled[_filled].TrophyPrefab });
    }

    /// <summary>
    /// With no socket chosen, DestroyTrophy is never called.
    /// </summary>
    public override bool Execute(InventoryGui gui, Player player, ItemDrop.ItemData item) =>
        _filled >= 0 && ForgeActions.DestroyTrophy(player, item, _filled);

    // Marks the chosen row and repaints the highlights.
    private void Choose(int index)
    {
        _filled = index;
        ForgeTab.RefreshHighlights();
    }
}

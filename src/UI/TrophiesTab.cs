namespace ForgeOfEnchantment.UI;

using System.Collections.Generic;
using System.Linq;
using ForgeOfEnchantment.Balance;
using ForgeOfEnchantment.Core;
using ForgeOfEnchantment.Core.Catalogs;
using ForgeOfEnchantment.Integration;
using ForgeOfEnchantment.Style;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The "Trophies" tab: filling sockets from the player's trophies, then choosing a
/// pending socket's effect.
///
/// Lists socketable gear with a free socket, a pending choice, or the roll on display;
/// gear with a pending choice sorts first. Without a pending socket the choice rows are
/// the player's trophies; with one, they are that socket's offered effects.
///
/// The craft click does the work: a pending pick commits its effect, and an insert
/// places the trophy and starts the roll show. Execute completes the show once the
/// craft finishes.
/// </summary>
internal sealed class TrophiesTab : ForgeTabMode
{
    // The highlighted row and the chosen candidate of a pending socket.
    private int _rowIndex = -1;
    /// <summary>
    /// Index into the pending socket's candidates. -1 means none is chosen.
    /// </summary>
    private int _candidate = -1;

    // The trophy picked for the next insert.
    private ItemDrop.ItemData _trophy;
    // Why the last insert was refused; shown in place of the ready text.
    private string _reasonKey;
    // Set when the craft click already committed the step without a running roll.
    private bool _committed;
    // Whether the rows currently list a pending socket's candidates.
    private bool _listsCandidates;

    public override ForgeTab.Mode Mode => ForgeTab.Mode.Insert;
    public override string LabelKey => "$foe_tab_trophies";
    public override bool HintInPreview => true;
    public override string EmptyGearKey => "$foe_ui_empty_insert";
    public override string EmptyChoicesKey => "$foe_ui_no_trophies";
    public override int ChosenRow => _rowIndex;
    public override bool ListsCandidates => _listsCandidates;
    public override bool ListState => RollShow.IsRunning;

    public override string LivePreview => RollShow.HasShow ? RollShow.Text() : null;

    public override void ResetChoice()
    {
        _trophy = null;
        _rowIndex = -1;
        _candidate = -1;
        _reasonKey = null;
    }

    public override bool ListsItem(Player player, ItemDrop.ItemData item, out Recipe recipe, out bool canPay)
    {
        recipe = null;
        canPay = true;
        if (!SocketRules.IsSocketable(item)) return false;

        SocketData data = ItemSockets.Read(item);
        // Only gear with a free socket, a pending choice, or the roll on display.
        if (data.FreeSockets == 0 && !data.HasPending && item != RollShow.Item) return false;

        recipe = SocketRecipeCache.GetDisplay(item);
        return recipe != null;
    }

    public override IEnumerable<ItemDrop.ItemData> Order(IEnumerable<ItemDrop.ItemData> items) =>
        items.OrderBy(item => ItemSockets.Read(item).HasPending ? 0 : 1);

    public override void BeforeFrame(InventoryGui gui, ItemDrop.ItemData item)
    {
        // A pending socket with no show running gets its landed reels restored.
        if (RollShow.IsRunning || RollShow.HasShow && RollShow.Item == item) return;
        SocketData data = ItemSockets.Read(item);
        if (!data.HasPending) return;

        // PendingIndex indexes into Filled.
        TrophySocket pending = data.Filled[data.PendingIndex];
        RollShow.ShowLanded(item, data.PendingIndex, pending.TrophyPrefab, pending.Rarity, pending.Candidates);
    }

    public override void SocketRowPreview(
        Player player, ItemDrop.ItemData item,
        out TrophySocket ghost, out int removed, out int revealing)
    {
        removed = -1;
        // The socket the running roll is revealing, on the gear it runs for.
        revealing = RollShow.IsRunning && item == RollShow.Item ? RollShow.SocketIndex : -1;
        // No ghost while a socket is being revealed, with no trophy picked, or when the insert
        // would be refused.
        if (revealing >= 0 || _trophy == null || !SocketRules.CanInsert(item, _trophy, player, out _)) { ghost = null; return; }

        // Ghost of the picked trophy in the next socket.
        ghost = TrophySocket.Set(SocketRules.TrophyPrefabName(_trophy), SocketRules.Rarity(_trophy));
    }

    public override int FillChoices(ForgeTab.ChoiceRows rows, InventoryGui gui, Player player, ItemDrop.ItemData item)
    {
        _listsCandidates = false;
        // A pending socket lists its candidates instead of the trophies.
        bool pending = ItemSockets.Read(item).HasPending;
        // Hold the rows mid-roll; -1 keeps the page.
        if (pending && RollShow.IsRunning) return -1;

        _listsCandidates = pending;
        return pending ? FillCandidates(rows, item) : FillTrophies(rows, player, item);
    }

    private int FillTrophies(ForgeTab.ChoiceRows rows, Player player, ItemDrop.ItemData item)
    {
        // Usable trophies first, then by hunt group and name. Collected first so the
        // insert gate runs once per trophy, not on every comparison.
        List<TrophyChoice> choices = new List<TrophyChoice>();
        foreach (ItemDrop.ItemData candidate in player.GetInventory().GetAllItems())
        {
            if (!SocketRules.IsTrophy(candidate)) continue;

            string prefab = SocketRules.TrophyPrefabName(candidate);
            choices.Add(new TrophyChoice
            {
                Item = candidate,
                Prefab = prefab,
                Usable = SocketRules.CanInsert(item, candidate, player, out _),
                GroupOrder = (int?)SocketText.GroupOf(prefab) ?? int.MaxValue,
                Name = TextStyle.L(candidate.m_shared.m_name),
            });
        }

        choices.Sort(TrophyChoice.Compare);
        foreach (TrophyChoice choice in choices)
        {
            // Read before Add, so it is the index of the row being added.
            int rowIndex = rows.Count;
            rows.Add(new ForgeTabView.RowSpec
            {
                Icon = choice.Item.GetIcon(),
                Name = choice.Name,
                Quality = choice.Item.m_quality,
                QualityIsRarity = true,
                GroupColor = SocketText.GroupColor(choice.Prefab),
                TooltipTopic = choice.Item.m_shared.m_name,
                TooltipText = choice.Item.GetTooltip(-1),

                // A trophy that doesn't fit still picks; the texts then give the reason.
                Usable = choice.Usable,
                OnClick = () => ChooseTrophy(choice.Item, rowIndex),
            });
        }

        return choices.Count;
    }

    private int FillCandidates(ForgeTab.ChoiceRows rows, ItemDrop.ItemData item)
    {
        SocketData data = ItemSockets.Read(item);
        TrophySocket pending = data.Filled[data.PendingIndex];
        Sprite trophyIcon = ItemPrefabs.Icon(pending.TrophyPrefab);
        for (int i = 0; i < pending.Candidates.Count; i++)
        {
            int index = i;
            rows.Add(new ForgeTabView.RowSpec
            {
                Icon = trophyIcon,
                Name = SocketText.CandidateText(pending.Candidates[i], pending.Rarity),
                Quality = pending.Rarity,
                QualityIsRarity = true,
                GroupColor = SocketText.GroupColor(pending.TrophyPrefab),
                OnClick = () => ChooseCandidate(index),
            });
        }

        return pending.Candidates.Count;
    }

    // Recipe-row texts by state: a pending socket asks for its choice, a fitting
    // trophy enables the insert, and the other states hold the craft with a reason.
    public override TabTexts Texts(InventoryGui gui, Player player, ItemDrop.ItemData item, SocketData data)
    {
        TabTexts texts;
        if (data.HasPending)
        {
            // A candidate picked before the roll ends does not enable the craft.
            bool chosen = _candidate >= 0 && !RollShow.IsRunning;
            texts = new TabTexts(
                chosen ? "" : ForgeTab.ChooseEffectHint(),
                "$foe_btn_choose",
                chosen);
        }
        else if (data.IsEmpty) texts = new TabTexts("$foe_ui_no_sockets", "$foe_btn_insert", false);
        else if (data.FreeSockets == 0) texts = new TabTexts("", "$foe_btn_insert", false);
        else if (_trophy == null) texts = new TabTexts("$foe_ui_choose_trophy", "$foe_btn_insert", false);
        else if (_reasonKey != null) texts = new TabTexts(_reasonKey, "$foe_btn_insert", false);
        else if (!SocketRules.CanInsert(item, _trophy, player, out string reason))
            texts = new TabTexts(reason, "$foe_btn_insert", false);
        else texts = new TabTexts("", "$foe_btn_insert", true);

        // No hint under a running roll.
        if (RollShow.IsRunning) texts.Hint = "";
        return texts;
    }

    // Forecast only when the picked trophy fits; a candidate pick forecasts nothing.
    public override HuntGroupPlan HuntGroupChange(
        Player player, ItemDrop.ItemData item, SocketData data)
    {
        if (data.HasPending || _trophy == null
            || !SocketRules.CanInsert(item, _trophy, player, out _)) return null;

        List<string> active = new List<string>();
        foreach (TrophySocket filled in data.Filled) active.Add(filled.TrophyPrefab);

        string prefab = SocketRules.TrophyPrefabName(_trophy);
        // The forecast after the insert is the current trophies plus the picked one.
        List<string> after = new List<string>(active) { prefab };
        return HuntGroupForecast.Trophies(
            item, active, after, data.OpenSockets, new[] { prefab });
    }

    public override string Preview(ItemDrop.ItemData item, SocketData data)
    {
        // This branch needs _trophy set. The pending branch below needs _candidate to be 0 or
        // more.
        if (!data.HasPending)
            return SocketText.InsertPreview(SocketRules.TrophyPrefabName(_trophy), SocketRules.Rarity(_trophy));

        TrophySocket pending = data.Filled[data.PendingIndex];
        return SocketText.ColoredName(pending.TrophyPrefab)
            + "\n" + SocketText.CandidateText(pending.Candidates[_candidate], pending.Rarity);
    }

    public override void ShowBottom(ChoicePanel panel, InventoryGui gui, ItemDrop.ItemData item, SocketData data)
    {
        panel.Merge.Hide();
        if (RollShow.HasShow)
        {
            panel.Pool.Hide();
            // While the choice is owed, the reels mark the player's current pick. Afterwards they
            // mark the committed one.
            RollShow.Render(panel.Reels, data.HasPending ? _candidate : RollShow.Chosen, data.HasPending);
        }
        else
        {
            panel.Reels.Hide();
            panel.Pool.Show(gui, item, _trophy);
        }
    }

    // The craft click does the step: a pending pick commits its effect; an insert
    // places the trophy and starts the roll show.
    public override void CraftStarted(InventoryGui gui, Player player)
    {
        ItemDrop.ItemData item = gui.m_craftUpgradeItem;
        _committed = false;
        // With no item, or a roll already running, the timer is left untouched.
        if (item == null || RollShow.IsRunning) return;

        if (ItemSockets.Read(item).HasPending)
        {
            int pickRow = _candidate;
            if (pickRow < 0 || ForgeActions.TryChoose(player, item, pickRow) == null)
            {
                // A negative timer cancels the craft, as with a refused insert below.
                gui.m_craftTimer = -1f;
                return;
            }

            RollShow.Chosen = pickRow;
            _committed = true;
            // Setting the timer to the bar maximum finishes the craft at once, because no roll is
            // shown for a committed pick.
            gui.m_craftTimer = gui.m_craftProgressBar.m_maxValue;
        }
        else
        {
            if (_trophy == null)
            {
                gui.m_craftTimer = -1f;
                return;
            }

            string prefab = SocketRules.TrophyPrefabName(_trophy);
            int rarity = SocketRules.Rarity(_trophy);
            // The pool as it stands before this insert.
            List<string> poolLabels = SocketText.PoolLabels(item, rarity);

            // A refused insert cancels the craft and keeps the reason for the texts.
            if (!ForgeActions.TryInsert(player, item, _trophy, out TrophySocket inserted, out _reasonKey))
            {
                gui.m_craftTimer = -1f;
                return;
            }
            // This assumes the inserted socket is appended last in Filled.
            int index = ItemSockets.Read(item).Filled.Count - 1;

            // Several candidates show the full roll, and a single effect shows a one-reel roll. A
            // socket with no effect commits with no show at all.
            if (inserted.IsPending)
                RollShow.Start(item, index, prefab, rarity, inserted.Candidates, poolLabels);
            else if (inserted.Effect.HasValue)
                RollShow.Start(item, index, prefab, rarity,
                    new[] { new EffectCandidate(inserted.Effect.Value, inserted.Roll) }, poolLabels);
            else
                _committed = true;
        }

        // Only reached after a successful step. Every cancelled path returns earlier and keeps the
        // player's picks.
        ForgeTab.ResetChoices();
    }

    public override bool Execute(InventoryGui gui, Player player, ItemDrop.ItemData item)
    {
        // Only a craft click that started a roll or committed a step completes here.
        if (!RollShow.IsRunning && !_committed) return false;

        RollShow.Complete();
        _committed = false;
        // Once no choice is owed, teach the topic for the kind of gear just socketed.
        if (!EffectsWait(item))
            Compendium.Teach(
                ForgeBalance.SynergiesEnabled && ItemTraits.Slot(item).GetValueOrDefault() == ItemSlot.Cape
                    ? Compendium.Topic.Synergies
                    : Compendium.Topic.HuntGroups);
        return true;
    }

    // A pending socket still owes its choice.
    public override bool EffectsWait(ItemDrop.ItemData item) => ItemSockets.Read(item).HasPending;

    // Picking a trophy clears a landed show unless a roll is still running.
    private void ChooseTrophy(ItemDrop.ItemData trophy, int rowIndex)
    {
        // A running roll is kept. Only a landed show is cleared.
        if (!RollShow.IsRunning) RollShow.Clear();
        _trophy = trophy;
        _rowIndex = rowIndex;
        _reasonKey = null;
        ForgeTab.RefreshHighlights();
    }

    public void ChooseCandidate(int index)
    {
        // No choosing while the reels are running.
        if (RollShow.IsRunning) return;

        _candidate = index;
        // Candidate rows are the only rows listed, so the row index equals the candidate index.
        _rowIndex = index;
        ForgeTab.RefreshHighlights();
    }

    // Usable over not usable, then hunt group, then name, best quality last.
    private sealed class TrophyChoice
    {
        public ItemDrop.ItemData Item;
        public string Prefab;
        public bool Usable;
        public int GroupOrder;
        public string Name;

        public static int Compare(TrophyChoice a, TrophyChoice b)
        {
            // Usable first, then ascending hunt group order, then ordinal name.
            if (a.Usable != b.Usable) return a.Usable ? -1 : 1;
            if (a.GroupOrder != b.GroupOrder) return a.GroupOrder.CompareTo(b.GroupOrder);

            int byName = string.Compare(a.Name, b.Name, System.StringComparison.Ordinal);
            // Equal names put the higher quality first.
            return byName != 0 ? byName : b.Item.m_quality.CompareTo(a.Item.m_quality);
        }
    }
}

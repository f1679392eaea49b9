/*
 * Defines the contract for one forge tab and implements the merge tab. `ForgeTabMode` has abstract
 * members that every tab must supply: its mode, localization keys, chosen row, gear filter, choice
 * rows, texts and the craft action. Its virtual hooks fall back to doing nothing or returning
 * false, null or an empty string. `MergeTab` lists socketable gear with at least one filled socket
 * and a merge recipe, then offers inventory items that can merge with it as choice rows. Clicking
 * a row stores the target that `Texts`, `ShowBottom`, `HuntGroupChange` and `Execute` later read,
 * and `ResetChoice` clears it.
 */
using System.Collections.Generic;
using ForgeOfEnchantment.Core;
using ForgeOfEnchantment.Core.Catalogs;
using ForgeOfEnchantment.Integration;
using ForgeOfEnchantment.Style;
using UnityEngine;
using UnityEngine.Events;

namespace ForgeOfEnchantment.UI
{
    // One tab's behavior; optional features are hooks with no-op defaults.
    internal struct TabTexts
    {
        /// <summary>
        /// `Hint` may hold several lines joined with newlines, as the merge tab builds it;
        /// `Enabled` is what the merge tab sets from whether the player can pay.
        /// </summary>
        public string Hint;
        public string ButtonKey;
        public bool Enabled;

        public TabTexts(string hint, string buttonKey, bool enabled)
        {
            Hint = hint;
            ButtonKey = buttonKey;
            Enabled = enabled;
        }
    }

    internal abstract class ForgeTabMode
    {
        public abstract ForgeTab.Mode Mode { get; }
        public abstract string LabelKey { get; }
        public abstract string EmptyGearKey { get; }
        public abstract string EmptyChoicesKey { get; }

        // Whether that gear's vanilla cost drives the craft button.
        public virtual bool HasCost { get => false; }

        public virtual bool HintInPreview { get => false; }
        public virtual bool ListsCandidates { get => false; }
        public virtual bool ListState { get => false; }

        // Optional vanilla stat line in the list panel.
        public virtual string LivePreview { get => null; }
        /// <summary>
        /// The merge tab returns -1 here while nothing is chosen.
        /// </summary>
        public abstract int ChosenRow { get; }

        public virtual void Opened() { }
        public abstract void ResetChoice();
        /// <summary>
        /// The default keeps the list in the order it was given.
        /// </summary>
        public virtual IEnumerable<ItemDrop.ItemData> Order(IEnumerable<ItemDrop.ItemData> items) => items;

        public virtual void BeforeFrame(InventoryGui gui, ItemDrop.ItemData item) { }
        /// <summary>
        /// Out values of null and -1 are the default meaning of no socket preview for this row.
        /// </summary>
        public virtual void SocketRowPreview(Player player, ItemDrop.ItemData item, out TrophySocket ghost, out int removed, out int revealing)
        {
            ghost = null;
            removed = -1;
            revealing = -1;
        }
        /// <summary>
        /// Decides whether gear appears in the list; recipe and `canPay` are set on every path,
        /// including rejections.
        /// </summary>
        public abstract bool ListsItem(Player player, ItemDrop.ItemData item, out Recipe recipe, out bool canPay);
        /// <summary>
        /// Appends rows to the shared collection and returns only how many this call added.
        /// </summary>
        public abstract int FillChoices(ForgeTab.ChoiceRows rows, InventoryGui gui, Player player, ItemDrop.ItemData item);
        public virtual string Preview(ItemDrop.ItemData item, SocketData data) => "";
        public abstract TabTexts Texts(InventoryGui gui, Player player, ItemDrop.ItemData item, SocketData data);
        public virtual void ShowBottom(ChoicePanel panel, InventoryGui gui, ItemDrop.ItemData item, SocketData data)
        {
            panel.Reels.Hide();
            panel.Pool.Hide();
            panel.Merge.Hide();
        }

        public virtual void CraftStarted(InventoryGui gui, Player player) { }
        public virtual bool EffectsWait(ItemDrop.ItemData item) => false;
        public virtual HuntGroupPlan HuntGroupChange(Player player, ItemDrop.ItemData item, SocketData data) => null;

        /// <summary>
        /// Returns true only when the action fully succeeded.
        /// </summary>
        public abstract bool Execute(InventoryGui gui, Player player, ItemDrop.ItemData item);
    }

    internal sealed class MergeTab : ForgeTabMode
    {
        /// <summary>
        /// A null target and a -1 row together mean no choice; `Choose` sets both and `ResetChoice`
        /// clears both.
        /// </summary>
        private ItemDrop.ItemData _target;
        private int _rowIndex = -1;

        public override ForgeTab.Mode Mode { get => ForgeTab.Mode.Merge; }
        public override string LabelKey { get => "$foe_tab_merge"; }
        public override bool HasCost { get => true; }
        public override string EmptyGearKey { get => "$foe_ui_empty_filled"; }
        public override string EmptyChoicesKey { get => "$foe_ui_no_targets"; }
        public override int ChosenRow { get => _rowIndex; }

        /// <summary>
        /// Opening the merge tab teaches the scars topic.
        /// </summary>
        public override void Opened() { Compendium.Teach(Compendium.Topic.Scars); }
        public override void ResetChoice() { _target = null; _rowIndex = -1; }

        public override bool ListsItem(Player player, ItemDrop.ItemData item, out Recipe recipe, out bool canPay)
        {
            recipe = null;
            canPay = true;
            // Non-socketable gear is rejected before its sockets are read.
            if (!SocketRules.IsSocketable(item)) return false;

            int filled = ItemSockets.Read(item).Filled.Count;
            // Gear without a filled socket has nothing to merge.
            if (filled == 0) return false;

            // The recipe depends on the filled count, and the item is listed only when a recipe
            // exists.
            recipe = SocketRecipeCache.GetMerge(item, filled);
            canPay = ForgeCost.CanPay(player, recipe);
            return recipe != null;
        }

        public override int FillChoices(ForgeTab.ChoiceRows rows, InventoryGui gui, Player player, ItemDrop.ItemData source)
        {
            // Rows may already be present, so the count is measured from here; with 3 existing
            // rows and 2 candidates, this returns 2.
            int before = rows.Count;
            foreach (ItemDrop.ItemData candidate in player.GetInventory().GetAllItems())
            {
                if (!SocketRules.CanMerge(source, candidate, out string _)) continue;

                // Captured per iteration so each row's click handler selects its own index.
                int rowIndex = rows.Count;
                rows.Add(new ForgeTabView.RowSpec
                {
                    Icon = candidate.GetIcon(),
                    Name = TextStyle.L(candidate.m_shared.m_name),
                    Quality = candidate.m_quality,
                    TooltipTopic = candidate.m_shared.m_name,
                    TooltipText = candidate.GetTooltip(-1),
                    OnClick = () => Choose(candidate, rowIndex),
                });
            }

            return rows.Count - before;
        }

        public override TabTexts Texts(InventoryGui gui, Player player, ItemDrop.ItemData item, SocketData data)
        {
            List<string> warnings = new List<string>();
            bool canPay = false;
            // With no target, `canPay` stays false, so the button is disabled.
            if (_target != null)
            {
                // The stored target is rechecked on every call, and a failed check shows its
                // reason instead of enabling the button.
                if (!SocketRules.CanMerge(item, _target, out string reason)) warnings.Add(TextStyle.L(reason));
                else canPay = ForgeCost.CanPay(player, gui.m_selectedRecipe.Recipe);
            }

            // Scar warnings depend on the source's highest scar count, whether or not a target is
            // chosen.
            int scars = data.MaxScars;
            // The break warning appears only when the current rules give this scar count a break
            // chance above zero.
            if (Core.ForgeRules.Current.MergeOdds(scars).BreakChance > 0f) warnings.Add(TextStyle.L("$foe_ui_warning_merge"));
            if (scars > 0) warnings.Add(TextStyle.L("$foe_ui_warning_merge_scars"));
            return new TabTexts(string.Join("\n", warnings), "$foe_btn_merge", canPay);
        }

        public override void ShowBottom(ChoicePanel panel, InventoryGui gui, ItemDrop.ItemData item, SocketData data)
        {
            panel.Reels.Hide();
            panel.Pool.Hide();
            // Unlike the base default, the merge panel is shown with the current target, which may
            // be null.
            panel.Merge.Show(gui, item, _target);
        }

        public override HuntGroupPlan HuntGroupChange(Player player, ItemDrop.ItemData item, SocketData data)
        {
            // A forecast exists only for a target that can still merge; otherwise null means no
            // change.
            return _target != null && SocketRules.CanMerge(item, _target, out _)
                ? HuntGroupForecast.Merge(item, _target)
                : null;
        }

        public override bool Execute(InventoryGui gui, Player player, ItemDrop.ItemData item)
        {
            if (_target == null) return false;
            // A null outcome sends no message.
            SocketOutcome? outcome = ForgeActions.TryMerge(player, item, _target, gui.m_craftRecipe, out bool unscarred);
            // A message is sent for every outcome, including failures, but only `Success` counts
            // as done.
            if (outcome.HasValue) ForgeMessages.Merged(player, item, _target, outcome.Value, unscarred);
            return outcome == SocketOutcome.Success;
        }

        private void Choose(ItemDrop.ItemData target, int rowIndex)
        {
            _target = target;
            _rowIndex = rowIndex;
            // Rows are refreshed so the new choice is highlighted.
            ForgeTab.RefreshHighlights();
        }
    }
}

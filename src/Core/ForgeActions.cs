/*
 * Carries out forge actions on items: opening a socket, merging one item's sockets into another,
 * inserting a trophy, choosing a pending candidate, and overwriting or removing socket data.
 * SocketsChanged is raised after each change. Paid actions check their inputs and inventory, note
 * whether the cost is cheated, and pay through ForgeCost. They then roll against ForgeRules odds
 * with a seed built from a salt, the item's prefab name and a step. Most changes read socket data
 * with ItemSockets.Read, derive a new value through its With methods and write it back. A broken
 * outcome destroys the item and gives a refund.
 */
using System;
using System.Collections.Generic;
using ForgeOfEnchantment.Core.Catalogs;

namespace ForgeOfEnchantment.Core
{
    public static class ForgeActions
    {
        public static event Action<Player, ItemDrop.ItemData> SocketsChanged;

        static readonly int OpenSalt = StringExtensionMethods.GetStableHashCode("foe_open_socket");
        static readonly int MergeSalt = StringExtensionMethods.GetStableHashCode("foe_merge");
        static readonly int ScarSkipSalt = StringExtensionMethods.GetStableHashCode("foe_merge_scars");

        /// <summary>
        /// Returns null without paying or rolling when an input is missing, the item cannot take
        /// another socket, or it is not in the inventory; past payment the cost is spent whatever
        /// the outcome.
        /// </summary>
        public static SocketOutcome? TryOpenSocket(Player player, ItemDrop.ItemData item, Recipe costRecipe)
        {
            if (player == null || item == null || costRecipe == null)
                return null;
            if (!SocketRules.CanOpenSocket(item))
                return null;
            if (!player.GetInventory().ContainsItem(item))
                return null;

            // Queried before TryPay consumes anything; the result only reaches the refund given on
            // a break.
            var noCost = player.GetInventory().ItemCheated(costRecipe.m_resources);
            if (!ForgeCost.TryPay(player, costRecipe))
                return null;

            var socketData = ItemSockets.Read(item);
            // Odds and seed use the number of the socket being opened, e.g. 2 already open gives
            // step 3.
            var step = socketData.OpenSockets + 1;

            var outcome = Roll(player, ForgeRules.Current.SocketOdds(step), Seed(OpenSalt, item, step));
            if (outcome == SocketOutcome.Success)
                ItemSockets.Write(item, socketData.WithOpened());
            else if (outcome == SocketOutcome.Broke)
                Break(player, item, noCost);

            SocketsChanged?.Invoke(player, item);
            return outcome;
        }

        public static SocketOutcome? TryMerge(
            Player player, ItemDrop.ItemData source, ItemDrop.ItemData target, Recipe costRecipe, out bool unscarred)
        {
            unscarred = false;
            if (player == null || costRecipe == null || !SocketRules.CanMerge(source, target, out _))
                return null;

            var inventory = player.GetInventory();
            if (!inventory.ContainsItem(source) || !inventory.ContainsItem(target))
                return null;

            var noCost = inventory.ItemCheated(costRecipe.m_resources);
            if (!ForgeCost.TryPay(player, costRecipe))
                return null;

            var consumed = ItemSockets.Read(source);
            // Odds and seed depend on the source's MaxScars; the seed also depends on the target's
            // prefab name.
            var outcome = Roll(player, ForgeRules.Current.MergeOdds(consumed.MaxScars),
                Seed(MergeSalt, target, consumed.MaxScars));

            if (outcome == SocketOutcome.Success)
            {
                // A second roll with its own salt decides whether transferred sockets skip the
                // added scar.
                unscarred = SocketAttempt.SkipsScars(ForgeRules.Current.ScarSkipChance,
                    player.GetItemUpgradeChance(Seed(ScarSkipSalt, target, consumed.MaxScars)));

                var into = ItemSockets.Read(target);
                foreach (var transferred in consumed.Filled)
                    into = into.WithInserted(unscarred ? transferred : transferred.WithScar());

                ItemSockets.Write(target, into);
                Destroy(player, source);
            }
            else if (outcome == SocketOutcome.Broke)
            {
                Destroy(player, source);
                Break(player, target, noCost);
            }

            // Both items are reported even when the source has been removed.
            SocketsChanged?.Invoke(player, source);
            SocketsChanged?.Invoke(player, target);
            return outcome;
        }

        static void Destroy(Player player, ItemDrop.ItemData item)
        {
            player.UnequipItem(item, triggerEquipEffects: true);
            player.GetInventory().RemoveItem(item);
        }

        static void Break(Player player, ItemDrop.ItemData item, bool costCheated)
        {
            Destroy(player, item);
            BreakRefund.Give(player, item, costCheated);
        }

        static SocketOutcome Roll(Player player, SocketOdds odds, int seed)
        {
            // With debug mode and cheats on, every attempt succeeds without a roll.
            if (Player.m_debugMode && Console.instance != null && Console.instance.IsCheatsEnabled())
                return SocketOutcome.Success;

            return SocketAttempt.Resolve(odds, player.GetItemUpgradeChance(seed));
        }

        /// <summary>
        /// Sums the salt, the stable hash of the item's prefab name (0 when there is none) and the
        /// step, so the same item kind and step feed the same seed.
        /// </summary>
        static int Seed(int salt, ItemDrop.ItemData item, int step) =>
            salt + (ItemPrefabs.Name(item)?.GetStableHashCode() ?? 0) + step;

        public static bool TryInsert(
            Player player, ItemDrop.ItemData item, ItemDrop.ItemData trophy, out TrophySocket placed, out string reasonKey)
        {
            placed = null;
            if (!SocketRules.CanInsert(item, trophy, player, out reasonKey))
                return false;

            var inventory = player.GetInventory();
            if (!inventory.ContainsItem(item) || !inventory.ContainsItem(trophy))
            {
                reasonKey = "$foe_reason_not_in_inventory";
                return false;
            }

            var prefab = SocketRules.TrophyPrefabName(trophy);
            var rarity = SocketRules.Rarity(trophy);
            var data = ItemSockets.Read(item);

            // Boss trophies go in without an effect draw.
            if (SocketRules.IsBossTrophy(prefab))
            {
                placed = TrophySocket.Set(prefab, rarity);
            }
            else
            {
                var catalog = ForgeCatalog.Current;
                HuntGroup? home = catalog.TryGetHuntGroup(prefab, out var group) ? group : (HuntGroup?)null;

                // Draws up to Reels distinct effects, leaning toward the trophy's hunt group when
                // it has one and excluding keys the item already holds.
                var drawn = EffectPool.Draw(ForgeRules.RollableEffects(), ItemTraits.ForPool(item), rarity,
                    home, SocketEffects.TakenKeys(data, catalog), ForgeRules.Current.Reels,
                    ForgeRules.Current.HomeShare, () => UnityEngine.Random.value);
                // With nothing drawable, the trophy is kept and the item is left unchanged.
                if (drawn.Count == 0)
                {
                    reasonKey = "$foe_reason_no_effect";
                    return false;
                }

                var candidates = new List<EffectCandidate>();
                foreach (var pick in drawn)
                    candidates.Add(new EffectCandidate(pick, UnityEngine.Random.value));

                // A single draw is fixed at once; several become a pending socket that TryChoose
                // resolves later.
                placed = candidates.Count == 1
                    ? TrophySocket.Set(prefab, rarity, candidates[0].Pick, candidates[0].Roll)
                    : TrophySocket.Pending(prefab, rarity, candidates);
            }

            // Removes one trophy by shared name and quality rather than the exact stack passed in.
            inventory.RemoveItem(trophy.m_shared.m_name, 1, trophy.m_quality);
            ItemSockets.Write(item, data.WithInserted(placed));
            SocketsChanged?.Invoke(player, item);
            return true;
        }

        public static TrophySocket TryChoose(Player player, ItemDrop.ItemData item, int candidateIndex)
        {
            if (player == null || item == null || !player.GetInventory().ContainsItem(item))
                return null;

            var data = ItemSockets.Read(item);
            var slot = data.PendingIndex;
            // A negative PendingIndex means no socket awaits a choice; the candidate index must
            // fall within that socket's candidates.
            if (slot < 0 || candidateIndex < 0 || candidateIndex >= data.Filled[slot].Candidates.Count)
                return null;

            var chosen = data.Filled[slot].WithChoice(candidateIndex);
            ItemSockets.Write(item, data.WithReplaced(slot, chosen));
            SocketsChanged?.Invoke(player, item);
            return chosen;
        }

        /// <summary>
        /// Writes the data as given, with no checks or cost.
        /// </summary>
        public static void SetSockets(Player player, ItemDrop.ItemData item, SocketData data)
        {
            ItemSockets.Write(item, data);
            SocketsChanged?.Invoke(player, item);
        }

        /// <summary>
        /// Removes a filled socket without cost or refund; returns false for an index outside the
        /// filled list.
        /// </summary>
        public static bool DestroyTrophy(Player player, ItemDrop.ItemData item, int filledIndex)
        {
            var data = ItemSockets.Read(item);
            if (filledIndex < 0 || filledIndex >= data.Filled.Count)
                return false;

            ItemSockets.Write(item, data.WithRemoved(filledIndex));
            SocketsChanged?.Invoke(player, item);
            return true;
        }
    }
}

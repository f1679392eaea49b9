/*
 * Console cheat commands for testing the forge. Each command forwards its parsed arguments to a
 * private Run, which acts on the local player. The socket commands read an item's sockets with
 * ItemSockets.Read and build the new state by reassigning WithOpened or WithInserted results. The
 * result is written back once through ForgeActions.SetSockets, so nothing persists until that
 * call. SocketCommands supplies the held item and the deduplicated list of equipped socketable
 * items.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using ForgeOfEnchantment.Core;
using ForgeOfEnchantment.Core.Catalogs;
using HarmonyLib;
using UnityEngine;

namespace ForgeOfEnchantment.Commands
{
    /// <summary>
    /// Development commands. Enter the command without the brackets.
    /// </summary>
    public static class DebugCommands
    {
        /// <summary>
        /// All six commands are registered in one call. A command left out here cannot be typed in
        /// the console.
        /// </summary>
        public static void Register() => M2Core.Commands.ModCommand.Register(
            new GiveTrophyCommand(),
            new SocketEffectCommand(),
            new OpenSocketsCommand(),
            new ClearSocketsCommand(),
            new StandCommand(),
            new TeachCommand());
    }

    internal sealed class GiveTrophyCommand : M2Core.Commands.ModCommand
    {
        public override string Name => "foe_trophy";
        public override string Help => "foe_trophy <prefab> [rarity 1-6] — gives a trophy with the given rarity";
        public override bool IsCheat => true;
        public override void Run(M2Core.Commands.CommandInput input) => Run(input.Args);

        private void Run(string[] args)
        {
            Player player = Player.m_localPlayer;
            // A missing player or a missing prefab argument prints the help line instead of adding
            // anything.
            if (player == null || args.Length < 1)
            {
                Console.instance.Print(Help);
                return;
            }

            // The rarity argument is clamped into the RarityRoll bounds, so an oversized value
            // becomes RarityRoll.Highest. A missing or non-numeric rarity falls back to
            // RarityRoll.Lowest.
            int rarity = args.Length > 1 && int.TryParse(args[1], out int r)
                ? Mathf.Clamp(r, RarityRoll.Lowest, RarityRoll.Highest) : RarityRoll.Lowest;
            // The rarity is passed as AddItem's third argument. A null result is reported as an
            // unknown prefab or a full inventory.
            var stack = player.GetInventory().AddItem(args[0], 1, rarity, 0, 0L, "", true, false);
            Console.instance.Print(stack != null
                ? $"Added {args[0]} rarity {rarity}"
                : "Unknown item or inventory full: " + args[0]);
        }
    }

    internal sealed class SocketEffectCommand : M2Core.Commands.ModCommand
    {
        /// <summary>
        /// This prefab is used when the effect has no Home group or the catalog has no icon for
        /// that group.
        /// </summary>
        private const string FallbackTrophy = "TrophyBoar";

        public override string Name => "foe_socket";
        public override string Help =>
            "foe_socket <effect> [rarity 1-6 = 6] [roll 0-100 = 100] — sets the effect "
            + "into the first equipped item it fits";
        public override bool IsCheat => true;
        /// <summary>
        /// The offered options are the ids of the rollable effects, sorted.
        /// </summary>
        public override List<string> Options() =>
            ForgeRules.RollableEffects().Select(effect => effect.Id).OrderBy(id => id).ToList();
        public override void Run(M2Core.Commands.CommandInput input) => Run(input.Args);

        private void Run(string[] args)
        {
            Player player = Player.m_localPlayer;
            if (player == null || args.Length < 1) { Console.instance.Print(Help); return; }

            ForgeCatalog catalog = ForgeCatalog.Current;
            EffectDefinition effect = catalog.FindEffect(args[0]);
            if (effect == null || !ForgeRules.IsActive(effect))
            { Console.instance.Print("Unknown or inactive effect: " + args[0]); return; }

            // Unlike foe_trophy, a missing rarity here defaults to RarityRoll.Highest.
            int rarity = args.Length > 1 && int.TryParse(args[1], out int r)
                ? Mathf.Clamp(r, RarityRoll.Lowest, RarityRoll.Highest)
                : RarityRoll.Highest;
            // The roll is entered as a percent and stored as a fraction. For example, 75 becomes
            // 0.75, 150 clamps to 1, and a missing value gives 1.
            float roll = args.Length > 2 && float.TryParse(args[2], out float x)
                ? Mathf.Clamp01(x / 100f) : 1f;
            // A rarity below the effect's MinRarity is refused before any item is examined.
            if (rarity < effect.MinRarity)
            {
                Console.instance.Print(effect.Id + " rolls from rarity " + effect.MinRarity + " on.");
                return;
            }

            // The first equipped item that passes every check wins, in the order right hand, left
            // hand, helmet, chest, legs, shoulders, utility, trinket.
            foreach (ItemDrop.ItemData item in SocketCommands.Equipped(player))
            {
                PoolItem pool = ItemTraits.ForPool(item);
                if (pool == null || !EffectPool.Fits(effect, pool, rarity)) continue;

                var data = ItemSockets.Read(item);
                // The item is skipped if its inserted trophies already hold this effect's key.
                if (EffectPool.IsTaken(effect, pool, SocketEffects.TakenKeys(data, catalog))) continue;
                // With no free socket, one is opened on the local copy if the item is below its
                // maximum. Otherwise the item is skipped. The opened socket only persists through
                // the SetSockets call below.
                if (data.FreeSockets == 0)
                {
                    if (data.OpenSockets >= SocketRules.MaxSockets(item)) continue;
                    data = data.WithOpened();
                }
                // Per-skill effects take the first skill option for the item's slot and own skill.
                // Other effects carry no skill.
                string skill = SkillChoice.IsPerSkill(effect.Id)
                    ? SkillChoice.Options(effect.Id, pool.Slot, pool.OwnSkill).FirstOrDefault() : null;
                var trophy = TrophySocket.Set(
                    effect.Home.HasValue && catalog.HuntGroupIcons.TryGetValue(effect.Home.Value, out string icon)
                        ? icon : FallbackTrophy,
                    rarity, new EffectPick(effect.Id, skill), roll, 0);
                // The write happens once and the method returns right after, so at most one item
                // receives the effect.
                ForgeActions.SetSockets(player, item, data.WithInserted(trophy));
                Console.instance.Print($"{effect.Id} (rarity {rarity}, roll {roll:P0}) "
                    + $"set into {Localization.instance.Localize(item.m_shared.m_name)}");
                return;
            }
            Console.instance.Print("No equipped item fits " + effect.Id
                + " with a free or openable socket.");
        }
    }

    internal sealed class OpenSocketsCommand : M2Core.Commands.ModCommand
    {
        public override string Name => "foe_open";
        public override string Help =>
            "foe_open [count = all] — opens sockets on the item in your hands, without risk or cost";
        public override bool IsCheat => true;
        public override void Run(M2Core.Commands.CommandInput input) => Run(input.Args);

        private void Run(string[] args)
        {
            Player player = Player.m_localPlayer;
            // The held item is the right-hand item first, then the left.
            ItemDrop.ItemData item = SocketCommands.Held(player);
            if (item == null || !SocketRules.IsSocketable(item))
            { Console.instance.Print("Hold a socketable item."); return; }

            var data = ItemSockets.Read(item);
            int max = SocketRules.MaxSockets(item);
            // The default count opens up to the item's maximum. The loop stops at whichever limit
            // comes first. For example, max 3 with 1 already open and a count of 5 opens 2, giving
            // 3/3. A zero or negative count opens nothing.
            int count = args.Length > 0 && int.TryParse(args[0], out int c) ? c : max;
            for (int i = 0; i < count && data.OpenSockets < max; i++)
                data = data.WithOpened();
            // The data is written back even when no socket was opened.
            ForgeActions.SetSockets(player, item, data);
            Console.instance.Print($"{Localization.instance.Localize(item.m_shared.m_name)}: " +
                $"{data.OpenSockets}/{max} sockets open");
        }
    }

    internal sealed class ClearSocketsCommand : M2Core.Commands.ModCommand
    {
        public override string Name => "foe_clear";
        public override string Help => "foe_clear — removes all sockets and trophies from the item in your hands";
        public override bool IsCheat => true;
        public override void Run(M2Core.Commands.CommandInput input) => Run(input.Args);

        private void Run(string[] args)
        {
            Player player = Player.m_localPlayer;
            ItemDrop.ItemData item = SocketCommands.Held(player);
            // Unlike foe_open, there is no socketable check here. Any held item has its socket
            // data replaced with SocketData.Empty.
            if (item == null)
            { Console.instance.Print("Hold an item."); return; }
            ForgeActions.SetSockets(player, item, SocketData.Empty);
            Console.instance.Print(Localization.instance.Localize(item.m_shared.m_name) + ": sockets cleared");
        }
    }

    internal static class SocketCommands
    {
        /// <summary>
        /// A null player yields null rather than throwing.
        /// </summary>
        public static ItemDrop.ItemData Held(Player player) =>
            player == null ? null : player.m_rightItem ?? player.m_leftItem;

        /// <summary>
        /// The player must not be null, because the slots are read without a check. The sequence is
        /// lazy, so the slots are read when enumeration starts.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<ItemDrop.ItemData> Equipped(Player player)
        {
            // An item referenced from two slots is yielded only once.
            var seen = new HashSet<ItemDrop.ItemData>();
            var slots = new[]
            {
                player.m_rightItem, player.m_leftItem, player.m_helmetItem, player.m_chestItem,
                player.m_legItem, player.m_shoulderItem, player.m_utilityItem, player.m_trinketItem,
            };
            foreach (ItemDrop.ItemData item in slots)
                if (item != null && seen.Add(item) && SocketRules.IsSocketable(item)) yield return item;
        }
    }

    /// <summary>Mounts or clears forge stands without a trophy, or lists
    /// them.</summary>
    internal sealed class StandCommand : M2Core.Commands.ModCommand
    {
        public override string Name => "foe_stand";
        public override string Help =>
            "foe_stand [id|all] [on|off] — mounts or clears a forge stand for the world and "
            + "for yourself (no trophy involved); without arguments lists them as the forge "
            + "sees them now";
        public override bool IsCheat => true;
        public override void Run(M2Core.Commands.CommandInput input) => Run(input.Args);

        private void Run(string[] args)
        {
            var stands = ForgeCatalog.Current.Stands;
            // Without arguments, the command only lists stands. The header depends on whether
            // stand progress is kept per player.
            if (args.Length == 0)
            {
                Console.instance.Print(ForgeOfEnchantment.Integration.ForgeConfig.StandsPerPlayer
                    ? "Forge stands, your own (progress per player):"
                    : "Forge stands of this world:");
                foreach (ForgeStandDefinition stand in stands)
                    Console.instance.Print(
                        $"{stand.Id,-10} {(ForgeOfEnchantment.Integration.ForgeStands.IsMounted(stand) ? "mounted" : "empty  ")} "
                        + $"{stand.Trophy} → {stand.Lever}");
                return;
            }
            // Only an exact "off" clears. A missing second argument, "on" or any other word
            // mounts.
            bool on = args.Length < 2 || args[1] != "off";
            int touched = 0;
            foreach (ForgeStandDefinition stand in stands)
            {
                // "all" matches every stand. Otherwise the id must match exactly, case included.
                if (args[0] != "all" && args[0] != stand.Id) continue;
                ForgeOfEnchantment.Integration.ForgeStands.Set(stand, on);
                touched++;
            }
            // No match prints the unknown id followed by the help line.
            Console.instance.Print(touched > 0
                ? $"{touched} forge stand(s) {(on ? "mounted" : "cleared")} for the world and for "
                  + "you (the server confirms the world's within a moment; foe_stand lists them)"
                : "No forge stand '" + args[0] + "'. " + Help);
        }
    }

    /// <summary>Shows one topic of Hugin's lore right away — `foe_teach` for
    /// all of them, `foe_teach forge` for one — and `foe_teach reset` forgets
    /// them all so they appear on the right occasion again.</summary>
    internal sealed class TeachCommand : M2Core.Commands.ModCommand
    {
        public override string Name => "foe_teach";
        public override string Help =>
            "foe_teach [trophies|forge|huntgroups|scars|stands|synergies|reset] — calls Hugin "
            + "for a compendium topic; reset forgets them all (pages disappear until he comes "
            + "again)";
        public override bool IsCheat => true;
        public override void Run(M2Core.Commands.CommandInput input) => Run(input.Args);

        private void Run(string[] args)
        {
            Player player = Player.m_localPlayer;
            if (player == null) return;
            // Reset removes each Hugin topic's tutorial name from the player's shown list. As a
            // result, the topics count as unseen again.
            if (args.Length > 0 && args[0] == "reset")
            {
                foreach (ForgeOfEnchantment.UI.Compendium.Topic topic in ForgeOfEnchantment.UI.Compendium.Hugin)
                    player.m_shownTutorials.Remove(ForgeOfEnchantment.UI.Compendium.TutorialName(topic));
                Console.instance.Print("Compendium topics forgotten");
                return;
            }
            foreach (ForgeOfEnchantment.UI.Compendium.Topic topic in ForgeOfEnchantment.UI.Compendium.Hugin)
            {
                // A topic matches when its tutorial name ends with the argument. With no argument,
                // the first topic is shown. The loop returns after one topic either way.
                if (args.Length > 0 && !ForgeOfEnchantment.UI.Compendium.TutorialName(topic).EndsWith(args[0]))
                    continue;
                // If Tutorial.instance is null, nothing is shown, but the topic name is still
                // printed.
                Tutorial.instance?.ShowText(ForgeOfEnchantment.UI.Compendium.TutorialName(topic), true);
                Console.instance.Print("Hugin: " + ForgeOfEnchantment.UI.Compendium.TutorialName(topic));
                return;
            }
            // This line is reached only when no topic name ends with the argument.
            Console.instance.Print(Help);
        }
    }
}

/*
 * Drives the game session through text commands and checks the text it prints. Each test covers
 * one part of the socket effects: what they do to the wearer's stats, the game values they hook,
 * what items do, trophy rarity and hunt-group bonuses. Two tests call the evaluator and the value
 * scaling directly. Tests that change the session wrap their commands in a Scene, so later tests
 * start from the same inventory, foods and stamina. The Number and Count helpers read values and
 * counts out of the printed output with regular expressions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ForgeHost;
using ForgeOfEnchantment.Core;
using ForgeOfEnchantment.Core.Catalogs;
using ForgeOfEnchantment.Effects;
using UnityEngine;
using Xunit;

namespace ForgeOfEnchantment.Tests
{
    /// <summary>Jobs 8–12: socket effects on the wearer, the hooked game values, item effects, trophy rarity and hunt groups.</summary>
    public class EffectsTests
    {
        /// <summary>Runs the lines given when done, then puts back what the test added: drops picked up and gone, new items unequipped and gone, foods, stamina.</summary>
        sealed class Scene(params string[] undo) : IDisposable
        {
            readonly string started = Session.StartOutput;
            /// <summary>
            /// Snapshot of the inventory when the scene opens. Any item not in this set at Dispose
            /// counts as added by the test, as the set's equality judges it.
            /// </summary>
            readonly HashSet<ItemDrop.ItemData> kept = new(Host.Player.GetInventory().GetAllItems());

            public void Dispose()
            {
                // The undo lines run first and "pickup" comes last, so drops lying around end up
                // in the inventory before the sweep below removes every item that is not in the
                // snapshot.
                Session.Run(undo.Concat(["pickup"]).ToArray());
                // ToArray copies the list first, because removing items while walking the live
                // inventory would change what is being enumerated.
                foreach (ItemDrop.ItemData item in Host.Player.GetInventory().GetAllItems().ToArray())
                    if (!kept.Contains(item)) { Host.Player.UnequipItem(item); Host.Player.GetInventory().RemoveItem(item); }
                Session.Run("tick 0.2");
                Host.Player.m_foods.Clear();
                Host.Player.m_stamina = 50f;
            }
        }

        /// <summary>
        /// Parses group 1 of the first match only. If the pattern does not match, the group value
        /// is an empty string, float.Parse throws, and the test fails.
        /// </summary>
        static float Number(string output, string pattern) => float.Parse(Regex.Match(output, pattern).Groups[1].Value);

        /// <summary>
        /// The text is escaped, so characters such as parentheses or dots are matched literally and
        /// not as pattern syntax.
        /// </summary>
        static int Count(string output, string text) => Regex.Matches(output, Regex.Escape(text)).Count;

        [Fact]
        public void SocketEffectsFollowTheEquipment()
        {
            using var scene = new Scene();
            string plain = Session.Cheat("give ArmorIronLegs", "give SwordIron", "equip ArmorIronLegs", "equip SwordIron", "hit rock4_copper", "stats");
            Assert.Contains("swing 1: 55 damage", plain);
            Assert.Contains("armour 20;", plain);
            // Luck is tried while nothing is socketed yet. The refusal message shows that an
            // effect is rejected when no equipped item can take it.
            Assert.Contains("No equipped item fits luck", Session.Cheat("foe_socket luck"));
            // Effects go into whatever is equipped: the legs and the sword from the first command.
            // Armour 22 and swing damage 60.5 are each 10% above the plain 20 and 55.
            string socketed = Session.Cheat("foe_socket move_speed", "foe_socket armor_pct", "foe_socket dmg_add_fire", "foe_socket skill_level_active", "stats", "hit rock4_copper");
            Assert.Contains("speedModifier 0.08", socketed);
            Assert.Contains("armour 22;", socketed);
            Assert.Contains("swing 1: 60.5 damage", socketed);
            // skill_level_active has to raise the Swords level read from "stats" by exactly 5 over
            // the unsocketed reading.
            Assert.Equal(Number(plain, @"Swords level ([\d.]+)") + 5f, Number(socketed, @"Swords level ([\d.]+)"));
            string trained = Session.Cheat("foe_socket skill_xp", "stats", "hit Beech_Stub", "stats");
            // The first two "experience" readings in the output are compared. Their difference has
            // to be 1.3, checked to three decimals.
            float[] experience = Regex.Matches(trained, @"experience ([\d.]+)").Select(m => float.Parse(m.Groups[1].Value)).ToArray();
            Assert.Equal(1.3f, experience[1] - experience[0], 3);
            // Unequipping the legs drops only their move_speed modifier. Unequipping the sword too
            // leaves no socketed gear, and the whole status effect must then be gone.
            Assert.DoesNotContain("speedModifier", Session.Run("unequip ArmorIronLegs", "stats"));
            Assert.DoesNotContain("SE_ForgeSockets", Session.Run("unequip SwordIron", "stats"));

            string worn = Session.Cheat("give Torch", "equip Torch", "tick 10", "inventory", "foe_socket durability", "tick 10", "inventory");
            // Reads the torch's remaining durability from each inventory listing in order. The
            // first reading, 90, is taken after 10 s of burning without the socket.
            float[] left = Regex.Matches(worn, @"Torch"" x1 q1 equipped durability ([\d.]+)").Select(m => float.Parse(m.Groups[1].Value)).ToArray();
            Assert.Equal(90f, left[0], 0);
            // With the durability socket, the next 10 s may take only 6 to 8 points, against the
            // 10 lost before it.
            Assert.InRange(left[0] - left[1], 6f, 8f);
        }

        /// <summary>The same act before and after the effect is socketed into the item in hand.</summary>
        static void Changes(string item, string effect, string act, string before, string after)
        {
            // The first run gives, equips and acts. The act string is split on '|', so one
            // argument can stand for several commands.
            Assert.Contains(before, Session.Cheat([$"give {item}", $"equip {item}", .. act.Split('|')]));
            // The second run sockets the effect into the item just equipped and repeats the same
            // act, so any difference in output comes from the effect.
            Assert.Contains(after, Session.Cheat([$"foe_socket {effect}", .. act.Split('|')]));
        }

        [Fact]
        public void HookedGameValuesChange()
        {
            // These undo lines put back the strength and drop-floor values that the luck part near
            // the end of this test changes.
            using var scene = new Scene("config Effects/Effect strength 1", "config Trophy drops/Drop chance floor 0.3");
            // The newline after "attack speed 1" makes the before check match exactly 1, so a
            // longer value such as 1.1 cannot satisfy it.
            Changes("SwordIron", "attack_speed", "attack", "attack speed 1" + Environment.NewLine, "attack speed 1.1");
            Changes("ShieldWood", "block_pct", "stats", "block power 10", "block power 12");
            Assert.Contains("explored 9 new map cells", Session.Cheat("give HelmetBronze", "equip HelmetBronze", "walk 1000 -1000"));
            Assert.Contains("explored 13 new map cells", Session.Cheat("foe_socket scout", "walk -1000 1000"));
            Changes("HelmetBronze", "rested", "rest", "rested for 300 s", "rested for 390 s");
            // Drawing for 1 s reaches 50% plain and 62.5% with draw_time, a factor of 1.25.
            // Drawing for 3 more seconds then has to stop at 100%.
            Changes("Bow", "draw_time", "draw 1", "drawn 50%", "drawn 62.5%");
            Assert.Contains("drawn 100%", Session.Run("draw 3"));
            // Only the speed may change, from 30 to 34.5 m/s (15% more). The damage has to stay
            // 20.
            Changes("Bow", "projectile_speed", "attack", "fired bow_projectile at 30 m/s, damage 20", "fired bow_projectile at 34.5 m/s, damage 20");
            Changes("CrossbowArbalest", "reload_time", "stats", "loading time 3 s", "loading time 2.4 s");
            Assert.Contains("eitr cost 28,", Session.Cheat("give StaffFireball", "equip StaffFireball", "foe_socket eitr_cost", "stats"));
            Assert.Contains("health cost 16,", Session.Cheat("give StaffSkeleton", "equip StaffSkeleton", "foe_socket blood_cost", "stats"));
            Changes("TrinketBronzeHealth", "health", "stats", "max health 25 stamina 50 eitr 0;", "max health 45 stamina 50 eitr 0;");
            // The act eats, waits 60 s and reads what is left. With gourmet, 13.9 s more of the
            // food remains.
            Changes("BeltStrength", "gourmet", "give CookedMeat|eat CookedMeat|tick 60|stats", "food Cooked meat: 1139.8 s left", "food Cooked meat: 1153.7 s left");

            // The drop floor of 1 makes every kill able to drop. The same rock, tree and Boar are
            // hit before luck is socketed and again after it, with strength 10.
            string lucky = Session.Cheat("give PickaxeIron", "equip PickaxeIron", "give CapeDeerHide", "equip CapeDeerHide", "config Trophy drops/Drop chance floor 1",
                "hit rock4_copper", "hit Beech1", "kill Boar", "foe_socket luck", "config Effects/Effect strength 10", "stats", "hit rock4_copper", "hit Beech1", "kill Boar");
            Assert.Contains("published: luck 1.5", lucky);
            // The regex collects the drop amounts in order: the rock and tree before luck, then
            // the same two after it.
            Assert.Equal(["x2", "x3", "x4", "x6"], Regex.Matches(lucky, @"dropped (?:Bronze|Wood) (x\d)").Select(m => m.Groups[1].Value));
            Assert.Equal(3, Count(lucky, "dropped TrophyBoar"));
        }

        [Fact]
        public void ItemEffectsChangeWhatTheItemsDo()
        {
            using var scene = new Scene("close");
            string slow = Session.Cheat("give ArmorIronLegs", "equip ArmorIronLegs", "stats", "hover ArmorIronLegs");
            // The -5% penalty has to show both in stats and in the hover tooltip.
            Assert.Contains("movement -5%", slow);
            Assert.Contains("Movement: <color=orange>-5%", slow);
            string freed = Session.Cheat("foe_socket movement_penalty", "stats", "hover ArmorIronLegs");
            Assert.Contains("movement 0%", freed);
            // Once movement_penalty is socketed, the tooltip line goes away entirely instead of
            // showing 0%.
            Assert.DoesNotContain("Movement: ", freed);

            string burnt = Session.Cheat("give Torch", "equip Torch", "tick 101", "inventory");
            // The output is searched only from the inventory listing on, so the earlier give and
            // equip lines that name the torch do not count. After 101 s the torch must be gone.
            Assert.DoesNotContain("Torch", burnt[burnt.IndexOf("> inventory")..]);
            string kept = Session.Cheat("give Torch", "equip Torch", "foe_socket refillable", "tick 101", "inventory", "use piece_workbench", "click RepairButton", "close", "inventory");
            // With refillable, the torch stays at durability 0 instead of vanishing. The workbench
            // repair then brings it back to 100.
            Assert.Contains("Torch\" x1 q1 durability 0 ", kept);
            Assert.Contains("Torch\" x1 q1 durability 100 ", kept);

            Assert.Contains("pieces whole: 1 of 4; stamina 45; Hammer durability 100", Session.Cheat("give Hammer", "equip Hammer", "place wood_wall 4 0.5", "repair"));
            string swept = Session.Cheat("foe_socket restoration", "place wood_wall 4 0.5", "repair");
            // Stamina falls from 45 to 25, that is 20, four times the 5 the single repair above
            // cost. The hammer loses 3 durability.
            Assert.Contains("pieces whole: 4 of 4; stamina 25; Hammer durability 97", swept);

            string loose = Session.Cheat("give SpearChitin", "equip SpearChitin", "throw 5 10", "climb 60");
            Assert.Contains("): gone", loose);
            Assert.Contains("slipping 1, velocity (0.00, 0.00, 2.00)", loose);
            // With climbing socketed, a throw using 1 as its second argument instead of 10 still
            // ends gone. Only the repeat with 10 below hooks.
            string low = Session.Cheat("foe_socket climbing", "throw 5 1");
            Assert.Contains("): gone", low);
            string hooked = Session.Run("throw 5 10", "climb 60");
            Assert.Contains("hooked, a rope runs to the player", hooked);
            // When hooked, slipping stops and the velocity gains an upward part.
            Assert.Contains("slipping 0, velocity (0.00, 0.87, 2.50)", hooked);

            // An axe is not thrown at all without the socket, so "fired" must not appear.
            Assert.DoesNotContain("fired", Session.Cheat("give AxeBronze", "equip AxeBronze", "throw 5 0"));
            Assert.Contains("fired foe_thrown_axe at 20 m/s, damage 70, looking like AxeBronze (foe_axe_pivot)", Session.Cheat("foe_socket throwable", "throw 5 0"));
        }

        [Fact]
        public void DroppedTrophiesTakeRarityFromBiomeAndStars()
        {
            using var scene = new Scene("config Trophy drops/Drop chance floor 0.3", "config Rarity/Tier-up chance normal 0.35", "config Rarity/Star tier-up bonus 0.15",
                "config Rarity/Base tier Deep North 4.5", "biome BlackForest");
            // A drop floor of 1 and no tier-up chances make every kill drop a trophy whose rarity
            // follows only the biome and stars.
            string drops = Session.Run("config Trophy drops/Drop chance floor 1", "config Rarity/Tier-up chance normal 0", "config Rarity/Star tier-up bonus 0",
                "config Rarity/Base tier Deep North 6", "biome DeepNorth", "kill Boar", "kill Deer 3", "kill GoblinArcher", "biome Meadows", "kill GoblinArcher");
            // Catalog creatures keep their own biome wherever they die (Deer through its ragdoll, two stars up one tier);
            // the archer, unknown to the catalog, takes the biome it died in.
            Assert.Equal(["TrophyBoar rarity 1", "TrophyDeer rarity 2", "TrophyDeer rarity 2", "TrophyDeer rarity 2", "TrophyDeer rarity 2", "TrophyGoblin rarity 6", "TrophyGoblin rarity 1"],
                Regex.Matches(drops, @"dropped (\w+ rarity \d)").Select(m => m.Groups[1].Value));
        }

        [Fact]
        public void WornTrophiesRaiseTheirHuntGroupsDrops()
        {
            using var scene = new Scene("close", "config Hunt groups/Stage I drop bonus 0.15", "config Trophy drops/Drop chance floor 0.3");
            string forge = Session.Cheat("give ArmorIronLegs", "equip ArmorIronLegs", "foe_socket stamina_regen", "give KnifeBlackMetal", "equip KnifeBlackMetal",
                "foe_open 1", "foe_trophy TrophyNeck 1", "use foe_forge", "tab TROPHIES");
            // The recipe names are read only after the tab output. The knife's position is made
            // 1-based for "select". If the knife is not listed, IndexOf gives -1 and the row
            // becomes 0.
            int row = Regex.Matches(forge[forge.IndexOf("> tab")..], @"\[RecipeElement\(Clone\)\]\s+name: (.*)").Select(m => m.Groups[1].Value.Trim()).ToList().IndexOf("Black metal knife") + 1;
            // Boar (through the socket command) and Neck (at the forge): two Wildlife trophies reach stage I.
            Assert.Contains("hunt wildlife 0.15,", Session.Run($"select {row}", "click Neck trophy", "craft", "close", "stats"));
            // Seed 3 fixes the random draws, so these three kills and the three after unequipping
            // meet the same numbers. A bonus of 5 makes all three drop.
            string staged = Session.Run("config Hunt groups/Stage I drop bonus 5", "config Trophy drops/Drop chance floor 0.2", "stats", "seed 3", "kill Boar", "kill Boar", "kill Boar");
            Assert.Contains("hunt wildlife 5,", staged);
            Assert.Equal(3, Count(staged, "dropped TrophyBoar"));
            // Unequipping the legs takes their Boar trophy away. Neck is left alone, below stage
            // I, so the bonus falls to 0 under the same seed.
            string unstaged = Session.Run("unequip ArmorIronLegs", "stats", "seed 3", "kill Boar", "kill Boar", "kill Boar");
            Assert.Contains("hunt wildlife 0,", unstaged);
            Assert.InRange(Count(unstaged, "dropped TrophyBoar"), 0, 2);
        }

        static ItemDrop.ItemData Gear(ItemDrop.ItemData.ItemType type, string sockets)
        {
            var item = new ItemDrop.ItemData { m_shared = { m_itemType = type, m_skillType = Skills.SkillType.Swords } };
            ItemSockets.WriteRaw(item, sockets);
            return item;
        }

        [Fact]
        public void EvaluationSumsSocketsPerEffectSkillItemAndHuntGroup()
        {
            // The value is discarded. It is read only so that whatever Session does on first
            // access has happened before ForgeCatalog.Current is read.
            _ = Session.StartOutput;
            ForgeCatalog catalog = ForgeCatalog.Current;
            var legs = Gear(ItemDrop.ItemData.ItemType.Legs, "3|TrophyBoar:6:move_speed:1:0,TrophyNeck:3:move_speed:0:0,TrophyBlob:6:durability:1:0");
            var helmet = Gear(ItemDrop.ItemData.ItemType.Helmet, "2|TrophySkeleton:6:dmg_all:1:0,TrophyDraugr:6:dmg_amp_fire:1:0");
            var sword = Gear(ItemDrop.ItemData.ItemType.OneHandedWeapon, "3|TrophyGreydwarf:4:throwable:1:0,TrophyDeer:2:skill_level_active@Swords:0.5:0,TrophyWolf:3:?attack_speed=0.5:0:0");
            var state = new EffectState();
            // All three items count as equipped, and the sword is also the main-hand item.
            EffectEvaluator.Evaluate([legs, helmet, sword], new HandItems { Main = sword }, catalog, state);
            // Totals are looked up by the effect's catalog index, not by its id.
            float Total(string id) => state.Total(catalog.FindEffect(id).Index);
            // move_speed (max 8): 8 % at rarity 6 and a full roll, plus rarity 3's floor of 2 %.
            Assert.Equal(0.10f, Total("move_speed"), 5);
            Assert.Equal(1f, Total("throwable"));
            // The sword's third socket adds nothing to the attack_speed total.
            Assert.Equal(0f, Total("attack_speed"));
            Assert.Equal(1.25f, state.SkillLevels[(int)Skills.SkillType.Swords], 5);
            // A durability socket counts toward its own item's loss reduction and never toward the
            // global durability total.
            Assert.Equal(0.3f, state.DurabilityOf(legs).LossReduction, 5);
            Assert.Equal(0f, Total("durability"));
            // Wildlife: Boar, Neck, Deer, Wolf (the held sword counts); Warriors: Skeleton, Draugr, Greydwarf; Blight: Blob alone.
            Assert.Equal((3, 2, 0), (state.HuntGroups.Stage(HuntGroup.Wildlife), state.HuntGroups.Stage(HuntGroup.Warriors), state.HuntGroups.Stage(HuntGroup.Blight)));
            Assert.Equal(0.53f, state.HuntGroups.Bonus(HuntGroup.Wildlife), 5);

            // A second refresh must not add the percentages onto the first.
            var se = ScriptableObject.CreateInstance<SE_Stats>();
            StatFieldEffects.Apply(se, state);
            StatFieldEffects.Apply(se, state);
            Assert.Equal(0.25f, se.m_percentigeDamageModifiers.m_fire, 5);
            Assert.Equal(0.1f, se.m_percentigeDamageModifiers.m_slash, 5);
        }

        [Fact]
        public void SocketValuesScaleWithRarityRollAndStrength()
        {
            using var scene = new Scene("config Effects/Effect strength 1");
            // Calls the value formula directly, with a rarity and a roll between 0 and 1.
            double? Value(string id, int rarity, float roll) => SocketEffects.Value(new EffectPick(id), rarity, roll, ForgeCatalog.Current);
            // move_speed at rarity 3 goes from 2 with a roll of 0 to 4 with a full roll. Rarity 9
            // with a full roll reaches the effect's cap of 8.
            Assert.Equal(2.0, Value("move_speed", 3, 0f).Value, 5);
            Assert.Equal(4.0, Value("move_speed", 3, 1f).Value, 5);
            Assert.Equal(8.0, Value("move_speed", 9, 1f).Value, 5);
            // throwable has no numeric value, so the formula gives null.
            Assert.Null(Value("throwable", 6, 1f));
            Session.Run("config Effects/Effect strength 2");
            // Strength 2 doubles the rarity 3 full-roll value from 4 to 8. The scene sets strength
            // back to 1 afterwards.
            Assert.Equal(8.0, Value("move_speed", 3, 1f).Value, 5);
        }

        [Fact]
        public void ReductionsStopShortOfFree()
        {
            // The undo line puts strength back to 1 after the test raises it to 10.
            using var scene = new Scene("config Effects/Effect strength 1");
            // eitr_cost 20 % at strength 10 reads as the 90 % cap: a tenth of the cost stays.
            Assert.Contains("eitr cost 3.5,", Session.Cheat("give StaffFireball", "equip StaffFireball", "foe_socket eitr_cost", "config Effects/Effect strength 10", "stats"));
        }
    }
}

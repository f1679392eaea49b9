/*
 * Drives the forge's socket, trophy, remove and merge jobs end to end by feeding console lines to
 * Session and asserting on the text they print. Forge isolates each run: it sets aside the
 * unequipped items, runs the lines with cheats on, then closes the panel, puts the items back and
 * resets every setting a "config" line changed. After and Of cut the combined output at the last
 * echo of a command, so a test that repeats a command reads only its final run. Each test relies
 * on the lines running in the given order and on each command being echoed as "> " plus the line.
 */
using System.Linq;
using System.Text.RegularExpressions;
using ForgeOfEnchantment.Core;
using ForgeOfEnchantment.UI;
using ForgeHost;
using Xunit;

namespace ForgeOfEnchantment.Tests
{
    /// <summary>The forge's jobs (JOBS.md 3–7, 19) through its panel, as the host's player works it.</summary>
    public class ForgeTests
    {
        /// <summary>
        /// Runs the lines with cheats on an inventory holding only what they give: the items carried before
        /// are set aside and come back after; the panel is closed, the controller put away and the settings
        /// the lines changed are set back.
        /// </summary>
        static string Forge(params string[] lines)
        {
            // The value is discarded; reading it makes the session's start happen before
            // Host.Player and its inventory are used.
            _ = Session.StartOutput;
            Inventory inventory = Host.Player.GetInventory();
            // Only unequipped items are set aside, so equipped gear stays through the run; tests
            // unequip what they equipped, because cleanup also touches only unequipped items.
            var kept = inventory.GetAllItems().Where(i => !i.m_equipped).ToList();
            // The list is built before removing so the inventory is not changed while it is being
            // enumerated.
            kept.ForEach(i => inventory.RemoveItem(i));
            // The finally block runs even when a command throws, so one failing test cannot leave
            // its items or settings behind for the next.
            try { return Session.Cheat(lines); }
            finally
            {
                // Resets the simulated gamepad and closes whatever panel the lines left open.
                Session.Run("pad off", "close");
                // Everything the lines gave and left unequipped is dropped, and then only the
                // items carried before come back.
                inventory.GetAllItems().Where(i => !i.m_equipped).ToList().ForEach(i => inventory.RemoveItem(i));
                kept.ForEach(i => inventory.AddItem(i));
                // A line such as "config Socket odds/Socket 1 success chance 1" is sliced from
                // index 7 (past "config ") up to its last space, giving "Socket odds/Socket 1
                // success chance", which splits into section and key; keys may contain spaces
                // because only the last space marks the value.
                foreach (string[] key in lines.Where(l => l.StartsWith("config ")).Select(l => l[7..l.LastIndexOf(' ')].Split('/')))
                    Host.Plugin.Config[key[0], key[1]].BoxedValue = Host.Plugin.Config[key[0], key[1]].DefaultValue;
            }
        }

        /// <summary>What the lines printed from the last run of <paramref name="line"/> on, and what that line alone printed.</summary>
        static string After(string output, string line) => output.Substring(output.LastIndexOf("> " + line));
        /// <summary>
        /// After starts at the last echo of the line, and splitting at the next "\n&gt; " echo
        /// keeps only what that run printed, e.g. the panel dump from "use foe_forge" without the
        /// later "close".
        /// </summary>
        static string Of(string output, string line) => After(output, line).Split("\n> ")[0];

        /// <summary>
        /// With the brenna stand standing the station reports level 2, and after it is taken down
        /// the second opening reports level 1.
        /// </summary>
        [Fact]
        public void ForgeStationOpensThePanelWithItsTabsAndCountsStands()
        {
            // StartOutput holds the log written while the session started, including the message
            // that the forge prefab was built from the game's UpgradeStation.
            Assert.Contains("Forge prefab created from 'UpgradeStation'.", Session.StartOutput);
            string output = Forge("foe_stand brenna", "use foe_forge", "close", "foe_stand brenna off", "use foe_forge");
            Assert.Contains("Forge of Enchantment level 2", output);
            // LastIndexOf makes After land on the second "use foe_forge", the one opened after the
            // stand was removed.
            Assert.Contains("Forge of Enchantment level 1", After(output, "use foe_forge"));
            // Tab objects appear in the dump with the doubled "foe_tab_foe_tab_" prefix, so the
            // expected names keep both parts.
            foreach (string tab in new[] { "trophies", "remove", "merge" }) Assert.Contains($"[foe_tab_foe_tab_{tab}]", output);
            Assert.Contains("Text: TROPHIES", output);
        }

        /// <summary>
        /// One sword is taken through three socket attempts: forced success, a miss that the
        /// geirrhafa stand's fail band turns into a plain failure, and the same miss without the
        /// stand, which breaks the sword.
        /// </summary>
        [Fact]
        public void OpeningASocketPaysAndSucceedsFailsOrBreaks()
        {
            // "success chance 1" and "0" fix the outcome of each craft without depending on the
            // random roll; the fail band is only set once geirrhafa stands.
            string output = Forge("give SwordIron", "give MushroomYellow 11", "config Socket odds/Socket 1 success chance 1",
                "use foe_forge", "craft", "inventory",
                "foe_stand geirrhafa", "config Forge stands/Socket fail band 1", "config Socket odds/Socket 2 success chance 0",
                "craft", "inventory", "foe_stand geirrhafa off", "craft", "inventory");
            Assert.Contains("res_name: Yellow mushroom", output);
            // res_amount shows held over needed: 11 mushrooms against a cost of 2.
            Assert.Contains("res_amount: 11/2", output);
            Assert.Contains("[centre] A socket opens in Iron sword (1 open).", output);
            // After the first socket, 11 − 2 = 9 mushrooms are left and the sword carries
            // "Sockets=1|" with no trophy.
            Assert.Contains("SwordIron \"Iron sword\" x1 q1 durability 100 ForgeOfEnchantment.Sockets=1|\nMushroomYellow \"Yellow mushroom\" x9", output);
            Assert.Contains("[centre] The socket in Iron sword did not open.", output);
            // The failed attempt still pays: 9 − 4 = 5 mushrooms remain while the sword keeps its
            // single open socket.
            Assert.Contains("ForgeOfEnchantment.Sockets=1|\nMushroomYellow \"Yellow mushroom\" x5", output);
            // Everything from the stand's removal on: the third craft, which breaks the sword, and
            // the inventory after it.
            string broke = After(output, "foe_stand geirrhafa off");
            Assert.Contains("[centre] Iron sword broke apart.", broke);
            // Gone, with part of its recipe (2 wood, 20 bronze) back.
            Assert.DoesNotContain("SwordIron", After(broke, "inventory"));
            // One of the recipe's 2 wood and six of its 20 bronze come back; the last attempt left
            // 5 − 4 = 1 mushroom.
            Assert.Contains("Wood \"Wood\" x1", broke);
            Assert.Contains("Bronze \"Bronze\" x6", broke);
            Assert.Contains("MushroomYellow \"Yellow mushroom\" x1", broke);
        }

        /// <summary>
        /// Two Boar trophies go into two sockets: once with a single reel, and once with brenna
        /// adding a second reel of candidates to choose from.
        /// </summary>
        [Fact]
        public void InsertingATrophyOffersAReelPerStandAndWritesThePick()
        {
            // Reading StartOutput makes sure the session has started before the player's shown
            // tutorials are edited.
            _ = Session.StartOutput;
            // Forgetting the Hunt groups tutorial lets the first insert teach it again, which the
            // journal check at the end relies on.
            Host.Player.m_shownTutorials.Remove(Compendium.TutorialName(Compendium.Topic.HuntGroups));
            // One reel without a stand: its show ends with the effect written and the Hunt groups topic taught.
            string output = Forge("give SwordIron", "give MushroomYellow 6", "foe_trophy TrophyBoar 3", "foe_trophy TrophyBoar 3",
                "config Socket odds/Socket 1 success chance 1", "config Socket odds/Socket 2 success chance 1", "use foe_forge", "craft", "craft",
                "tab TROPHIES", "pick 1", "craft", "tick 15", "journal Hunt", "foe_stand brenna", "pick 1", "craft", "tick 15",
                "pick 2", "craft", "inventory", "tab REMOVE", "foe_stand brenna off");
            // Only the journal's own output is searched, so the page has to exist after the first
            // reel show ended.
            Assert.Contains("== Forge: Hunt groups", Of(output, "journal Hunt"));
            // A quality 3 Boar trophy is named in the Rare colour and still shows that its effect
            // is rolled on insert.
            Assert.Contains("Boar trophy</color>  <color=#8fb6ec>Rare</color>\n  An effect is rolled when inserted.", output);
            // The last "pick 2" is the choice between the two candidates that brenna's two reels
            // produced.
            string choosing = Of(output, "pick 2");
            // Splitting on the row marker yields one more piece than there are rows, so two rows
            // give three pieces.
            Assert.Equal(2, choosing.Split("[foe_trophy_row]").Length - 1);
            // While candidates are pending the craft button reads Choose instead of inserting.
            Assert.Contains("[CraftButton]\n  Text: Choose", choosing);
            // The second candidate, as its row names it: the Remove tab lists the socket with the same effect and roll.
            Assert.StartsWith(" (selected)\n  name: ", choosing.Split("[foe_trophy_row]")[2]);
            // The effect name is the text after the selected row's "name: " up to the end of that
            // line.
            string chosen = choosing.Split("[foe_trophy_row] (selected)\n  name: ")[1].Split('\n')[0];
            // The Remove tab shows the filled sockets, so the chosen candidate must reappear there
            // under the same name.
            Assert.Contains("name: " + chosen, Of(output, "tab REMOVE"));
            string items = Of(output, "inventory");
            // Both sockets now hold a quality 3 Boar entry after the count, and the trophy items
            // themselves were used up.
            Assert.Contains("ForgeOfEnchantment.Sockets=2|TrophyBoar:3:", items);
            Assert.DoesNotContain("TrophyBoar \"", items);
        }

        /// <summary>
        /// A socket filled by cheat is emptied from the Remove tab, which warns that the trophy is
        /// lost.
        /// </summary>
        [Fact]
        public void RemovingEmptiesTheChosenSocket()
        {
            // foe_socket is issued while the sword is equipped and the sword is unequipped
            // afterwards, so the forge lists it and Forge's cleanup can take it away.
            string output = Forge("give SwordIron", "equip SwordIron", "foe_socket attack_speed 3 50", "unequip SwordIron",
                "use foe_forge", "tab REMOVE", "pick 1", "craft", "inventory");
            Assert.Contains("ItemCraftType: The trophy will be destroyed.", output);
            // After removal the sword keeps its one socket and nothing follows the "|", so the
            // socket is open but empty.
            Assert.Contains("SwordIron \"Iron sword\" x1 q1 durability 100 ForgeOfEnchantment.Sockets=1|\n", After(output, "inventory"));
        }

        /// <summary>
        /// The sword's trophies are merged into the axe with a scar, then the axe's into the knife
        /// with thungr standing and a scarless chance of 1, so the second move adds no scar.
        /// </summary>
        [Fact]
        public void MergingMovesTheTrophiesWithAScarOrNoneOnASkip()
        {
            // Both merge odds are pinned so the first craft always succeeds and scars do not lower
            // the chance.
            string output = Forge("give SwordIron", "give AxeBronze", "give KnifeBlackMetal", "give Thunderstone 10",
                "equip SwordIron", "foe_socket attack_speed 3 50", "foe_socket dmg_add_fire 3 50", "unequip SwordIron",
                "equip AxeBronze", "foe_open", "unequip AxeBronze", "equip KnifeBlackMetal", "foe_open", "unequip KnifeBlackMetal",
                "config Merge odds/Merge success chance 1", "config Merge odds/Success loss per scar 0",
                "use foe_forge", "tab MERGE", "select 1", "pick 1", "craft", "inventory",
                "foe_stand thungr", "config Forge stands/Scarless merge chance 1", "select 1", "pick 1", "craft", "inventory", "foe_stand thungr off");
            // Ten thunder stones held against a merge cost of 2.
            Assert.Contains("res_amount: 10/2", output);
            Assert.Contains("[centre] The trophies of Iron sword moved into Bronze axe.", output);
            // From this point on the output holds only the second merge, made with the thungr
            // stand.
            string merged = After(output, "config Forge stands");
            // The last field of each entry counts scars; the moved trophy arrives with 1.
            Assert.Contains("AxeBronze \"Bronze axe\" x1 q1 durability 100 ForgeOfEnchantment.Sockets=3|TrophySkeleton:3:attack_speed:0.5:1,", output);
            Assert.Contains("Each scar lowers the chance of success.", output);
            Assert.Contains("[centre] The trophies of Bronze axe moved into Black metal knife without a scar.", merged);
            // The skip keeps the one scar each trophy had; the sources are gone and the cost paid.
            Assert.Contains("KnifeBlackMetal \"Black metal knife\" x1 q1 durability 100 ForgeOfEnchantment.Sockets=3|TrophySkeleton:3:attack_speed:0.5:1,", merged);
            Assert.DoesNotContain("SwordIron", After(merged, "inventory"));
            Assert.DoesNotContain("AxeBronze", After(merged, "inventory"));
            // Two successful merges at 2 stones each leave 10 − 4 = 6.
            Assert.Contains("Thunderstone \"Thunder stone\" x6", merged);
        }

        /// <summary>
        /// With merge success at 0, the zil stand's fail band turns the miss into a failure that
        /// keeps both items; without zil the same miss breaks both.
        /// </summary>
        [Fact]
        public void MergeFailsWithTheFailStandAndElseBreaksBoth()
        {
            // The seed lines fix the random sequence used by each of the two crafts.
            string output = Forge("give SwordIron", "give AxeBronze", "give Thunderstone 10",
                "equip SwordIron", "foe_socket attack_speed 3 50", "unequip SwordIron", "equip AxeBronze", "foe_open", "unequip AxeBronze",
                "config Merge odds/Merge success chance 0", "seed 1", "foe_stand zil", "config Forge stands/Merge fail band 1",
                "use foe_forge", "tab MERGE", "select 1", "pick 1", "craft", "inventory",
                "foe_stand zil off", "seed 2", "select 1", "pick 1", "craft", "inventory");
            Assert.Contains("[centre] Merging Iron sword into Bronze axe failed.", output);
            // The failed merge leaves the sword's trophy in place with a scar count of 0.
            Assert.Contains("SwordIron \"Iron sword\" x1 q1 durability 100 ForgeOfEnchantment.Sockets=1|TrophySkeleton:3:attack_speed:0.5:0", output);
            Assert.Contains("[centre] Merging broke Iron sword and Bronze axe.", output);
            // The last inventory, after the second craft, no longer lists either item.
            string broken = After(output, "inventory");
            Assert.DoesNotContain("Iron sword", broken);
            Assert.DoesNotContain("Bronze axe", broken);
            // Only 2 of the 10 stones are gone after both attempts.
            Assert.Contains("Thunderstone \"Thunder stone\" x8", broken);
        }

        [Fact]
        public void HuntGroupPanelPreviewsTheStageAPickedTrophyReaches()
        {
            // The knife opens a socket that the picked Neck trophy would fill; the Boar effect is
            // on the equipped iron legs.
            string output = Forge("give ArmorIronLegs", "equip ArmorIronLegs", "foe_socket stamina_regen", "give KnifeBlackMetal",
                "equip KnifeBlackMetal", "foe_open 1", "foe_trophy TrophyNeck 2", "use foe_forge", "tab TROPHIES", "pick 1",
                "unequip KnifeBlackMetal", "unequip ArmorIronLegs");
            // Boar (worn) and the picked Neck make two Wildlife trophies: stage I after the insert.
            Assert.DoesNotContain("→", Of(output, "tab TROPHIES"));
            // The preview after picking shows the hunt group quality rising from none to stage I.
            Assert.Contains("quality: –<color=#78DB5C> → </color>I", Of(output, "pick 1"));
        }

        /// <summary>
        /// Triggers step between the panel's tabs, the right stick moves through rows and
        /// candidates, and on a compendium page the right stick scrolls while the left does not.
        /// </summary>
        [Fact]
        public void GamepadTriggersStepTabsAndTheRightStickRowsAndJournalPages()
        {
            string output = Forge("foe_stand brenna", "give SwordIron", "equip SwordIron", "foe_open 1", "unequip SwordIron",
                "foe_trophy TrophyBoar 3", "foe_trophy TrophyNeck 2", "use foe_forge",
                "pad JoyRTrigger", "pad JoyRStickDown", "pad JoyRStickDown", "craft", "tick 15", "ui", "pad JoyRStickRight",
                "pad JoyLTrigger", "foe_stand brenna off",
                "close", "page Effects", "pad JoyRStickDown", "pad JoyRStickDown", "pad JoyLStickDown", "pad JoyRStickUp");
            // RT moves from the upgrade tab to Trophies; the dump shows the trophy tab button off
            // and both trigger glyphs.
            string trophies = Of(output, "pad JoyRTrigger");
            Assert.Contains("[foe_tab_foe_tab_trophies] (off)", trophies);
            Assert.Contains("text: <sprite=\"xbox\" name=\"lt\">", trophies);
            Assert.Contains("text: <sprite=\"xbox\" name=\"rt\">", trophies);
            // Each JoyRStickDown moves the highlight down one trophy row, Boar first, then Neck.
            Assert.Contains("foe_preview: <color=#5FA05A>Boar trophy</color>", output.Split("> pad JoyRStickDown")[1]);
            Assert.Contains("foe_preview: <color=#5FA05A>Neck trophy</color>", output.Split("> pad JoyRStickDown")[2]);
            // The reels landed: the hint names the stick, which then picks the first candidate.
            Assert.Contains("Choose an effect with <sprite=\"xbox\" name=\"rs\">.", Of(output, "ui"));
            // The first row's name is read from the "ui" dump and must be the one selected after
            // JoyRStickRight.
            Assert.Contains("[foe_trophy_row] (selected)\n  name: " + Of(output, "ui").Split("[foe_trophy_row]\n  name: ")[1].Split('\n')[0],
                Of(output, "pad JoyRStickRight"));
            // LT returns to the upgrade tab, where the left-trigger glyph is no longer shown.
            string back = Of(output, "pad JoyLTrigger");
            Assert.Contains("[TabUpgrade] (off)", back);
            Assert.DoesNotContain("name=\"lt\"", back);
            // On a compendium page the right stick scrolls down and back up; the left stick's scroll is undone.
            float[] at = Regex.Matches(After(output, "page Effects"), @"TextArea: ([\d.]+)").Select(m => float.Parse(m.Groups[1].Value)).ToArray();
            // The first reading is below 1, the second lower still, the third equal after the
            // left-stick move, and the fourth higher after JoyRStickUp.
            Assert.True(at[0] < 1f && at[1] < at[0] && at[2] == at[1] && at[3] > at[2], string.Join(" ", at));
        }

        /// <summary>
        /// Each refused action leaves the panel showing why and the button off, and the inventory
        /// stays unchanged.
        /// </summary>
        [Fact]
        public void RefusalsAreShownNotDone()
        {
            string output = Forge("give SwordIron", "give HelmetBronze", "give AxeBronze", "give MushroomYellow 1", "give Thunderstone 5",
                "use foe_forge", "craft", "inventory",
                "equip SwordIron", "foe_socket attack_speed 3 50", "foe_socket dmg_add_fire 3 50", "foe_open", "unequip SwordIron",
                "equip HelmetBronze", "foe_open", "unequip HelmetBronze", "equip AxeBronze", "foe_open 1", "unequip AxeBronze",
                "tab TROPHIES", "tab UPGRADE", "tab MERGE");
            // One mushroom against a cost of 2: the requirement line reads 1/2 and the button is
            // off with Missing requirements.
            string cantPay = Of(output, "use foe_forge");
            Assert.Contains("res_amount: 1/2\n[CraftButton] (off) Missing requirements", cantPay);
            // The refused craft wrote no sockets onto the sword.
            Assert.DoesNotContain("Sockets", Of(output, "inventory"));
            // A free socket but no trophy: the list and the hint say so, the button stays off.
            string noTrophy = Of(output, "tab TROPHIES");
            Assert.Contains("name: No trophies to insert.", noTrophy);
            Assert.Contains("Choose a trophy.", noTrophy);
            Assert.Contains("[CraftButton] (off)", noTrophy);
            // All sockets open: the sword is no longer offered for another.
            Assert.DoesNotContain("name: Iron sword", Of(output, "tab UPGRADE"));
            // Neither the helmet (other type) nor the axe (one free socket for two trophies) takes the sword's trophies.
            Assert.Contains("name: No item of the same type to merge into.", After(output, "tab MERGE"));
        }

        /// <summary>
        /// MergeOdds is evaluated straight from the rules: 0.5 success at one scar, 0.2 at four,
        /// with a 0.8 chance to break at four.
        /// </summary>
        [Fact]
        public void MergeOddsFallPerScarToTheFloor()
        {
            // The rules are only available once the session has started.
            _ = Session.StartOutput;
            float[] success = new[] { 1, 4 }.Select(s => ForgeRules.Current.MergeOdds(s).SuccessChance).ToArray();
            // Floats are compared with a tolerance of 1e-5 instead of exactly.
            Assert.Equal(new[] { 0.5f, 0.2f }, success, (a, b) => System.Math.Abs(a - b) < 1e-5f);
            Assert.Equal(0.8f, ForgeRules.Current.MergeOdds(4).BreakChance, 5);
        }
    }
}

/*
 * Exercises the forge's link to the world through the host: settings pushed by a server, planning
 * and placing the forge location and its stands, item and ground texts, glow looks, the
 * compendium, and small helpers such as stand reel math, ZDO writes and socket texts. Remove,
 * Destroy and RemoveForge undo what a test placed or gave, since these tests share one session and
 * do not go through ForgeTests' isolation. Each test ends with that cleanup so later tests start
 * from the same world.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ForgeHost;
using ForgeOfEnchantment.Core;
using ForgeOfEnchantment.Core.Catalogs;
using ForgeOfEnchantment.Integration;
using ForgeOfEnchantment.UI;
using UnityEngine;
using Xunit;

namespace ForgeOfEnchantment.Tests
{
    /// <summary>Jobs 2, 13, 14, 15 and 17 from the host, and the rules they rest on.</summary>
    public class WorldTests
    {
        /// <summary>Takes the named items out of the inventory again.</summary>
        static void Remove(params string[] prefabs)
        {
            // ToArray takes a snapshot before the loop removes items; the null-conditional skips
            // items with no drop prefab.
            foreach (ItemDrop.ItemData item in Host.Player.GetInventory().GetAllItems().Where(i => prefabs.Contains(i.m_dropPrefab?.name)).ToArray())
            {
                // Unequipping first lets equipped items be removed too.
                Host.Player.UnequipItem(item);
                Host.Player.GetInventory().RemoveItem(item);
            }
        }

        static void Destroy(string name)
        {
            // Root objects whose name starts with the given name, including inactive ones that
            // FindObjectsOfTypeAll also returns.
            foreach (Transform t in Resources.FindObjectsOfTypeAll<Transform>().Where(t => t.parent == null && t.name.StartsWith(name)))
                Object.Destroy(t.gameObject);
            // Unity destroys objects at the end of a frame, so the frame is ended here before the
            // next step looks.
            EngineLoop.EndFrame();
        }

        /// <summary>Removes a placed forge location and whatever its stands hold.</summary>
        static void RemoveForge()
        {
            // Deletes the placed location objects, forgets the planned sites and takes every stand
            // down.
            Destroy(ForgeLocation.LocationName);
            ZoneSystem.instance.m_locationInstances.Clear();
            foreach (ForgeStandDefinition stand in ForgeCatalog.Current.Stands) ForgeStands.Set(stand, false);
        }

        [Fact]
        public void SettingsComeFromTheServerAndEffectStrengthRecomputes()
        {
            // A flat armour effect of 6 on the equipped helmet; doubling the strength setting adds
            // another 6 to body armour.
            Session.Cheat("give HelmetBronze", "equip HelmetBronze", "foe_socket armor_flat 6 100");
            float armor = Host.Player.GetBodyArmor();
            Session.Run("config Effects/Effect strength 2");
            Assert.Equal(armor + 6f, Host.Player.GetBodyArmor(), 3);

            // Builds "Section/Key=value" entries from the written settings file, taking the
            // section from each "[...]" header and skipping comment lines.
            var settings = new List<string>();
            string section = "";
            foreach (string line in File.ReadAllLines(Path.Combine(Session.ConfigDir, Plugin.PluginGuid + ".cfg")))
                if (line.StartsWith("[")) section = line.Trim('[', ']');
                else if (!line.StartsWith("#") && line.Contains(" = ")) settings.Add(section + "/" + line.Replace(" = ", "="));
            // A server line naming version 1.0.0 is refused, while the plugin logs 1.1.0 at start.
            Assert.Contains("refused", Session.Run("server 1.0.0 " + settings[0]));
            // While the server's values are in force, a local change to the strength is not
            // applied, so it still reads 2.
            string synced = Session.Run("server " + string.Join(";", settings), "config Effects/Effect strength 1");
            Assert.Contains($"Received {settings.Count} configs from the server.", synced);
            Assert.EndsWith("Effects/Effect strength = 2", synced.Trim());
            // Once the server is gone the local setting applies again, and armour falls back to
            // the strength 1 value.
            Assert.Contains("Effects/Effect strength = 1", Session.Run("server off", "config Effects/Effect strength 1"));
            Assert.Equal(armor, Host.Player.GetBodyArmor(), 3);
            Remove("HelmetBronze");
        }

        [Fact]
        public void ForgeIsPlannedPlacedAndItsStandsTakeTrophies()
        {
            // carl is the only admin, so only carl may plan the forge.
            Session.Run("join bob 10", "join ann 13", "join carl 80 admin");
            ZoneSystem.instance.m_locationInstances.Clear();
            // bob is refused, carl plans, and the host's own later plan finds the forge already
            // there.
            string plan = Session.Run("as bob foe_plan_forge", "as carl foe_plan_forge", "tick 3", "foe_plan_forge", "map");
            Assert.Contains("Only admins can plan the forge.", plan);
            Assert.Contains("Forge planned at up to 10 candidate sites", plan);
            Assert.Contains("This world already has a forge at", plan);
            Assert.Contains("planned, icon mapicon_foe_forge", plan);

            // Clearing the sites lets "spawn" place the forge afresh for the stand checks.
            ZoneSystem.instance.m_locationInstances.Clear();
            string stands = Session.Cheat("spawn", "interact brenna", "foe_trophy TrophySkeletonHildir 2", "interact brenna",
                "foe_trophy TrophyCultist_Hildir", "useitem geirrhafa TrophyCultist_Hildir", "as bob foe_trophy TrophyGoblinBruteBrosShaman", "as bob interact zil",
                "foe_trophy TrophyGoblinBruteBrosBrute", "interact thungr", "foe_plan_forge");
            Assert.Contains("stand thungr takes TrophyGoblinBruteBrosBrute", stands);
            Assert.Contains("nothing happened", stands);
            Assert.Contains("[centre] One more effect to choose from when setting a trophy.", stands);
            Assert.Contains("world keys: foe_stand_brenna\n", stands);
            Assert.Contains("bob: foe_stand_brenna", stands);
            Assert.Contains("carl: no stand", stands);
            // bob's mount is told by the server to the host's player and to ann.
            Assert.Contains($"{Host.Player.GetPlayerName()}: foe_stand_brenna foe_stand_geirrhafa foe_stand_zil\n", stands);
            Assert.Contains("ann: foe_stand_brenna foe_stand_geirrhafa foe_stand_zil\n", stands);
            Assert.Contains("forge level 5", stands);
            Assert.Contains("(standing)", stands);
            // With the stands mounted, choosing a trophy offers two candidates and the stands'
            // fail and scar-skip chances are all above zero.
            Assert.Equal(2, ForgeStands.Reels());
            Assert.True(ForgeStands.SocketOdds(0).FailChance > 0f && ForgeStands.MergeOdds(0).FailChance > 0f && ForgeStands.ScarSkipChance() > 0f);
            RemoveForge();
        }

        [Fact]
        public void ItemTextsShowRarityAndSocketsWhichUpgradesKeep()
        {
            // A quality 6 effect on the sword and a quality 5 trophy on the ground show their
            // rarity colour in tooltips, inventory markers and the ground label.
            string texts = Session.Cheat("give SwordIron", "equip SwordIron", "foe_socket dmg_all 6 100", "hover SwordIron",
                "foe_trophy TrophyBoar 5", "hover TrophyBoar", "looks", "drop TrophyBoar");
            Assert.Contains("Topic: <color=#ff7558>Iron sword</color>", texts);
            Assert.Contains("foe_socket_text: All damage: <color=#ff7558>+10%</color>", texts);
            Assert.Contains("Text: <align=left><color=#f2d58a>Legendary</color>", texts);
            Assert.Matches(@"slot \d,\d: marker #FF7558", texts);
            Assert.Matches(@"hotbar \d: marker #F2D58A", texts);
            Assert.Contains("on the ground: <color=#f2d58a>Boar trophy</color>", texts);

            // A workbench with its extension lets the sword be upgraded through the vanilla
            // Upgrade tab.
            Session.Run("pickup", "give Wood 10", "give Bronze 30", "use piece_workbench", "close", "build piece_workbench_ext1", "use piece_workbench", "tab UPGRADE");
            Transform row = Host.Gui.m_inventoryRoot.GetComponentsInChildren<Transform>().First(t => t.name == "foe_socket_row");
            Assert.Equal(1, row.childCount);
            // The upgrade raises quality to 2 and durability to 150 while the socket data stays
            // the same.
            Assert.Contains("SwordIron \"Iron sword\" x1 q2 durability 150 ForgeOfEnchantment.Sockets=1|TrophySkeleton:6:dmg_all:1:0",
                Session.Run("craft", "close", "inventory"));
            Destroy("piece_workbench_ext1");
            // The stations still list the destroyed extension, so their lists are cleared by hand.
            foreach (CraftingStation station in CraftingStation.m_allStations) station.m_attachedExtensions.Clear();
            Remove("SwordIron", "Wood", "Bronze", "TrophyBoar");
        }

        [Fact]
        public void CompendiumTeachesItsTopicsAndShowsTheirPages()
        {
            // Resetting the taught topics lets each action below show its hint for the first time.
            Session.Cheat("spawn", "foe_teach reset");
            // Clears earlier hint texts so each check sees only what its action added.
            Raven.m_tempTexts.Clear();
            // Each pair is an action and the hint it must add that was not there before.
            foreach (var (act, hint) in new[] { ("look thungr", "Forge stands: "), ("give TrophyBoar", "Trophies: "), ("use foe_forge", "The forge: "), ("tab MERGE", "Scars: ") })
            {
                Assert.DoesNotContain(hint, Session.Run("hints"));
                Session.Run(act);
                Assert.Contains(hint, Session.Run("hints"));
            }
            string journal = Session.Cheat("close", "foe_teach huntgroups", "give HelmetBronze", "equip HelmetBronze", "foe_socket health 6 100", "journal");
            foreach (string page in new[] { "Trophies", "The forge", "Effects", "Hunt groups", "Scars", "Forge stands" }) Assert.Contains("== Forge: " + page, journal);
            Assert.Contains("Max health: <color=orange>+20</color>", journal);
            // The extra arguments set the page's filters, so only Wildlife effects are listed.
            string effects = Session.Run("page effects foe_codex_filter_key foe_codex_group_filter_key");
            Assert.Contains("Hunt group:  <color=#5FA05A>Wildlife</color>", effects);
            Assert.Contains("Added pierce damage", effects);
            Assert.DoesNotContain("All damage", effects);
            RemoveForge();
            Remove("HelmetBronze", "TrophyBoar");
        }

        [Fact]
        public void LooksGlowOnGearStandsAndOtherPlayersAndDressTheForge()
        {
            // Gear worn by the host and by eve, gear on an item stand and an armour stand, and a
            // trophy on the ground each get their rarity glow or light.
            string looks = Session.Cheat("join eve 10", "as eve give AxeBronze", "as eve equip AxeBronze", "as eve foe_socket chop 3 100",
                "give MaceSilver", "equip MaceSilver", "foe_socket dmg_all 6 100", "build itemstand", "useitem itemstand MaceSilver",
                "give KnifeBlackMetal", "equip KnifeBlackMetal", "foe_socket dmg_all 4 100", "build ArmorStand", "useitem ArmorStand KnifeBlackMetal",
                "give SwordIron", "equip SwordIron", "foe_socket dmg_all 5 100", "foe_trophy TrophyDeer 4", "drop TrophyDeer", "tick 1", "looks");
            Assert.Contains("glow on Player/attach(Clone): 1 x #FFBF1A", looks);
            // eve's right-hand glow is shared through her ZDO with the effect's quality 3.
            Assert.Contains("eve's ZDO: foe_glow_right 3", looks);
            Assert.Contains("glow on eve/attach(Clone): 1 x #1A7AFF", looks);
            Assert.Contains("glow on itemstand(Clone)/attach(Clone): 1 x #FF411A", looks);
            Assert.Contains("glow on ArmorStand(Clone)/attach(Clone): 1 x #851AFF", looks);
            Assert.Contains("mark on TrophyDeer(Clone) q4: light #851AFF", looks);
            Assert.Contains("forge: UpgradeStation_mat_foe_hunter glow #1A660D; light #A1FF7A x0.7; flare #1FD900; floor shown False", looks);
            Assert.Contains("discovery title: NoWrap, auto size True 28.8-48", looks);
            Session.Run("pickup");
            Destroy("itemstand");
            Destroy("ArmorStand");
            Remove("SwordIron", "TrophyDeer");
        }

        [Fact]
        public void StandReelsStayBetweenOneAndThreeAndIdsAreTokens()
        {
            // Three argument sets give 2, 3 and 1 reels, the ends and middle of the 1–3 range.
            Assert.Equal(2, ForgeStandMath.Reels(1, 1, 1));
            Assert.Equal(3, ForgeStandMath.Reels(1, 2, 4));
            Assert.Equal(1, ForgeStandMath.Reels(1, -1, 3));
            // Ids of letters, digits and underscores pass; a hyphen or an empty id fails.
            Assert.True(ForgeStandMath.IsValidId("geir_2"));
            Assert.False(ForgeStandMath.IsValidId("geir-2"));
            Assert.False(ForgeStandMath.IsValidId(""));
        }

        [Fact]
        public void ZdoValuesWriteOnlyChangesAndOnlyTheOwnerWrites()
        {
            var zdo = new ZDO();
            // Writing 0 to an unset int key does not bump the revision; only the first float and
            // string writes count, and the repeats with equal values do not, giving 2.
            ZdoValues.Set(zdo, "k", 0);
            ZdoValues.Set(zdo, "f", 0.5f);
            ZdoValues.Set(zdo, "f", 0.5f);
            ZdoValues.Set(zdo, "s", "a");
            ZdoValues.Set(zdo, "s", "a");
            Assert.Equal(2u, zdo.DataRevision);
            // A fresh view is owned locally, so Owned returns its ZDO; with another owner set, it
            // returns null.
            var view = new GameObject("zdo test", typeof(ZNetView)).GetComponent<ZNetView>();
            Assert.NotNull(ZdoValues.Owned(view));
            view.m_zdo.m_owner = 99;
            Assert.Null(ZdoValues.Owned(view));
            Object.Destroy(view.gameObject);
        }

        [Fact]
        public void SocketTextsColourTopRollsAndNameScars()
        {
            _ = Session.StartOutput;
            // Quality 4 with a roll of 0 is coloured orange, and quality 6 with a roll of 1 is
            // coloured #ff7558.
            Assert.False(SocketText.IsTopRoll(1, 1f));
            Assert.Equal("orange", SocketText.ValueColor(4, 0f));
            Assert.Equal("#ff7558", SocketText.ValueColor(6, 1f));
            Assert.False(SocketText.Sparkles(4, 1f));
            // The span text gives the effect's range at quality 6 as a percentage.
            Assert.Equal("+5–10%", SocketText.SpanText(new EffectPick("dmg_all"), 6));
            Assert.Equal("1 scar", SocketText.Scars(1));
            Assert.Equal("0 scars", SocketText.Scars(0));
            var trophy = ObjectDB.instance.GetItemPrefab("TrophyBoar").GetComponent<ItemDrop>().m_itemData.Clone();
            trophy.m_quality = 2;
            // A quality 2 trophy's title takes its rarity colour, while a plain sword's title is
            // left as it is.
            Assert.Equal("<color=#a3cf7f>Boar</color>", ItemTooltip.Title(trophy, "Boar"));
            var sword = ObjectDB.instance.GetItemPrefab("SwordIron").GetComponent<ItemDrop>().m_itemData.Clone();
            Assert.Equal("Sword", ItemTooltip.Title(sword, "Sword"));
        }

        [Fact]
        public void CompendiumPagesFollowTheTutorialsSeen()
        {
            _ = Session.StartOutput;
            // The Effects topic shares the forge tutorial, so seeing foe_tut_forge opens both
            // pages.
            Assert.Equal("foe_tut_forge", Compendium.TutorialName(Compendium.Topic.Effects));
            Assert.Equal("$foe_tut_effects_topic", Compendium.RavenTopic(Compendium.Topic.Effects));
            // A new player has seen no tutorials, so the compendium shows no pages.
            Player player = new GameObject("reader", typeof(ZNetView), typeof(VisEquipment), typeof(Player)).GetComponent<Player>();
            Assert.Empty(Compendium.Pages(player, false));
            player.m_shownTutorials.Add("foe_tut_forge");
            Assert.Equal(new[] { "Forge: The forge", "Forge: Effects" }, Compendium.Pages(player, false).Select(p => p.Key));
            Object.Destroy(player.gameObject);
            // Trailing newlines are cut down to one blank line before the block; a null page gives
            // just the block.
            Assert.Equal("Page\n\nblock", ActiveEffectsBlock.Append("Page\n\n\n", "block"));
            Assert.Equal("block", ActiveEffectsBlock.Append(null, "block"));
        }
    }
}

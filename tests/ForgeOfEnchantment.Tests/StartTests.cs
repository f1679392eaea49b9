/*
 * Checks what the plugin does at start and the guard on its cheat commands: the loading log and
 * written settings, the catalog check against the game's prefabs on the first Game.Start, and the
 * need for devcommands.
 */
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace ForgeOfEnchantment.Tests
{
    public class StartTests
    {
        [Fact]
        public void PluginLoadsWithCatalogSettingsAndLocation()
        {
            string output = Session.StartOutput;
            // The catalog counts and the check against the running game are logged with no
            // warnings or errors.
            Assert.Contains("Catalog loaded: 66 effects, 35 creatures, 9 slots, 0 synergies, 4 forge stands", output);
            Assert.Contains("ForgeOfEnchantment 1.1.0 loaded.", output);
            Assert.Contains("Forge location registered.", output);
            Assert.Contains("[Catalog] check against the running game: 0 problem(s).", output);
            Assert.DoesNotContain("[Warning", output);
            Assert.DoesNotContain("[Error", output);
            // The settings file is written on start with its defaults.
            string config = File.ReadAllText(Path.Combine(Session.ConfigDir, Plugin.PluginGuid + ".cfg"));
            Assert.Contains("Drop chance floor = 0.3", config);
            Assert.Contains("Tier-up chance boss = 0.7", config);
        }

        [Fact]
        public void CatalogCheckWarnsOfWhatTheGameLacksOnTheFirstGameStart()
        {
            _ = Session.StartOutput;
            // The Boar prefab and the Neck's first drop are saved so the finally block can put
            // them back.
            GameObject boar = ZNetScene.instance.GetPrefab("Boar");
            var drops = ZNetScene.instance.GetPrefab("Neck").GetComponent<CharacterDrop>().m_drops;
            CharacterDrop.Drop trophy = drops[0];
            // Taking Boar out of the named prefabs and clearing Neck's drops gives the check
            // exactly two problems.
            ZNetScene.instance.m_namedPrefabs.Remove("Boar".GetStableHashCode());
            drops.Clear();
            // A new session: the check waits for the first Game.Start again.
            typeof(Patches.GamePatches).GetField("s_catalogChecked", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            try
            {
                // Only the log written during this Game.Start is captured.
                string output = Session.Capture(Game.instance.Start);
                Assert.Contains("[Warning: ForgeOfEnchantment] [Catalog] Boar: no such prefab", output);
                Assert.Contains("[Warning: ForgeOfEnchantment] [Catalog] Neck: does not drop TrophyNeck", output);
                Assert.Contains("[Catalog] check against the running game: 2 problem(s).", output);
            }
            finally
            {
                ZNetScene.instance.m_namedPrefabs["Boar".GetStableHashCode()] = boar;
                drops.Add(trophy);
            }
        }

        [Fact]
        public void CheatCommandsNeedDevcommands()
        {
            // With cheats off, the first trophy command is refused and points to devcommands.
            global::Terminal.m_cheat = false;
            Assert.Contains("enable devcommands", Session.Run("foe_trophy TrophyBoar 3"));
            Assert.Contains("Dev commands: True", Session.Run("devcommands"));
            // Without arguments the command prints its usage, including the allowed quality range.
            Assert.Contains("foe_trophy <prefab> [rarity 1-6]", Session.Run("foe_trophy"));
            string given = Session.Run("foe_trophy TrophyNeck 4", "inventory");
            Assert.Contains("TrophyNeck \"Neck trophy\" x1 q4", given);
            // Cheat runs with cheats on; foe_stand without an argument lists the stand ids.
            Assert.Contains("thungr", Session.Cheat("foe_stand"));
        }
    }
}

using System.IO;
using Xunit;

namespace ForgeOfEnchantment.Tests
{
    public class StartTests
    {
        [Fact]
        public void PluginLoadsWithCatalogSettingsAndLocation()
        {
            string output = Session.StartOutput;
            Assert.Contains("Catalog loaded: 66 effects, 35 creatures, 9 slots, 0 synergies, 4 forge stands", output);
            Assert.Contains("ForgeOfEnchantment 1.1.0 loaded.", output);
            Assert.Contains("Forge location registered.", output);
            Assert.Contains("[Catalog] check against the running game: 0 problem(s).", output);
            Assert.DoesNotContain("[Warning", output);
            Assert.DoesNotContain("[Error", output);
            string config = File.ReadAllText(Path.Combine(Session.ConfigDir, Plugin.PluginGuid + ".cfg"));
            Assert.Contains("Drop chance floor = 0.3", config);
            Assert.Contains("Tier-up chance boss = 0.7", config);
        }

        [Fact]
        public void CheatCommandsNeedDevcommands()
        {
            global::Terminal.m_cheat = false;
            Assert.Contains("enable devcommands", Session.Run("foe_trophy TrophyBoar 3"));
            Assert.Contains("Dev commands: True", Session.Run("devcommands"));
            Assert.Contains("foe_trophy <prefab> [rarity 1-6]", Session.Run("foe_trophy"));
            string given = Session.Run("foe_trophy TrophyNeck 4", "inventory");
            Assert.Contains("TrophyNeck \"Neck trophy\" x1 q4", given);
            Assert.Contains("thungr", Session.Cheat("foe_stand"));
        }
    }
}

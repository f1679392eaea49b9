/*
 * Loads the mod when its plugin object wakes. Config is bound through a server-synced sink, and
 * the game rules are set in. Effect changes refresh the local player's socket effects. Catalogs
 * and feature modules are registered, then Harmony patches are applied. AttackSpeed registers only
 * after patching, and OnDestroy removes this mod's patches.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using ForgeOfEnchantment.Commands;
using ForgeOfEnchantment.Core;
using ForgeOfEnchantment.Effects;
using ForgeOfEnchantment.Effects.Hooks;
using ForgeOfEnchantment.Integration;
using ForgeOfEnchantment.UI;

namespace ForgeOfEnchantment
{
    [BepInPlugin(PluginGuid, PluginName, "1.1.0")]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid = "M2Valheim.ForgeOfEnchantment";
        public const string PluginName = "ForgeOfEnchantment";
        public const string PluginVersion = "1.1.0";

        private static Harmony _harmony;
        internal static ManualLogSource Log;

        /// <summary>
        /// The mod is required on both sides and its config is locked, with the minimum accepted
        /// version derived from PluginVersion.
        /// </summary>
        internal static readonly ServerSync.ConfigSync Sync = new ServerSync.ConfigSync(PluginGuid)
        {
            DisplayName = PluginName,
            CurrentVersion = PluginVersion,
            MinimumRequiredVersion = M2Core.Config.ModVersion.SameMinorMinimum(PluginVersion),
            ModRequired = true,
            IsLocked = true
        };

        private void Awake()
        {
            Log = Logger;
            LocationManager.Location.ConfigurationEnabled = false;
            ForgeConfig.Bind(Config, new ServerSyncSink(Sync));
            ForgeRules.Current = new GameForgeRules();
            // The handler is attached after Bind, and it always reads the local player at the
            // moment the event fires rather than when it was attached.
            ForgeConfig.EffectsChanged += () => SocketEffectService.Refresh(Player.m_localPlayer);
            SocketEffectService.Register();
            CatalogLoader.Load();
            ForgeLocalization.Register();
            Compendium.Register();
            ForgeStation.Register();
            TrophyPrefabSetup.Register();
            TrophyMark.Register();
            ThrowingAxe.Register();
            MovementPenalty.Register();
            GearGlowSync.Register();
            SocketRecipeCache.Register();
            DebugCommands.Register();
            ForgeAdmin.Register();

            _harmony = new Harmony(PluginGuid);
            _harmony.PatchAll();
            // This is the one registration placed after PatchAll, so it runs once the
            // attribute-declared patches are in place.
            AttackSpeed.Register();
            Log.LogInfo("ForgeOfEnchantment 1.1.0 loaded.");
        }

        private void OnDestroy()
        {
            // The null-conditional covers Awake failing before the Harmony instance existed, and
            // passing PluginGuid removes only patches made under this mod's id.
            _harmony?.UnpatchAll(PluginGuid);
        }
    }
}

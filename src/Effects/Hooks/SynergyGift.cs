namespace ForgeOfEnchantment.Effects.Hooks;

using HarmonyLib;
using ForgeOfEnchantment.Core;
using ForgeOfEnchantment.Core.Catalogs;

/// <summary>
/// Synergy gifts beyond plain stat bonuses, applied where the action resolves. Each hook reads
/// the synergy in force and no-ops when the gift is absent.
/// </summary>
public static class SynergyGift {
    public const string FoodKeep = "food_keep";
    public const string RestedDuration = "rested_duration";
    public const string KeepFoodOnDeath = "keep_food_on_death";
    public const string Tailwind = "tailwind";
    public const string ForgeOdds = "forge_odds";
    public const string StaminaToEitr = "stamina_to_eitr";
    public const string TrophyDrops = "trophy_drops";

    /// <summary>The fraction the player's current synergy gives for a special, else 0.</summary>
    public static float Value(string special) {
        EffectState state = SocketEffectService.Current;
        // SpecialValue is a percentage, so 25 becomes 0.25. The gift counts only while the
        // synergy's recipe is met.
        return state.SynergyMet && state.Synergy.Special == special ? state.Synergy.SpecialValue / 100f : 0f;
    }

    /// <summary>The fraction a character's own synergy gives for a special; for traits the wire did not carry.</summary>
    public static float ValueOf(ZDOID attacker, string special) {
        // Reads the synergy id stored on the character's ZDO. A missing ZDO or an empty id gives
        // 0.
        string id = ZdoValues.Of(attacker)?.GetString("foe_synergies", "");
        if (id == null || id.Length == 0) return 0f;

        foreach (SynergyDefinition synergy in ForgeCatalog.Current.Synergies)
            if (synergy.Id == id) return synergy.Special == special ? synergy.SpecialValue / 100f : 0f;
        return 0f;
    }

    /// <summary>Whether this moment draws the synergy's extra chance.</summary>
    public static bool Roll(string special) {
        float fraction = Value(special);
        // Random.value runs from 0 to 1, so a fraction of 0.3 wins about 30% of draws.
        return fraction > 0f && UnityEngine.Random.value < fraction;
    }
}

namespace ForgeOfEnchantment.Effects.Hooks;

using System.Collections.Generic;
using HarmonyLib;
using ForgeOfEnchantment.Core;
using UnityEngine;

/// <summary>
/// Bounced trophy roll: a slain creature's trophy drops both by the normal roll and, when missed,
/// by an extra chance toward a floor, raised by the killer's synergy and hunt-group bonus.
/// </summary>
[HarmonyPatch(typeof(CharacterDrop), nameof(CharacterDrop.GenerateDropList))]
public static class TrophyDrops {
    [HarmonyPostfix]
    static void Postfix(CharacterDrop __instance, List<KeyValuePair<GameObject, int>> __result) {
        if (__result == null || __instance.m_drops == null) return;

        Character creature = __instance.m_character;
        ZDOID attacker = creature != null && creature.m_lastHit != null ? creature.m_lastHit.m_attacker : ZDOID.None;
        float floor = ForgeRules.Current.TrophyDropFloor;
        float bounce = SynergyGift.ValueOf(attacker, SynergyGift.TrophyDrops);
        // 2^(level - 1): level 1 gives 1, level 2 gives 2, level 3 gives 4. Max guards against
        // levels below 1.
        int levelFactor = creature != null ? Mathf.Max(1, (int)Mathf.Pow(2f, creature.GetLevel() - 1)) : 1;

        foreach (CharacterDrop.Drop entry in __instance.m_drops) {
            // Only trophies the normal roll missed get the extra chance, so a trophy already
            // dropped is never doubled.
            if (entry.m_prefab == null || !SocketRules.IsTrophy(entry.m_prefab) || Dropped(__result, entry.m_prefab)) continue;

            // Scaled the way the normal roll scales it, so the extra chance tops up the same
            // figure.
            float vanilla = entry.m_levelMultiplier ? entry.m_chance * levelFactor : entry.m_chance;
            // Both parts belong to the killer, read through the last hit's attacker.
            float gift = bounce + SynergySync.HuntGroupBonusOf(attacker, entry.m_prefab.name); // each the killer's
            float extra = TrophyDropMath.ExtraChance(vanilla, TrophyDropMath.Target(vanilla, floor, gift));
            // No gift and no floor above the normal chance gives 0 here, which skips the draw.
            if (extra <= 0f || Random.value >= extra) continue;

            int amount = Amount(entry, levelFactor);
            if (amount > 0) __result.Add(new KeyValuePair<GameObject, int>(entry.m_prefab, amount));
        }
    }

    static bool Dropped(List<KeyValuePair<GameObject, int>> drops, GameObject prefab) {
        foreach (KeyValuePair<GameObject, int> rolled in drops)
            if (rolled.Key == prefab) return true;
        return false;
    }

    /// <summary>Vanilla's amount rolls, level-scaled the same way the canon roll scales them.</summary>
    static int Amount(CharacterDrop.Drop drop, int levelFactor) {
        int amount = drop.m_dontScale
            ? Random.Range(drop.m_amountMin, drop.m_amountMax)
            : Game.instance.ScaleDrops(drop.m_prefab, drop.m_amountMin, drop.m_amountMax);

        // With NotAmount set, the level raises only the chance, not the count.
        if (drop.m_levelMultiplier && !drop.m_levelMultiplierNotAmount) amount *= levelFactor;
        // One-per-player drops give one per player present and replace the rolled amount.
        if (drop.m_onePerPlayer) amount = ZNet.instance.GetNrOfPlayers();

        return Mathf.Min(amount, 100); // vanilla's ceiling
    }
}

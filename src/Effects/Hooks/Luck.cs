using System;
using System.Collections.Generic;
using ForgeOfEnchantment.Core;
using HarmonyLib;
using UnityEngine;

namespace ForgeOfEnchantment.Effects.Hooks
{
    /// <summary>
    /// luck is an extra chance at the drop. The drop table is read where it is picked - DropTable.GetDropList - and
    /// anything in it gets a second go when the roll lands. Personal, so it is published to your player ZDO for whoever
    /// does the damaging to read.
    /// </summary>
    [HarmonyPatch]
    public static class Luck
    {
        private static readonly EffectHandle Effect = new EffectHandle("luck");

        /// <summary>
        /// Other clients read this key from the player's ZDO to learn the attacker's luck.
        /// </summary>
        public const string ZdoKey = "foe_luck";
        private static float s_chance;  // the damager's luck, during one damage event - 0 outside it

        public static void Publish(Player player)
        {
            ZDO zdo = ZdoValues.Owned(player != null ? player.m_nview : null);
            // Written only when ZdoValues.Owned returns a ZDO. Otherwise the published value stays
            // as it was.
            if (zdo != null) ZdoValues.Set(zdo, ZdoKey, Effect.Value);
        }

        /// <summary>
        /// An attacker whose ZDO is not found has no luck.
        /// </summary>
        public static float Of(ZDOID attacker) => ZdoValues.Of(attacker)?.GetFloat(ZdoKey) ?? 0f;

        /// <summary><paramref name="amount"/> doubled with a chance of <paramref name="chance"/>.</summary>
        public static int Doubled(int amount, float chance) =>
            chance > 0f && UnityEngine.Random.value < chance ? amount * 2 : amount;

        // Each damage event reads its attacker's luck before the call and resets it after, so anything without
        // the effect rolls once
        [HarmonyPatch(typeof(MineRock), "RPC_Hit")]
        [HarmonyPrefix]
        private static void MineRockHit(HitData hit) => Begin(hit);

        [HarmonyPatch(typeof(MineRock5), "RPC_Damage")]
        [HarmonyPrefix]
        private static void MineRock5Damage(HitData hit) => Begin(hit);

        [HarmonyPatch(typeof(TreeLog), "RPC_Damage")]
        [HarmonyPrefix]
        private static void TreeLogDamage(HitData hit) => Begin(hit);

        [HarmonyPatch(typeof(TreeBase), "RPC_Damage")]
        [HarmonyPrefix]
        private static void TreeBaseDamage(HitData hit) => Begin(hit);

        [HarmonyPatch(typeof(Destructible), "RPC_Damage")]
        [HarmonyPrefix]
        private static void DestructibleDamage(HitData hit) => Begin(hit);

        /// <summary>
        /// Finalizers reset even when the RPC throws, so later drop lists from unrelated sources
        /// are not doubled.
        /// </summary>
        [HarmonyPatch(typeof(MineRock), "RPC_Hit")]
        [HarmonyFinalizer]
        private static void MineRockHitEnd() => s_chance = 0f;

        [HarmonyPatch(typeof(MineRock5), "RPC_Damage")]
        [HarmonyFinalizer]
        private static void MineRock5DamageEnd() => s_chance = 0f;

        [HarmonyPatch(typeof(TreeLog), "RPC_Damage")]
        [HarmonyFinalizer]
        private static void TreeLogDamageEnd() => s_chance = 0f;

        [HarmonyPatch(typeof(TreeBase), "RPC_Damage")]
        [HarmonyFinalizer]
        private static void TreeBaseDamageEnd() => s_chance = 0f;

        [HarmonyPatch(typeof(Destructible), "RPC_Damage")]
        [HarmonyFinalizer]
        private static void DestructibleDamageEnd() => s_chance = 0f;

        /// <summary>
        /// A hit without data counts as no luck.
        /// </summary>
        private static void Begin(HitData hit) => s_chance = hit != null ? Of(hit.m_attacker) : 0f;

        /// <summary>
        /// GetDropList builds a fresh list each call, so the doubling lands on what spawns.
        /// </summary>
        [HarmonyPatch(typeof(DropTable), nameof(DropTable.GetDropList), new Type[] { })]
        [HarmonyPostfix]
        private static void DropListPostfix(ref List<GameObject> __result)
        {
            // No luck, no list or an empty list means nothing to add.
            if (s_chance <= 0f || __result == null || __result.Count == 0) return;
            // Only the original entries roll, so added copies never roll again. Each entry can at
            // most double. For example, a chance of 0.25 on 4 entries adds 1 on average.
            int original = __result.Count;
            for (int i = 0; i < original; i++)
                if (UnityEngine.Random.value < s_chance) __result.Add(__result[i]);
        }
    }
}

/*
 * Changes are applied only for the local player's attacks and only when the effect is nonzero; the
 * saved pair in __state tells the postfix whether to write the originals back. Example: value 0.2
 * turns a velocity of 50 into 60 and a minimum of 40 into 48.
 */
using HarmonyLib;

namespace ForgeOfEnchantment.Effects.Hooks
{
    /// <summary>
    /// projectile_speed scales the launch speed the projectile spawns with - FireProjectileBurst reads the velocity and
    /// its minimum. Prefix-scaled, restored after.
    /// </summary>
    [HarmonyPatch(typeof(Attack), "FireProjectileBurst")]
    public static class ProjectileSpeed
    {
        private static readonly EffectHandle Effect = new EffectHandle("projectile_speed");

        [HarmonyPrefix]
        private static void Prefix(Attack __instance, out (float vel, float min)? __state)
        {
            __state = null;
            if (__instance.m_character != Player.m_localPlayer) return;
            float value = Effect.Value;
            if (value == 0f) return;
            __state = (__instance.m_projectileVel, __instance.m_projectileVelMin);
            __instance.m_projectileVel *= 1f + value;
            __instance.m_projectileVelMin *= 1f + value;
        }

        [HarmonyPostfix]
        private static void Postfix(Attack __instance, (float vel, float min)? __state)
        {
            if (!__state.HasValue) return;
            __instance.m_projectileVel = __state.Value.vel;
            __instance.m_projectileVelMin = __state.Value.min;
        }
    }
}

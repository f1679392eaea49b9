namespace ForgeOfEnchantment.Effects.Hooks;

using HarmonyLib;
using ForgeOfEnchantment.Core;
using UnityEngine;

/// <summary>
/// Useful sailing wind: when the steerer's synergy grants it, the wind the sails see turns toward
/// the ship's heading by the gift's fraction. Derived where it is consumed, so what the sim moves
/// with is exactly what the gauges paint. Only the calls made on behalf of a ship are changed.
/// </summary>
[HarmonyPatch]
public static class Tailwind {
    /// <summary>
    /// Set only while one of the Ship methods below is running, so wind asked for anywhere else is
    /// left alone.
    /// </summary>
    static Ship s_ship;

    [HarmonyPatch(typeof(Ship), "GetSailForce"), HarmonyPrefix]
    static void SailForce(Ship __instance) => s_ship = __instance;

    [HarmonyPatch(typeof(Ship), nameof(Ship.GetWindAngleFactor)), HarmonyPrefix]
    static void AngleFactor(Ship __instance) => s_ship = __instance;

    [HarmonyPatch(typeof(Ship), nameof(Ship.UpdateSail)), HarmonyPrefix]
    static void Sail(Ship __instance) => s_ship = __instance;

    [HarmonyPatch(typeof(Ship), nameof(Ship.GetWindAngle)), HarmonyPrefix]
    static void WindAngle(Ship __instance) => s_ship = __instance;

    /// <summary>
    /// Finalizers run even when the method throws, so a failed call never leaves a ship behind for
    /// later wind queries.
    /// </summary>
    [HarmonyPatch(typeof(Ship), nameof(Ship.GetSailForce)), HarmonyFinalizer]
    static void SailForceEnd() => s_ship = null;

    [HarmonyPatch(typeof(Ship), nameof(Ship.GetWindAngleFactor)), HarmonyFinalizer]
    static void AngleFactorEnd() => s_ship = null;

    [HarmonyPatch(typeof(Ship), nameof(Ship.UpdateSail)), HarmonyFinalizer]
    static void SailEnd() => s_ship = null;

    [HarmonyPatch(typeof(Ship), nameof(Ship.GetWindAngle)), HarmonyFinalizer]
    static void WindAngleEnd() => s_ship = null;

    [HarmonyPatch(typeof(EnvMan), nameof(EnvMan.GetWindDir)), HarmonyPostfix]
    static void WindDir(ref Vector3 __result) {
        Ship ship = s_ship;
        if (ship == null) return;

        float fraction = HelmsmanGift(ship);
        if (fraction <= 0f) return;

        Vector3 ahead = Vector3.ProjectOnPlane(ship.transform.forward, Vector3.up);
        if (ahead.sqrMagnitude < 0.0001f) return; // the ship pointing straight up has no heading

        float force = __result.magnitude; // storms keep their strength, only the direction comes round
        // Slerp between unit vectors stays unit length. A fraction of 0.5 turns a wind 90° off the
        // heading to 45° off.
        __result = Vector3.Slerp(__result.normalized, ahead.normalized, Mathf.Clamp01(fraction)) * force;
    }

    /// <summary>The player at the helm's synergy fraction, else 0.</summary>
    static float HelmsmanGift(Ship ship) {
        if (ship.m_shipControlls == null) return 0f;

        long steerer = ship.m_shipControlls.GetUser(); // 0 when no one steers
        if (steerer == 0) return 0f;

        foreach (Player sailor in ship.m_players) // the ship's riders
            if (sailor != null && sailor.GetPlayerID() == steerer)
                return SynergyGift.ValueOf(sailor.GetZDOID(), SynergyGift.Tailwind);
        return 0f;
    }
}

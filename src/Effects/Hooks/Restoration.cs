namespace ForgeOfEnchantment.Effects.Hooks;

using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using ForgeOfEnchantment.Core;

/// <summary>
/// Mending sweep: right-clicking with a restoration weapon — hoe, hammer, any modded tool — also
/// repairs the pieces around the one being repaired. Vanilla repairs only the aimed piece; this
/// adds the surroundings, costing the same stamina, eitr and durability per piece mended, and
/// recipes' station rules are kept.
/// </summary>
[HarmonyPatch]
public static class Restoration {
    public const string Id = "restoration";

    public const float Radius = 15f;

    // Pieces within the radius, nearest first.
    private static readonly List<KeyValuePair<float, WearNTear>> s_inRange = new();

    // A sweep repairs as many pieces as the player can pay for; the build effect plays for the first few only.
    private const int EffectsShown = 4;

    /// <summary>Pieces nearby, each repaired under the player's own rules.</summary>
    [HarmonyPatch(typeof(Player), nameof(Player.Repair)), HarmonyPostfix]
    static void RepairAround(Player __instance, ItemDrop.ItemData toolItem) {
        // Only the local player sweeps, and only in build mode, because every cost below is drawn
        // from this client's player and tool.
        if (__instance != Player.m_localPlayer || toolItem == null || !__instance.InPlaceMode()) return;
        if (!ItemSockets.HasEffect(toolItem, Id)) return;

        Piece center = __instance.GetHoveringPiece();
        if (center == null) return; // looking at terrain: nothing stands to repair

        Vector3 origin = center.transform.position;
        // Collect refills the shared list; it is cleared again after the loop, so no piece is held
        // between repairs.
        Collect(origin, center);

        int mended = 0;
        foreach (KeyValuePair<float, WearNTear> pair in s_inRange) {
            // Checked before each piece, so the sweep stops at the first one the player cannot
            // afford, with the nearest pieces already served.
            if (!CanPay(__instance, toolItem)) break;

            WearNTear nearby = pair.Value;
            if (nearby == null) continue;

            Piece piece = nearby.m_piece;
            if (piece == null || !StationInRange(__instance, piece)) continue;
            if (!PrivateArea.CheckAccess(piece.transform.position)) continue;
            // Repair returns false for a piece that needed nothing, and only a piece actually
            // mended is paid for.
            if (!nearby.Repair()) continue;

            Pay(__instance, toolItem);
            if (mended < EffectsShown)
                piece.m_placeEffect.Create(piece.transform.position, piece.transform.rotation,
                    null, 1f, -1, __instance.GetZDOID());
            mended++;
        }
        s_inRange.Clear();

        // Vanilla says "Repaired" for the one it touched; this explains the rest.
        if (mended > 0)
            __instance.Message(MessageHud.MessageType.TopLeft,
                Localization.instance.Localize("$foe_msg_restored", mended.ToString()));
    }

    /// <summary>Placed pieces within the radius, nearest first.</summary>
    private static void Collect(Vector3 origin, Piece center) {
        s_inRange.Clear();
        // Distances are compared squared: a 15 m radius is 225, with no square root per piece.
        float radiusSqr = Radius * Radius;
        foreach (WearNTear nearby in WearNTear.GetAllInstances()) {
            if (nearby == null || nearby.m_piece == center) continue; // vanilla already did the aimed one

            float distanceSqr = (nearby.transform.position - origin).sqrMagnitude;
            if (distanceSqr <= radiusSqr) s_inRange.Add(new KeyValuePair<float, WearNTear>(distanceSqr, nearby));
        }
        // Squared distances sort in the same order as distances, so the nearest pieces come first.
        s_inRange.Sort(static (a, b) => a.Key.CompareTo(b.Key));
    }

    /// <summary>
    /// Vanilla's rule for a recipe with a crafting station: the station itself, or one within reach.
    /// The piece is what the recipe was made for; where it stands still has to have that station near.
    /// </summary>
    private static bool StationInRange(Player player, Piece piece) {
        // With no placement cost the station rule is skipped, the same as for building.
        if (player.m_noPlacementCost) return true;
        if (piece.m_craftingStation == null) return true;

        return CraftingStation.HaveBuildStationInRange(piece.m_craftingStation.m_name,
            player.transform.position)
            || ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoWorkbench);
    }

    private static bool CanPay(Player player, ItemDrop.ItemData tool) {
        return player.HaveStamina(player.GetBuildStamina())
            && (tool.m_shared.m_attack.m_attackEitr <= 0f || player.HaveEitr(tool.m_shared.m_attack.m_attackEitr))
            && (!tool.m_shared.m_useDurability || tool.m_durability > 0f);
    }

    private static void Pay(Player player, ItemDrop.ItemData tool) {
        player.UseStamina(player.GetBuildStamina());
        player.UseEitr(tool.m_shared.m_attack.m_attackEitr);
        if (tool.m_shared.m_useDurability)
            tool.m_durability = Mathf.Max(0f, tool.m_durability - tool.m_shared.m_useDurabilityDrain * Game.m_durabilityRate);
    }
}

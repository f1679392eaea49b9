/*
 * After Register subscribes it, Recount runs on each socket-effect refresh and sums into s_removed
 * the magnitude of every negative movement modifier on the local player's eight equipment slots
 * whose item carries the effect. Two postfixes add that sum back to the equipment movement
 * modifier and to the movement slot of the modifier total that includes status effects, cancelling
 * only those penalties. A prefix records the tooltip builder's length so the postfix can cut the
 * movement line the call appended for such an item.
 */
using System;
using System.Text;
using ForgeOfEnchantment.Core;
using HarmonyLib;
using UnityEngine;

namespace ForgeOfEnchantment.Effects.Hooks
{
    /// <summary>
    /// Socketed gear stops slowing you down - a negative movement modifier on an item with the effect is taken out of
    /// the player's movement, everything that reads it. Positive modifiers stay.
    /// </summary>
    [HarmonyPatch]
    public static class MovementPenalty
    {
        public const string Id = "movement_penalty";

        // the movement slot of the equipment modifiers, and its tooltip line
        private const int MovementIndex = 0;
        private const string StatLine = "\n$item_movement_modifier:";

        /// <summary>
        /// Always zero or positive; example: items with -0.05 and -0.1 give 0.15.
        /// </summary>
        private static float s_removed;

        public static void Register()
        {
            SocketEffectService.Refreshed += Recount;
        }

        public static bool Frees(ItemDrop.ItemData item) =>
            item != null && item.m_shared.m_movementModifier < 0f && ItemSockets.HasEffect(item, Id);

        /// <summary>
        /// Reset first so unequipped items stop counting; with no local player the sum stays zero.
        /// </summary>
        private static void Recount()
        {
            s_removed = 0f;
            if (Player.m_localPlayer == null) return;
            Count(Player.m_localPlayer.m_rightItem);
            Count(Player.m_localPlayer.m_leftItem);
            Count(Player.m_localPlayer.m_chestItem);
            Count(Player.m_localPlayer.m_legItem);
            Count(Player.m_localPlayer.m_helmetItem);
            Count(Player.m_localPlayer.m_shoulderItem);
            Count(Player.m_localPlayer.m_utilityItem);
            Count(Player.m_localPlayer.m_trinketItem);
        }

        private static void Count(ItemDrop.ItemData item)
        {
            if (Frees(item)) s_removed -= item.m_shared.m_movementModifier;
        }

        [HarmonyPatch(typeof(Player), "GetEquipmentMovementModifier")]
        [HarmonyPostfix]
        private static void TakeOut(Player __instance, ref float __result)
        {
            if (s_removed > 0f && __instance == Player.m_localPlayer) __result += s_removed;
        }

        [HarmonyPatch(typeof(Player), "GetEquipmentModifierPlusSE")]
        [HarmonyPostfix]
        private static void TakeOutOfTotal(Player __instance, int index, ref float __result)
        {
            if (index == MovementIndex && s_removed > 0f && __instance == Player.m_localPlayer)
                __result += s_removed;
        }

        // the item's movement line is left out of its tooltip
        [HarmonyPatch(typeof(Player), "AppendEquipmentModifierTooltips")]
        [HarmonyPrefix]
        private static void MarkStart(StringBuilder sb, out int __state) { __state = sb.Length; }

        [HarmonyPatch(typeof(Player), "AppendEquipmentModifierTooltips")]
        [HarmonyPostfix]
        private static void LeaveOutStat(ItemDrop.ItemData item, StringBuilder sb, int __state)
        {
            if (!Frees(item)) return;
            // Only the text appended during this call is searched, so earlier tooltip lines are
            // never touched.
            string added = sb.ToString(__state, sb.Length - __state);
            int start = added.IndexOf(StatLine, StringComparison.Ordinal);
            if (start < 0) return;
            int end = added.IndexOf('\n', start + 1);
            // Removes from the line's leading newline up to, but not including, the next newline,
            // or to the end when it is the last line.
            sb.Remove(__state + start, (end < 0 ? added.Length : end) - start);
        }
    }
}

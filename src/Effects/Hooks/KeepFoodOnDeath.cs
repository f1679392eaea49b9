/*
 * For the owning local player with food, a successful roll copies the food list before OnDeath
 * runs; the postfix then replaces what OnDeath left with that copy and shows a message. A failed
 * roll or empty list leaves __state null and the postfix does nothing.
 */
using System.Collections.Generic;
using HarmonyLib;

namespace ForgeOfEnchantment.Effects.Hooks
{
    /// <summary>
    /// Keep your food when you die - the food list is put back after death clears it.
    /// </summary>
    [HarmonyPatch(typeof(Player), "OnDeath")]
    public static class KeepFoodOnDeath
    {
        [HarmonyPrefix]
        private static void Prefix(Player __instance, out List<Player.Food> __state)
        {
            __state = null;
            if (__instance != Player.m_localPlayer || !__instance.m_nview.IsOwner() || __instance.m_foods.Count == 0) return;
            // A separate list is needed because OnDeath empties the player's own list instance.
            if (SynergyGift.Roll("keep_food_on_death")) __state = new List<Player.Food>(__instance.m_foods);
        }

        [HarmonyPostfix]
        private static void Postfix(Player __instance, List<Player.Food> __state)
        {
            if (__state == null) return;
            __instance.m_foods.Clear();
            __instance.m_foods.AddRange(__state);
            __instance.Message(MessageHud.MessageType.TopLeft, "$foe_msg_food_kept_death");
        }
    }
}

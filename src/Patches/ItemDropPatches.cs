/*
 * Hooks items dropped in the world. Awake hands each drop to DropRarity. Start attaches a trophy
 * mark to trophies, or a ground glow to other items unless UiScene reports headless. A trophy's
 * hover text has its leading name recolored by rarity.
 */
using ForgeOfEnchantment.Core;
using ForgeOfEnchantment.Integration;
using ForgeOfEnchantment.Style;
using HarmonyLib;
using M2Core.UI;

namespace ForgeOfEnchantment.Patches;

[HarmonyPatch]
public static class ItemDropPatches
{
    [HarmonyPatch(typeof(ItemDrop), nameof(ItemDrop.Awake))]
    [HarmonyPostfix]
    private static void AwakePostfix(ItemDrop __instance) => DropRarity.OnAwake(__instance);

    [HarmonyPatch(typeof(ItemDrop), nameof(ItemDrop.Start))]
    [HarmonyPostfix]
    private static void StartPostfix(ItemDrop __instance)
    {
        if (SocketRules.IsTrophy(__instance.m_itemData))
        {
            TrophyMark.Attach(__instance);
        }
        else if (!UiScene.IsHeadless)
        {
            GearGlow.AttachGround(__instance);
        }
    }

    [HarmonyPatch(typeof(ItemDrop), nameof(ItemDrop.GetHoverText))]
    [HarmonyPostfix]
    private static void GetHoverTextPostfix(ItemDrop __instance, ref string __result)
    {
        ItemDrop.ItemData item = __instance.m_itemData;
        if (!SocketRules.IsTrophy(item) || string.IsNullOrEmpty(__result))
        {
            return;
        }

        string name = Localization.instance.Localize(item.m_shared.m_name);
        // Rebuilds the prefix the hover text is expected to start with. Quality 3 gives the name
        // followed by "[3] ", while quality 1 gives just the name. If the text does not start with
        // this prefix, it is left unchanged.
        string plainName = item.m_quality > 1 ? name + "[" + item.m_quality + "] " : name;
        if (__result.StartsWith(plainName))
        {
            // The rarity-colored name replaces the whole prefix, so the "[n] " part is dropped and
            // the rest of the text is kept.
            __result = RarityStyle.Colored(item.m_quality, name) + __result.Substring(plainName.Length);
        }
    }
}

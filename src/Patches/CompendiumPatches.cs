/*
 * Adds the mod's compendium entries to the game's raven tutorial texts and to the texts dialog,
 * and extends how that dialog shows and scrolls pages. Tutorial.Awake registers one tutorial text
 * per Compendium.Hugin topic. UpdateTextsList merges Compendium.Pages into the sorted middle of
 * the dialog's list. ShowText and the gamepad hooks pass the shown page to CompendiumTable and
 * CompendiumScroll. Picking up a trophy teaches a topic, and AddActiveEffects appends an
 * active-effects block to the first entry.
 */
using System;
using System.Collections.Generic;
using ForgeOfEnchantment.Core;
using ForgeOfEnchantment.Core.Catalogs;
using ForgeOfEnchantment.Integration;
using ForgeOfEnchantment.UI;
using HarmonyLib;

namespace ForgeOfEnchantment.Patches;

[HarmonyPatch]
public static class CompendiumPatches
{
    [HarmonyPatch(typeof(Tutorial), nameof(Tutorial.Awake))]
    [HarmonyPostfix]
    private static void TutorialAwakePostfix(Tutorial __instance)
    {
        foreach (Compendium.Topic topic in Compendium.Hugin)
        {
            string name = Compendium.TutorialName(topic);
            // Topics already registered under the same name are skipped, so a repeated Awake adds
            // no duplicates.
            if (__instance.m_texts.Exists(text => text.m_name == name))
            {
                continue;
            }
            __instance.m_texts.Add(new Tutorial.TutorialText
            {
                m_name = name,
                m_topic = Compendium.RavenTopic(topic),
                m_text = Compendium.RavenText(topic),
                m_label = "",
                m_tutorialTrigger = "",
                m_globalKeyTrigger = "",
            });
        }
    }

    [HarmonyPatch(typeof(TextsDialog), nameof(TextsDialog.UpdateTextsList))]
    [HarmonyPostfix]
    private static void UpdateTextsListPostfix(TextsDialog __instance)
    {
        List<KeyValuePair<string, string>> pages = Compendium.Pages(Player.m_localPlayer, ForgeConfig.ShowAllHuntGroupCreatures);
        if (pages.Count == 0)
        {
            return;
        }

        List<TextsDialog.TextInfo> texts = __instance.m_texts;
        // The first two entries and the last entry stay in place, and only the range between them
        // is re-sorted with the new pages. With 5 texts, start is 2 and end is 4, so entries 2 and
        // 3 are taken. With 2 texts, start is 2 and end is max(2, 1) = 2, so the middle starts
        // empty and the pages go in at index 2.
        int start = Math.Min(2, texts.Count);
        int end = Math.Max(start, texts.Count - 1);
        // GetRange returns a separate list, so the dialog's list only changes at the RemoveRange
        // and InsertRange below.
        List<TextsDialog.TextInfo> middle = texts.GetRange(start, end - start);
        foreach (KeyValuePair<string, string> page in pages)
        {
            middle.Add(new TextsDialog.TextInfo(page.Key, page.Value));
        }
        // Sorting uses string.CompareTo on the topic, so the order is culture-sensitive.
        middle.Sort((a, b) => a.m_topic.CompareTo(b.m_topic));

        texts.RemoveRange(start, end - start);
        texts.InsertRange(start, middle);
    }

    [HarmonyPatch(typeof(TextsDialog), nameof(TextsDialog.ShowText), new[] { typeof(TextsDialog.TextInfo) })]
    [HarmonyPostfix]
    private static void ShowTextPostfix(TextsDialog __instance, TextsDialog.TextInfo text)
    {
        CompendiumTable.Show(__instance, text);
        CompendiumScroll.Shown(__instance, text);
    }

    [HarmonyPatch(typeof(TextsDialog), nameof(TextsDialog.UpdateGamepadInput))]
    [HarmonyPrefix]
    private static void UpdateGamepadInputPrefix(TextsDialog __instance) => CompendiumScroll.Before(__instance);

    [HarmonyPatch(typeof(TextsDialog), nameof(TextsDialog.UpdateGamepadInput))]
    [HarmonyPostfix]
    private static void UpdateGamepadInputPostfix(TextsDialog __instance) => CompendiumScroll.After(__instance);

    [HarmonyPatch(typeof(Player), nameof(Player.AddKnownItem))]
    [HarmonyPostfix]
    private static void AddKnownItemPostfix(Player __instance, ItemDrop.ItemData item)
    {
        // Only the local player's trophy pickups teach topics.
        if (__instance != Player.m_localPlayer || item == null || !ItemTraits.IsAnyTrophy(item))
        {
            return;
        }
        // A trophy that the current catalog maps to a stand teaches the stands topic. Any other
        // trophy accepted by SocketRules.IsTrophy teaches the trophies topic.
        if (ForgeCatalog.Current.FindStandByTrophy(SocketRules.TrophyPrefabName(item)) != null)
        {
            Compendium.Teach(Compendium.Topic.Stands);
        }
        else if (SocketRules.IsTrophy(item))
        {
            Compendium.Teach(Compendium.Topic.Trophies);
        }
    }

    [HarmonyPatch(typeof(TextsDialog), nameof(TextsDialog.AddActiveEffects))]
    [HarmonyPostfix]
    private static void AddActiveEffectsPostfix(TextsDialog __instance)
    {
        // Entry 0 is changed below, so an empty list is left alone.
        if (__instance.m_texts.Count == 0)
        {
            return;
        }
        string block = ActiveEffectsBlock.Build(Player.m_localPlayer);
        if (block.Length == 0)
        {
            return;
        }
        TextsDialog.TextInfo info = __instance.m_texts[0];
        info.m_text = ActiveEffectsBlock.Append(info.m_text, block);
        // The block is appended in place on the first entry, and that entry is then handed to
        // CompendiumScroll.
        CompendiumScroll.TakeOver(info);
    }
}

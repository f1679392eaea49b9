/*
 * Draws a column of hunt-group rows beside the forge's crafting panel, one row per HuntGroup
 * value. Each row shows the group's stage, and while the expand key is held it also shows the
 * group's worn trophies with threshold markers. Ensure builds the root and a hidden content object
 * once and subscribes Refresh to SocketEffectService.Refreshed. SetVisible shows and positions the
 * content, and a driver component polls the expand key every frame. Refresh rebuilds everything
 * only when the service version, the preview stamp or the expanded flag changes. A preview set
 * through SetPreview is drawn against the current standing.
 */
using System;
using System.Collections.Generic;
using ForgeOfEnchantment.Core;
using ForgeOfEnchantment.Core.Catalogs;
using ForgeOfEnchantment.Effects;
using ForgeOfEnchantment.Style;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ForgeOfEnchantment.UI
{
    internal static partial class HuntGroupPanel
    {
        /// <summary>
        /// Layout is right-aligned: the head sits at the row's right edge and trophy slots extend
        /// leftward from it.
        /// </summary>
        private const float HeadSize = 52f;
        private const float TrophySize = 36f;
        private const float HeadGap = 8f;
        private const float RowGap = 8f;
        private const float BelowRepair = 12f;
        private const float TrophyGap = 3f;
        /// <summary>
        /// Alpha for the group tint on padding slots that hold no trophy.
        /// </summary>
        private const float EmptyAlpha = 0.32f;
        /// <summary>
        /// Alpha for a threshold marker whose step has not been reached yet.
        /// </summary>
        private const float OpenStepAlpha = 0.65f;
        /// <summary>
        /// All enum values in declaration order. Each value's index sets its row's vertical offset.
        /// </summary>
        private static readonly HuntGroup[] Groups = (HuntGroup[])Enum.GetValues(typeof(HuntGroup));
        private static RectTransform s_root;
        private static RectTransform s_content;
        private static HuntGroupPlan s_preview;
        /// <summary>
        /// Incremented on every SetPreview, so the cache key changes even when the same plan, or
        /// null again, is set.
        /// </summary>
        private static int s_previewStamp;
        /// <summary>
        /// Key of the last build. Setting it to null forces the next Refresh to rebuild.
        /// </summary>
        private static string s_key;
        /// <summary>
        /// Keeps the Refreshed handler from being added more than once.
        /// </summary>
        private static bool s_subscribed;
        private static bool s_expanded;

        /// <summary>
        /// Does nothing away from the forge or once the root exists. The root and content are
        /// anchored at the crafting panel's top-left with a top-right pivot, so their position
        /// marks where the column's right edge goes.
        /// </summary>
        public static void Ensure(InventoryGui gui, bool atForge)
        {
            if (gui == null || gui.m_crafting == null || s_root != null || !atForge) return;
            s_root = UiKit.Container("foe_hunt_groups", gui.m_crafting);
            s_root.anchorMin = s_root.anchorMax = new Vector2(0f, 1f);
            s_root.pivot = new Vector2(1f, 1f);
            s_content = UiKit.Container("content", s_root);
            s_content.anchorMin = s_content.anchorMax = new Vector2(0f, 1f);
            s_content.pivot = new Vector2(1f, 1f);
            s_content.anchoredPosition = Vector2.zero;
            s_content.gameObject.SetActive(false);
            // The driver sits on the content object, so Unity calls its Update only while the
            // content is active.
            s_content.gameObject.AddComponent<HuntGroupPanelDriver>();
            if (!s_subscribed)
            {
                SocketEffectService.Refreshed += Refresh;
                s_subscribed = true;
            }
        }

        public static void SetVisible(InventoryGui gui, bool visible)
        {
            // Before Ensure has built the content there is nothing to show or hide.
            if (s_content == null) return;
            s_content.gameObject.SetActive(visible);
            if (!visible) return;
            // Refresh skips work while the content is hidden, so the key is cleared to force a
            // fresh build when it is shown again.
            s_key = null;
            Place(gui);
            Refresh();
        }

        internal static void PollKey()
        {
            // Rebuilds only when the held state changes, not on every frame the key stays down.
            bool expanded = Expanded;
            if (expanded == s_expanded) return;
            s_expanded = expanded;
            Refresh();
        }

        public static void SetPreview(HuntGroupPlan preview)
        {
            s_preview = preview;
            s_previewStamp++;
            Refresh();
        }

        public static void ClearPreview()
        {
            // Avoids bumping the stamp and rebuilding when no preview is set.
            if (s_preview == null) return;
            SetPreview(null);
        }

        private static bool Expanded
        {
            get { return ZInput.GetButton("AltPlace") || ZInput.GetButton("JoyLStick"); }
        }

        private static void Refresh()
        {
            // Hidden or missing content is not built. SetVisible forces a rebuild once it is
            // shown.
            if (s_content == null || !s_content.gameObject.activeInHierarchy) return;
            bool expanded = s_expanded;
            // For example, version 12, stamp 3 and expanded give "12|3|True". Any change to one of
            // these parts triggers a rebuild.
            string key = SocketEffectService.Version + "|" + s_previewStamp + "|" + expanded;
            if (key == s_key) return;
            s_key = key;
            try
            {
                Build(expanded);
            }
            catch (Exception error)
            {
                Plugin.Log.LogError(string.Format("Hunt group rows failed: {0}", error));
            }
        }

        /// <summary>
        /// One row a group, top down: the group's head with its stage (and the previewed one), and,
        /// while expanded, its worn trophies.
        /// </summary>
        private static void Build(bool expanded)
        {
            // Every build discards all earlier rows and recreates them.
            UiKit.DestroyChildren(s_content);
            ForgeCatalog catalog = ForgeCatalog.Current;
            HuntGroupStanding now = SocketEffectService.Current.HuntGroups;
            // Without a preview, after equals now, so each head shows a single numeral.
            HuntGroupStanding after = s_preview != null ? s_preview.After : now;
            Dictionary<HuntGroup, List<string>> worn = HuntGroupForecast.Worn();
            for (int i = 0; i < Groups.Length; i++)
            {
                HuntGroup group = Groups[i];
                RectTransform row = UiKit.Container("foe_hunt_row", s_content);
                row.anchorMin = row.anchorMax = row.pivot = new Vector2(1f, 1f);
                row.sizeDelta = new Vector2(HeadSize, HeadSize);
                // Rows step down by 52 + 8 = 60 units; the third row (i = 2) sits at -120.
                row.anchoredPosition = new Vector2(0f, -i * (HeadSize + RowGap));
                HuntGroupSlot head = HuntGroupSlot.Build(row, HeadSize, group);
                head.Rect.anchorMin = head.Rect.anchorMax = head.Rect.pivot = new Vector2(1f, 0.5f);
                head.Rect.anchoredPosition = Vector2.zero;
                head.Show(group, now, after.Stage(group));
                // While collapsed, only the heads are drawn.
                if (!expanded) continue;
                List<string> trophies = worn.TryGetValue(group, out List<string> list) ? list : new List<string>();
                Trophies(row, group, trophies, InGroup(s_preview?.Added, group), after, catalog);
            }
        }

        /// <summary>
        /// Worn trophies come first, then preview-added ones, each placed one slot further left. A
        /// trophy the preview removes is greyed out, and a chosen one gets a selection frame. Empty
        /// slots then pad the row up to the last threshold, and the slot at each threshold position
        /// is tinted in the group colour.
        /// </summary>
        private static void Trophies(RectTransform row, HuntGroup group, List<string> trophies, List<string> added, HuntGroupStanding after, ForgeCatalog catalog)
        {
            List<RectTransform> places = new List<RectTransform>();
            foreach (string trophy in trophies)
            {
                RectTransform slot = Trophy(row, places.Count, trophy, group);
                places.Add(slot);
                if (s_preview == null) continue;
                if (s_preview.Removed.Contains(trophy)) SocketSlotWidget.SetGreyedOut(slot);
                else if (s_preview.Chosen.Contains(trophy)) Frame(slot);
            }
            foreach (string trophy in added)
            {
                RectTransform slot = Trophy(row, places.Count, trophy, group);
                SocketSlotWidget.MarkPreview(slot);
                places.Add(slot);
            }
            // A group without thresholds gets no padding and no markers.
            if (!catalog.HuntGroupThresholds.TryGetValue(group, out int[] thresholds) || thresholds.Length == 0) return;
            while (places.Count < thresholds[thresholds.Length - 1]) places.Add(Empty(row, places.Count));
            Color color = HuntGroupStyle.Color(group);
            int stage = after.Stage(group);
            // At most three steps are marked. Reached steps (step < stage) use the full colour;
            // the rest use it at 0.65 alpha. With thresholds {2, 4, 6} and stage 1, slot 2 is full
            // and slots 4 and 6 are faded.
            for (int step = 0; step < thresholds.Length && step < 3; step++)
            {
                // Threshold n marks the n-th slot, at index n - 1.
                RectTransform slot = places[thresholds[step] - 1];
                InventoryElement element = slot.GetComponentInChildren<InventoryElement>(true);
                SlotMarkers.ShowColor(element.gameObject, step < stage ? color : UiKit.WithAlpha(color, OpenStepAlpha), element.transform.localScale.x);
            }
        }

        private static List<string> InGroup(HashSet<string> trophies, HuntGroup group)
        {
            List<string> result = new List<string>();
            // With no preview, no trophies are added.
            if (trophies == null) return result;
            foreach (string prefab in trophies)
            {
                HuntGroup? found = HuntGroupForecast.GroupOf(prefab);
                if (found == group) result.Add(prefab);
            }
            // HashSet order is not defined, so sorting keeps the added slots in a stable order
            // across rebuilds.
            result.Sort(StringComparer.Ordinal);
            return result;
        }

        private static RectTransform Trophy(RectTransform row, int place, string trophy, HuntGroup group)
        {
            RectTransform slot = SocketSlotWidget.Create(row, TrophySize, ItemPrefabs.Icon(trophy), 0, HuntGroupStyle.Color(group));
            // The quality label is hidden on trophy slots.
            slot.GetComponentInChildren<InventoryElement>(true).m_quality.enabled = false;
            Position(slot, place);
            return slot;
        }

        private static RectTransform Empty(RectTransform row, int place)
        {
            RectTransform slot = SocketSlotWidget.Create(row, TrophySize, null);
            // When the slot has a group tint, it is faded to mark an unfilled place.
            Transform tint = slot.GetComponentInChildren<InventoryElement>(true).transform.Find("foe_group_tint");
            if (tint != null)
            {
                Image image = tint.GetComponent<Image>();
                image.color = UiKit.WithAlpha(image.color, EmptyAlpha);
            }
            Position(slot, place);
            return slot;
        }

        private static void Frame(RectTransform slot)
        {
            // The slot's selection frame is turned on.
            slot.GetComponentInChildren<InventoryElement>(true).m_selected.SetActive(true);
        }

        private static void Position(RectTransform slot, int place)
        {
            slot.anchorMin = slot.anchorMax = new Vector2(1f, 0.5f);
            slot.pivot = new Vector2(1f, 0.5f);
            // Place 0 sits at -(52 + 8) = -60, and each later place is 36 + 3 = 39 further left;
            // place 2 sits at -138.
            slot.anchoredPosition = new Vector2(-(HeadSize + HeadGap + place * (TrophySize + TrophyGap)), 0f);
        }

        /// <summary>
        /// x follows the repair button's horizontal centre plus 26. The vertical offset is the
        /// larger of two distances from the panel top: below the active repair button with a
        /// 12-unit gap, and down to the recipe list viewport's top.
        /// </summary>
        private static void Place(InventoryGui gui)
        {
            RectTransform panel = gui.m_crafting;
            float x = 0f;
            float belowRepair = 0f;
            Vector3[] world = new Vector3[4];
            if (gui.m_repairButton != null)
            {
                ((RectTransform)gui.m_repairButton.transform).GetWorldCorners(world);
                float bottom = float.MaxValue, left = float.MaxValue, right = float.MinValue;
                foreach (Vector3 c in world)
                {
                    Vector3 local = panel.InverseTransformPoint(c);
                    bottom = Mathf.Min(bottom, local.y);
                    left = Mathf.Min(left, local.x);
                    right = Mathf.Max(right, local.x);
                }
                // x is measured from the panel's left edge, because the root is anchored there.
                x = (left + right) * 0.5f + 26f - panel.rect.xMin;
                if (gui.m_repairButton.gameObject.activeInHierarchy) belowRepair = panel.rect.yMax - bottom + BelowRepair;
            }
            ScrollRect viewport = gui.m_recipeListRoot != null ? gui.m_recipeListRoot.GetComponentInParent<ScrollRect>(true) : null;
            if (viewport != null)
            {
                ((RectTransform)viewport.transform).GetWorldCorners(world);
                // GetWorldCorners lists the top-left corner at index 1, so this measures down to
                // the viewport's top edge.
                belowRepair = Mathf.Max(belowRepair, panel.rect.yMax - panel.InverseTransformPoint(world[1]).y);
            }
            // y is negative because the root is anchored at the panel's top.
            s_root.anchoredPosition = new Vector2(x, -belowRepair);
        }
    }

    internal sealed class HuntGroupPanelDriver : MonoBehaviour
    {
        /// <summary>
        /// Runs every frame while the content is active, letting the panel react to the expand key.
        /// </summary>
        private void Update() { HuntGroupPanel.PollKey(); }
    }
}

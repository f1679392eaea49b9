using System;
using ForgeOfEnchantment.Core;
using UnityEngine;
using UnityEngine.UI;

namespace ForgeOfEnchantment.UI
{
    /// <summary>
    /// The crafting panel's socket row: the selected item's sockets, each the one slot everywhere,
    /// tooltip included. The one view both tabs write to: the forge passes what it just drew or positioned,
    /// the Enchant tab passes what the row is about to do.
    /// </summary>
    public static class CraftingSocketRow
    {
        public const float SlotSize = 24f;
        public const float SlotGap = 3f;
        private const float OffsetBelowName = 14f;   // the gap under the name
        public const float Height = 42f;

        /// <summary>One line on the row's description, withdrawing it while the row is showing, so the
        /// description under it doesn't repeat the scars the slot already counts.</summary>
        public const string DescriptionClear = "\n";

        /// <summary>
        /// Built once and reused; Hide only deactivates it, so later Shows skip the build.
        /// </summary>
        private static RectTransform _row;          // the crafting panel's socket row; one per session
        private static ItemDrop.ItemData _item;     // the item on which the boxes below are standing
        private static string _key;                 // what was standing when, to skip redrawing the same thing

        public static bool IsShown => _row != null && _row.gameObject.activeSelf;

        /// <summary>Fill for the panel's last selection, put it onto the flow as the box's bottom row.</summary>
        public static void Show(InventoryGui gui, ItemDrop.ItemData item, TrophySocket ghost = null, int removed = -1, int revealing = -1)
        {
            // Hiding also clears the cached item and key, so the next valid Show always redraws.
            if (item == null || !SocketRules.IsSocketable(item))
            { Hide(); return; }

            SocketData data = ItemSockets.Read(item);
            // Nothing to show here: no open slot no row; a ghost is the exception, proof is worth seeing and computing.
            if (data.OpenSockets == 0 && ghost == null)
            { Hide(); return; }

            if (!EnsureBuilt(gui)) return;
            _row.gameObject.SetActive(true);

            // The key covers everything drawn: raw socket data, ghost prefab and rarity, removed
            // and revealing indices.
            string key = ItemSockets.ReadRaw(item) + "|" + (ghost != null ? ghost.TrophyPrefab + ghost.Rarity : "")
                       + "|" + removed + "|" + revealing;
            // The item is compared by reference, so a different item with identical sockets still
            // redraws.
            if (item == _item && key == _key) return;   // the skeleton is free, the boxes are not
            _item = item;
            _key = key;

            try
            {
                // Old boxes go first, or each redraw would stack a new set over the last.
                ForgeTabView.Clear(_row);
                for (int i = 0; i < data.OpenSockets; i++)
                {
                    // Filled sockets come first, the ghost takes only the first empty slot, and
                    // later slots stay empty. With 3 open, 1 filled and a ghost: filled, ghost,
                    // empty.
                    TrophySocket shown = i < data.Filled.Count
                        ? data.Filled[i]
                        : (i == data.Filled.Count ? ghost : null);

                    // Same sizes, whichever tab is drawing the row: size is an appearance question,
                    // and two hand-typed copies of the same number have already drifted once.
                    RectTransform b = SocketSlotWidget.Create(
                        _row,
                        SlotSize,
                        shown != null ? ItemPrefabs.Icon(shown.TrophyPrefab) : null,
                        shown?.Rarity ?? 0,
                        shown != null ? SocketText.GroupColor(shown.TrophyPrefab) : (Color?)null,
                        scars: shown?.Scars ?? 0);
                    // Anchored to the row's left edge and centred vertically, so x alone places
                    // each box.
                    b.anchorMin = b.anchorMax = b.pivot = new Vector2(0, 0.5f);
                    // Each step is 27 units (24 + 3): slot 2 starts at 54.
                    b.anchoredPosition = new Vector2(i * (SlotSize + SlotGap), 0);

                    // The box the next apply will fill, the one being revealed, and any still pending.
                    if (i >= data.Filled.Count && shown != null || i == revealing || shown != null && shown.IsPending) SocketSlotWidget.MarkPreview(b);
                    // The default of -1 matches no index, so nothing is greyed.
                    if (i == removed) SocketSlotWidget.SetGreyedOut(b);
                    if (shown != null) SocketSlotWidget.AddTooltip(b, ItemPrefabs.SharedName(shown.TrophyPrefab), ItemTooltip.SetTrophyTooltip(shown));
                }
            }
            catch (Exception ex)
            { Plugin.Log.LogError($"Socket row failed: {ex}"); }
        }

        public static void Hide()
        {
            if (_row != null) _row.gameObject.SetActive(false);
            // Clearing the key forces the next Show to redraw, even for the same item.
            _item = null;
            _key = null;
        }

        private static bool EnsureBuilt(InventoryGui gui)
        {
            if (_row != null) return true;

            // Under the name: a row the name overlaps is a row nobody sees.
            RectTransform anchor = gui.m_recipeName.rectTransform;
            var go = new GameObject("foe_socket_row", typeof(RectTransform));
            _row = go.GetComponent<RectTransform>();
            // worldPositionStays false keeps the copied anchors and position local to the name's
            // parent.
            _row.SetParent(anchor.parent, false);
            _row.anchorMin = anchor.anchorMin;
            _row.anchorMax = anchor.anchorMax;
            // The pivot below the name's own line: the row keeps the spot under it.
            _row.pivot = new Vector2(anchor.pivot.x, 1f);
            // Before layout the name's height can be 0; one slot's height is used instead.
            float nameHeight = anchor.rect.height > 0 ? anchor.rect.height : CraftingSocketRow.SlotSize;
            // The name's bottom edge sits height × (1 − pivot.y) below its position. Height 30,
            // pivot 0.5: 15 down, then 14 more, giving −29.
            _row.anchoredPosition = anchor.anchoredPosition + new Vector2(0, -(nameHeight * (1f - anchor.pivot.y)) - OffsetBelowName);
            // As wide as the name, one slot tall.
            _row.sizeDelta = new Vector2(anchor.sizeDelta.x, CraftingSocketRow.SlotSize);

            return true;
        }
    }
}

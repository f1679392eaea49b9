/*
 * Builds a preview of merging one item's filled trophy sockets into another: the source item and
 * its sockets on the left half, dimmed and grey-tinted, and the target on the right with its own
 * sockets, the incoming ones and any spare empty sockets. The constructor builds the two halves
 * and the arrow once and leaves the root inactive. Show activates it and rebuilds both halves only
 * when the items or their raw socket data change. Hide deactivates it and clears the cached key so
 * the next Show always rebuilds.
 */
using System.Collections.Generic;
using ForgeOfEnchantment.Core;
using M2Core.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ForgeOfEnchantment.UI;

/// <summary>Over-cap base and trophy side by side, source ghosted dimmer.</summary>
public sealed class MergeView
{
    private const float Inset = 4f;
    private const float ItemSize = 44f;
    private const float SlotSize = 30f;
    private const float SlotGap = 4f;
    private const float RowGap = 6f;
    private const float ArrowWidth = 30f;
    private const float SourceAlpha = 0.7f;
    private const float FirstSlotY = 50f;
    /// <summary>
    /// Multiplies the source icons to mid grey on top of the half-side CanvasGroup alpha, so the
    /// source reads as being consumed.
    /// </summary>
    private static readonly Color SourceIconTint = new Color(0.5f, 0.5f, 0.5f, 1f);

    private readonly RectTransform _root;
    private readonly RectTransform _source;
    private readonly RectTransform _target;
    private readonly TMP_Text _arrow;
    /// <summary>
    /// Identity of the last pair drawn; null forces a rebuild.
    /// </summary>
    private string _key;

    public MergeView(RectTransform parent, TMP_Text style)
    {
        _root = new GameObject("foe_merge", typeof(RectTransform)).GetComponent<RectTransform>();
        _root.SetParent(parent, false);
        _root.anchorMin = Vector2.zero;
        _root.anchorMax = Vector2.one;
        _root.offsetMin = new Vector2(Inset, Inset);
        _root.offsetMax = new Vector2(-Inset, -Inset);
        _source = Side("foe_merge_source", 0f, 0.5f);
        // A CanvasGroup dims the source half and everything later spawned under it at 0.7 alpha.
        _source.gameObject.AddComponent<CanvasGroup>().alpha = SourceAlpha;
        _target = Side("foe_merge_target", 0.5f, 1f);
        _arrow = UiKit.CloneText(style, _root, "foe_merge_arrow", style.fontSize * 1.4f);
        _arrow.textWrappingMode = TextWrappingModes.NoWrap;
        _arrow.text = "→";
        _arrow.alignment = TextAlignmentOptions.Center;
        _arrow.color = UiTheme.Colors.Orange;
        UiKit.Place(_arrow.rectTransform, new Vector2(0.5f, 1f), Vector2.zero, new Vector2(ArrowWidth, ItemSize));
        _root.gameObject.SetActive(false);
    }

    public void Hide()
    {
        if (_root.gameObject.activeSelf) _root.gameObject.SetActive(false);
        _key = null;
    }

    public void Show(InventoryGui gui, ItemDrop.ItemData source, ItemDrop.ItemData target)
    {
        if (!_root.gameObject.activeSelf) _root.gameObject.SetActive(true);
        // A target that cannot take the merge is treated as absent, so only the source and no
        // arrow is drawn.
        if (target != null && !SocketRules.CanMerge(source, target, out _)) target = null;
        // Keyed on object hash codes plus raw socket text, so the same items with changed sockets
        // still redraw; "-" stands for no target.
        string key = source.GetHashCode() + "|" + ItemSockets.ReadRaw(source) + "|" + (target != null ? target.GetHashCode() + "|" + ItemSockets.ReadRaw(target) : "-");
        if (key == _key) return;
        // The key is stored before building, so input that throws here is logged once and not
        // retried until the items or sockets change.
        _key = key;
        try
        {
            // Centres the block made of the item icon and the socket row (50 + 30 = 80 units tall)
            // vertically; e.g. a 120 tall root gives an inset of 20, and a root shorter than 80
            // gives 0.
            float inset = Mathf.Max(0f, (_root.rect.height - (FirstSlotY + SlotSize)) * 0.5f);
            _source.offsetMax = new Vector2(_source.offsetMax.x, -inset);
            _target.offsetMax = new Vector2(_target.offsetMax.x, -inset);
            _arrow.rectTransform.anchoredPosition = new Vector2(0f, -inset);
            IReadOnlyList<TrophySocket> incoming = ItemSockets.Read(source).Filled;
            UiKit.DestroyChildren(_source);
            // Both halves are cleared even when there is no target, so an earlier target does not
            // linger.
            UiKit.DestroyChildren(_target);
            ItemSlot(_source, source);
            List<Slot> sourceSlots = new List<Slot>();
            foreach (TrophySocket filled in incoming) sourceSlots.Add(new Slot(filled, filled.Scars, false));
            SocketRow(_source, sourceSlots);
            // Runs after the source widgets exist so every icon under the source half, item and
            // sockets alike, gets the grey tint.
            foreach (InventoryElement element in _source.GetComponentsInChildren<InventoryElement>(true))
                element.m_icon.color = SourceIconTint;
            _arrow.gameObject.SetActive(target != null);
            if (target == null) return;
            SocketData data = ItemSockets.Read(target);
            ItemSlot(_target, target);
            List<Slot> targetSlots = new List<Slot>();
            foreach (TrophySocket filled in data.Filled) targetSlots.Add(new Slot(filled, filled.Scars, false));
            // Incoming sockets gain one scar in the preview and are marked as previews so they
            // stand apart from sockets already on the target.
            foreach (TrophySocket filled in incoming) targetSlots.Add(new Slot(filled, filled.Scars + 1, true));
            // Spare open sockets after the merge; when this is zero or negative no empty slots are
            // added.
            int empties = data.OpenSockets - data.Filled.Count - incoming.Count;
            // A default Slot has no socket, 0 scars and is not incoming, which draws an empty
            // socket.
            for (int i = 0; i < empties; i++) targetSlots.Add(default);
            SocketRow(_target, targetSlots);
        }
        catch (System.Exception failure)
        {
            Plugin.Log.LogError("Merge view failed: " + failure);
        }
    }

    private static void ItemSlot(RectTransform side, ItemDrop.ItemData item)
    {
        RectTransform slot = SocketSlotWidget.Create(side, ItemSize, item.GetIcon(), item.m_quality);
        InventoryElement element = slot.GetComponentInChildren<InventoryElement>(true);
        if (element != null)
        {
            // The quality number shows only for items whose maximum quality is above 1.
            element.m_quality.enabled = item.m_shared.m_maxQuality > 1;
            element.m_quality.color = Color.white;
        }
        UiKit.Place(slot, new Vector2(0.5f, 1f), Vector2.zero, new Vector2(ItemSize, ItemSize));
        SocketSlotWidget.AddTooltip(slot, item.m_shared.m_name, item.GetTooltip());
    }

    private static void SocketRow(RectTransform side, List<Slot> slots)
    {
        // Row width is the slots plus the gaps between them; e.g. 3 slots give 3·30 + 2·4 = 98.
        float rowWidth = slots.Count * SlotSize + Mathf.Max(0, slots.Count - 1) * SlotGap;
        for (int i = 0; i < slots.Count; i++)
        {
            Slot slot = slots[i];
            TrophySocket socket = slot.Socket;
            RectTransform widget = SocketSlotWidget.Create(side, SlotSize,
                socket != null ? ItemPrefabs.Icon(socket.TrophyPrefab) : null,
                socket?.Rarity ?? 0, socket != null ? SocketText.GroupColor(socket.TrophyPrefab) : (Color?)null, scars: slot.Scars);
            // Centres the row on the side: with 3 slots x is −34, 0 and 34.
            float x = -rowWidth * 0.5f + SlotSize * 0.5f + i * (SlotSize + SlotGap);
            UiKit.Place(widget, new Vector2(0.5f, 1f), new Vector2(x, -FirstSlotY), new Vector2(SlotSize, SlotSize));
            if (slot.Incoming) SocketSlotWidget.MarkPreview(widget);
            if (socket != null)
                SocketSlotWidget.AddTooltip(widget, ItemPrefabs.SharedName(socket.TrophyPrefab), ItemTooltip.SetTrophyTooltip(socket));
        }
    }

    /// <summary>
    /// Creates one half of the root between two horizontal anchor fractions, stretched full height.
    /// </summary>
    private RectTransform Side(string name, float fromX, float toX)
    {
        RectTransform transform = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
        transform.SetParent(_root, false);
        transform.anchorMin = new Vector2(fromX, 0f);
        transform.anchorMax = new Vector2(toX, 1f);
        // Only the inner edge is pulled in by 15, leaving a 30-wide middle gap that matches the
        // arrow width.
        transform.offsetMin = new Vector2(fromX > 0f ? 15f : 0f, 0f);
        transform.offsetMax = new Vector2(toX < 1f ? -15f : 0f, 0f);
        return transform;
    }

    private struct Slot
    {
        public readonly TrophySocket Socket;
        public readonly int Scars;
        public readonly bool Incoming;
        public Slot(TrophySocket socket, int scars, bool incoming) { Socket = socket; Scars = scars; Incoming = incoming; }
    }
}

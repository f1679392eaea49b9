namespace ForgeOfEnchantment.UI;

using System;
using ForgeOfEnchantment.Core;
using ForgeOfEnchantment.Core.Catalogs;
using ForgeOfEnchantment.Style;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// The hover window's socket list for any socketable: one row per opening, each with
/// its slot and, when filled, the trophy's effect, followed by the synergy block when
/// the gear has one. Placed right after the tooltip's own text.
///
/// Cached against the tooltip, the item and its raw socket data, so per-frame calls
/// only rebuild when one of them changes.
/// </summary>
public static class TooltipSocketList
{
    /// <summary>
    /// Slot edge and row height in UI units. RowSpacing separates rows, and TextGap separates a
    /// slot from its text.
    /// </summary>
    private const float SlotSize = 36f;
    private const float RowSpacing = 2f;
    private const float TextGap = 8f;
    private const string ListName = "foe_socket_list";

    /// <summary>
    /// Only one tooltip, item and raw-data combination is cached at a time.
    /// </summary>
    private static GameObject _tooltip;
    private static ItemDrop.ItemData _item;
    private static string _raw;

    /// <summary>
    /// Ensures the list sits in the tooltip for this exact item and socket state,
    /// replacing an older list when the tooltip, item or socket data changed.
    /// </summary>
    public static void Ensure(GameObject tooltip, ItemDrop.ItemData item)
    {
        string raw = ItemSockets.ReadRaw(item);
        // The tooltip and item are compared by reference, and the raw data by string value. Any
        // change in the stored sockets triggers a rebuild.
        if (tooltip == _tooltip && item == _item && raw == _raw) return;

        _tooltip = tooltip;
        _item = item;
        _raw = raw;

        // Destroy takes effect at the end of the frame, so the old list and the new one briefly
        // coexist.
        Transform old = Utils.FindChild(tooltip.transform, ListName);
        if (old != null) Object.Destroy(old.gameObject);
        Attach(tooltip, item);
    }

    private static void Attach(GameObject tooltip, ItemDrop.ItemData item)
    {
        // The cache is already updated by this point, so an item that gets no list is not retried
        // every frame.
        if (tooltip == null || item == null || SocketRules.IsTrophy(item)) return;

        SocketData data = ItemSockets.Read(item);
        if (data.OpenSockets == 0) return;

        Transform textTransform = Utils.FindChild(tooltip.transform, "Text");
        TMP_Text textTemplate = textTransform != null ? textTransform.GetComponent<TMP_Text>() : null;
        if (textTemplate == null) return;

        GameObject list = new GameObject(ListName, typeof(RectTransform), typeof(VerticalLayoutGroup));
        RectTransform listRect = list.GetComponent<RectTransform>();
        listRect.SetParent(textTransform.parent, false);
        // Placed as the next sibling, so the parent's layout puts the list directly under the item
        // text.
        listRect.SetSiblingIndex(textTransform.GetSiblingIndex() + 1);
        // Width matches the tooltip text. Height starts at 0 for the layout to size.
        listRect.sizeDelta = new Vector2(textTemplate.rectTransform.sizeDelta.x, 0f);

        VerticalLayoutGroup layout = list.GetComponent<VerticalLayoutGroup>();
        layout.spacing = RowSpacing;
        layout.childControlWidth = true;
        layout.childControlHeight = true;
        layout.childForceExpandWidth = true;
        layout.childForceExpandHeight = false;
        // Top inset below the item text.
        layout.padding = new RectOffset(0, 0, 12, 0);

        // One row per opening, filled sockets first.
        for (int i = 0; i < data.OpenSockets; i++)
        {
            // Filled sockets take the first indexes, and the rest of the openings show empty. Only
            // the first OpenSockets entries are listed.
            TrophySocket socket = i < data.Filled.Count ? data.Filled[i] : null;
            AddRow(listRect, textTemplate, socket);
        }

        // The synergy block, last in the list.
        SynergyDefinition synergy = SynergyText.OfCape(item);
        if (synergy != null)
        {
            TMP_Text synergyText = CloneText(textTemplate, list.transform);
            synergyText.text = SynergyText.Block(synergy);
            synergyText.alignment = TextAlignmentOptions.TopLeft;
        }

    }

    private static TMP_Text CloneText(TMP_Text template, Transform parent) =>
        UiKit.CloneText(template, parent, "foe_socket_text", template.fontSize);

    // A row: the socket's slot, and for a filled socket its effect text beside it.
    private static void AddRow(RectTransform list, TMP_Text textTemplate, TrophySocket socket)
    {
        GameObject rowObject = new GameObject("foe_socket_line", typeof(RectTransform), typeof(HorizontalLayoutGroup), typeof(LayoutElement));
        RectTransform rowRect = rowObject.GetComponent<RectTransform>();
        rowRect.SetParent(list, false);

        HorizontalLayoutGroup layout = rowObject.GetComponent<HorizontalLayoutGroup>();
        layout.spacing = TextGap;
        layout.childAlignment = TextAnchor.MiddleLeft;
        layout.childControlWidth = true;
        layout.childControlHeight = true;
        layout.childForceExpandWidth = false;
        layout.childForceExpandHeight = false;

        LayoutElement rowLayout = rowObject.GetComponent<LayoutElement>();
        rowLayout.minHeight = SlotSize;

        if (socket == null)
        {
            // An empty opening gets a bare slot and no text.
            SocketSlotWidget.Create(rowRect, SlotSize, null, 0, null, null, 0);
            return;
        }

        RectTransform slot = SocketSlotWidget.Create(rowRect, SlotSize, ItemPrefabs.Icon(socket.TrophyPrefab),
            socket.Rarity, SocketText.GroupColor(socket.TrophyPrefab), null, socket.Scars);
        // Sparkles need the roll to be visible, not concealed by a running show, to have a value,
        // and to qualify for its rarity.
        if (!RollShow.Conceals(socket) && SocketText.RolledValue(socket).Length > 0
            && SocketText.Sparkles(socket.Rarity, socket.Roll))
        {
            Transform mark = slot.Find("slot");
            if (mark != null) SlotMarkers.ShowSparkles(mark.gameObject, socket.Rarity, mark.localScale.x);
        }

        // A pending socket shows a grey question mark; an effectless one its trophy name.
        string label;
        if (socket.IsPending)
        {
            label = TextStyle.Colored(TextStyle.Grey, "?");
        }
        else
        {
            label = SocketText.EffectText(socket);
            // A socket whose effect text is empty falls back to the trophy's coloured name.
            if (label.Length == 0) label = SocketText.ColoredName(socket.TrophyPrefab);
        }

        TMP_Text labelText = CloneText(textTemplate, rowRect);
        labelText.text = label;
        labelText.alignment = TextAlignmentOptions.MidlineLeft;
        LayoutElement labelLayout = labelText.gameObject.AddComponent<LayoutElement>();
        // The label takes the row's leftover width, and its minimum height matches the slot so
        // text centres beside it.
        labelLayout.flexibleWidth = 1f;
        labelLayout.minHeight = SlotSize;
    }

}

/*
 * Shows the socket pool for an item, and optionally a trophy, as a scrolling list with a name on
 * the left and a span value on the right, under a fixed title. The scroll list is built lazily on
 * the first Show and reused; each later Show with new input clears and refills it and scrolls back
 * to the top. A string key of the inputs skips rebuilding when nothing has changed. Hide
 * deactivates the panel and drops the key.
 */
using System;
using ForgeOfEnchantment.Core;
using ForgeOfEnchantment.Style;
using M2Core.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ForgeOfEnchantment.UI;

/// <summary>
/// A text-and-colour pair.
/// </summary>
public readonly struct ReelCell
{
    public readonly string Text;
    public readonly Color Color;
    public ReelCell(string text, Color color) { Text = text; Color = color; }
}

/// <summary>Socket-pool detail panel shared by the forge tab and the trophy-options window.</summary>
public sealed class PoolView
{
    private const float TitleHeight = 22f;
    private const float ValueInset = 10f;
    private const float SpanWidth = 150f;
    private readonly TMP_Text _title;
    /// <summary>
    /// Built on the first Show; null until then, so List is also null before that.
    /// </summary>
    private RectTransform _list;
    private string _key;

    public RectTransform Root { get; }

    public PoolView(RectTransform parent, TMP_Text template, float fontSize)
    {
        Root = new GameObject("foe_pool", typeof(RectTransform)).GetComponent<RectTransform>();
        Root.SetParent(parent, false);
        Root.anchorMin = Vector2.zero;
        Root.anchorMax = Vector2.one;
        Root.offsetMin = Root.offsetMax = Vector2.zero;
        _title = UiKit.CloneText(template, Root, "title", fontSize);
        _title.alignment = TextAlignmentOptions.BottomLeft;
        RectTransform titleRect = _title.rectTransform;
        titleRect.anchorMin = new Vector2(0, 1);
        titleRect.anchorMax = Vector2.one;
        titleRect.pivot = new Vector2(0.5f, 1);
        titleRect.offsetMin = new Vector2(0, -TitleHeight);
        titleRect.offsetMax = Vector2.zero;
        Root.gameObject.SetActive(false);
    }

    public void Hide()
    {
        if (Root.gameObject.activeSelf) Root.gameObject.SetActive(false);
        _key = null;
    }

    /// <summary>Whether the panel is showing what it describes.</summary>
    public bool IsShown => Root.gameObject.activeSelf;

    /// <summary>The scroll list the detail sits in, once it has been built.</summary>
    private ScrollRect List => _list != null ? _list.GetComponentInParent<ScrollRect>() : null;

    /// <summary>Move the detail list by one notch of the wheel.</summary>
    public void Scroll(float down, float deltaTime) => ScrollKit.Stick(List, down, deltaTime);

    /// <summary>Match the wheel speed to the height of the rows it scrolls.</summary>
    public void FitWheel() => ScrollKit.FitWheel(List);

    public void Show(InventoryGui gui, ItemDrop.ItemData item, ItemDrop.ItemData trophy)
    {
        // Missing item or GUI hides the panel instead of drawing it.
        if (item == null || gui == null) { Hide(); return; }
        if (!Root.gameObject.activeSelf) Root.gameObject.SetActive(true);
        // The trophy part includes its quality, so changing the trophy's quality redraws the pool.
        string key = ItemSockets.ReadRaw(item) + "|" + item.GetHashCode() + "|" +
                     (trophy != null ? trophy.GetHashCode() + ":" + trophy.m_quality : "");
        if (key == _key) return;
        _key = key;
        if (_list == null)
        {
            // The list starts 24 below the top, just under the 22 tall title strip.
            _list = ForgeTabView.CreateList(gui, Root, Vector2.zero, new Vector2(0, -24f));
            // Forces a layout pass so the new list has real sizes before the wheel speed is
            // matched to its rows.
            Canvas.ForceUpdateCanvases();
            FitWheel();
        }
        _title.text = TextStyle.Colored(TextStyle.Orange, TextStyle.L("$foe_pool_title"));
        ForgeTabView.Clear(_list);
        System.Collections.Generic.List<SocketText.PoolEntry> entries = SocketText.PoolOverview(item, trophy);
        for (int i = 0; i < entries.Count; i++)
            AddRow(gui, i, entries[i]);
        ScrollRect scroll = _list.GetComponentInParent<ScrollRect>();
        // A normalized vertical position of 1 is the top of a Unity ScrollRect, so each rebuild
        // starts at the first entry.
        if (scroll != null) scroll.verticalNormalizedPosition = 1f;
    }

    private void AddRow(InventoryGui gui, int index, SocketText.PoolEntry entry)
    {
        // Only Unavailable entries make the row unusable; Favored ones also get the favored colour
        // on their label.
        bool usable = entry.State != SocketText.PoolState.Unavailable;
        string name = entry.State == SocketText.PoolState.Favored
            ? TextStyle.Colored(TextStyle.Favored, entry.Label) : entry.Label;
        GameObject row = ForgeTabView.CreateRow(gui, _list, index,
            new ForgeTabView.RowSpec { Name = name, Usable = usable });
        ForgeTabView.MakePlain(row);
        Transform parent = row.transform.parent;
        // The row's "name" text is looked up under the row's parent.
        TMP_Text label = parent.Find("name").GetComponent<TMP_Text>();
        RectTransform labelRect = label.rectTransform;
        labelRect.anchorMin = Vector2.zero;
        labelRect.anchorMax = Vector2.one;
        labelRect.offsetMin = new Vector2(ValueInset, 0);
        // The name stretches across the row but stops short of the right-hand column reserved for
        // the span plus its inset, and is truncated with an ellipsis on one line.
        labelRect.offsetMax = new Vector2(-SpanWidth - ValueInset, 0);
        label.alignment = TextAlignmentOptions.MidlineLeft;
        label.overflowMode = TextOverflowModes.Ellipsis;
        label.textWrappingMode = TextWrappingModes.NoWrap;
        // The span is a copy of the name label, so it keeps the same font and style before being
        // moved into a 150-wide strip at the right edge.
        GameObject span = UnityEngine.Object.Instantiate(label.gameObject, parent);
        span.name = "foe_span";
        TMP_Text value = span.GetComponent<TMP_Text>();
        RectTransform spanRect = value.rectTransform;
        spanRect.anchorMin = new Vector2(1, 0);
        spanRect.anchorMax = Vector2.one;
        spanRect.offsetMin = new Vector2(-SpanWidth - ValueInset, 0);
        spanRect.offsetMax = new Vector2(-ValueInset, 0);
        value.alignment = TextAlignmentOptions.MidlineRight;
        value.text = entry.Span;
        value.color = label.color;
        // Raycast targeting is turned off so the copied text does not catch pointer events.
        value.raycastTarget = false;
    }
}

using System;
using System.Globalization;
using ForgeOfEnchantment.Style;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ForgeOfEnchantment.UI;

/// <summary>
/// How a Forge tab presents itself: a clone of the vanilla upgrade tab, carved down
/// and placed at vanilla's tab spacing. The content is vanilla's recipe list and
/// description text, reused.
/// </summary>
public static class ForgeTabView
{
    /// <summary>
    /// A Forge detail window's footer preview height.
    /// </summary>
    public const float PreviewHeight = 125f;

    /// <summary>
    /// The first sprite-bearing image of the cloned recipe list, outside its scrollbar -
    /// captured when a Forge list is built from vanilla's scroll view.
    /// </summary>
    public static Image ListFrame { get; private set; }

    /// <summary>
    /// Returns the first match in GetComponentsInChildren order, inactive objects included. Images
    /// without a sprite and images under the scrollbar are skipped, and null comes back when
    /// nothing is left.
    /// </summary>
    private static Image FindFrame(Transform list, Scrollbar scrollbar)
    {
        foreach (Image image in list.GetComponentsInChildren<Image>(true))
        {
            if (image.sprite == null)
            {
                continue;
            }

            if (scrollbar != null && image.transform.IsChildOf(scrollbar.transform))
            {
                continue;
            }

            return image;
        }

        return null;
    }

    /// <summary>
    /// Clones vanilla's tab prefab for a Forge tab, carved down: the chrome of a
    /// tab, none of its behaviour - that belongs to the vanilla tabs, which keep
    /// choosing what is on screen.
    /// </summary>
    public static Button CloneTab(InventoryGui gui, string labelKey, int slotsRightOfUpgrade,
        UnityAction onClick)
    {
        // The clone sits beside the vanilla tabs under the same parent, so localPosition below
        // uses their coordinate space.
        GameObject tab = UnityEngine.Object.Instantiate(gui.m_tabUpgrade.gameObject, gui.m_tabUpgrade.transform.parent);
        tab.name = "foe_tab_" + labelKey.TrimStart('$');

        UIGamePad pad = tab.GetComponent<UIGamePad>();
        if (pad != null)
        {
            // Only a hint inside the clone is destroyed. A hint elsewhere belongs to the vanilla
            // tab, and a hint on the tab object itself would take the whole tab with it.
            if (pad.m_hint != null && pad.m_hint.transform != tab.transform && pad.m_hint.transform.IsChildOf(tab.transform))
            {
                // DestroyImmediate removes the hint before the pad that refers to it, and both are
                // gone before the clone is used this frame.
                UnityEngine.Object.DestroyImmediate(pad.m_hint);
            }
            UnityEngine.Object.DestroyImmediate(pad);
        }

        TMP_Text text = tab.GetComponentInChildren<TMP_Text>(true);
        if (text != null)
        {
            text.text = TextStyle.L(labelKey).ToUpper(CultureInfo.CurrentCulture);
        }

        // Tabs are spaced evenly. With craft at x=0 and upgrade at x=100, step is 100, so
        // slotsRightOfUpgrade=1 puts the tab at x=200.
        Vector3 step = gui.m_tabUpgrade.transform.localPosition - gui.m_tabCraft.transform.localPosition;
        tab.transform.localPosition = gui.m_tabUpgrade.transform.localPosition + step * slotsRightOfUpgrade;

        Button button = tab.GetComponent<Button>();
        // A fresh event replaces the cloned one wholesale, so none of the upgrade tab's persistent
        // listeners come along.
        Button.ButtonClickedEvent click = new Button.ButtonClickedEvent();
        ButtonSfx sfx = tab.GetComponent<ButtonSfx>();
        if (sfx != null)
        {
            // The sound listener is added first, so it runs before onClick.
            click.AddListener(sfx.OnClick);
        }
        click.AddListener(onClick);
        button.onClick = click;

        return button;
    }

    /// <summary>
    /// A choice panel laid over the forge's own recipe description: a list area,
    /// and a footer band at the bottom holding a preview text cloned from that
    /// description.
    /// </summary>
    public static ChoicePanel CreateChoicePanel(InventoryGui gui)
    {
        // The panel takes the recipe description's anchored rect.
        RectTransform desc = gui.m_recipeDecription.rectTransform;
        // The panel copies the description's anchors, pivot, position and size, so it covers the
        // same area at any resolution.
        RectTransform panel = new GameObject("foe_trophy_panel", typeof(RectTransform)).GetComponent<RectTransform>();
        panel.SetParent(desc.parent, false);
        panel.anchorMin = desc.anchorMin;
        panel.anchorMax = desc.anchorMax;
        panel.pivot = desc.pivot;
        panel.anchoredPosition = desc.anchoredPosition;
        panel.sizeDelta = desc.sizeDelta;

        RectTransform area = UiKit.Container("foe_list_area", panel);
        area.anchorMin = Vector2.zero;
        area.anchorMax = Vector2.one;
        area.offsetMax = Vector2.zero;

        RectTransform bottom = UiKit.Container("foe_bottom", panel);
        bottom.anchorMin = new Vector2(0f, 0f);
        bottom.anchorMax = new Vector2(1f, 0f);
        bottom.pivot = new Vector2(0.5f, 0f);                        // grow upwards as the preview wraps more lines
        bottom.anchoredPosition = Vector2.zero;

        Vector2 bottomReserve = Vector2.zero;                                // the list reaches the band's bottom edge
        Vector2 topReserve = new Vector2(0f, -42f);                         // and stops short of the top
        RectTransform list = CreateList(gui, area, bottomReserve, topReserve);

        TMP_Text preview = UiKit.CloneText(gui.m_recipeDecription, bottom, "foe_preview");
        RectTransform pr = preview.rectTransform;
        pr.anchorMin = new Vector2(0f, 0f);
        pr.anchorMax = new Vector2(1f, 0f);
        pr.pivot = new Vector2(0.5f, 0f);
        // The clone is switched on whatever state the description was in. Its text is cleared so
        // no vanilla recipe text shows before a preview is set.
        preview.enabled = true;
        preview.text = "";

        return new ChoicePanel(panel, area, list, bottom, preview);
    }

    /// <summary>
    /// Vanilla's own recipe list - the same scroll view the game uses for recipes -
    /// cloned and emptied. Fallback: a hand-built scroll list.
    /// </summary>
    /// <param name="topInset">How much to trim off the top (a negative push-down).</param>
    public static RectTransform CreateList(InventoryGui gui, RectTransform parent, Vector2 bottomInset,
        Vector2 topInset)
    {
        // The hand-built list is used when no ScrollRect sits above the recipe list root, or when
        // the clone has no content.
        return CloneRecipeScroll(gui, parent, bottomInset, topInset)
            ?? CreateScrollList(parent, bottomInset, topInset);
    }

    private static RectTransform CloneRecipeScroll(InventoryGui gui, RectTransform panel, Vector2 bottomInset,
        Vector2 topInset)
    {
        // includeInactive is true, so the scroll view is found while the crafting screen is
        // hidden.
        ScrollRect original = gui.m_recipeListRoot.GetComponentInParent<ScrollRect>(true);
        if (original == null)
        {
            return null;
        }

        GameObject cloned = UnityEngine.Object.Instantiate(original.gameObject, panel);
        cloned.name = "foe_trophy_scroll";

        // The clone must not take part in vanilla's UI groups.
        foreach (UIGroupHandler group in cloned.GetComponentsInChildren<UIGroupHandler>(true))
        {
            // Destroy is deferred to the end of the frame.
            UnityEngine.Object.Destroy(group);
        }

        RectTransform rect = cloned.GetComponent<RectTransform>();
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.pivot = new Vector2(0.5f, 0.5f);
        rect.offsetMin = bottomInset;
        rect.offsetMax = topInset;

        ScrollRect scroll = cloned.GetComponent<ScrollRect>();

        // A vertical scrollbar that lies outside vanilla's scroll view is not copied
        // along with it, so it is cloned separately and the list makes room for it.
        Scrollbar barPrefab = original.verticalScrollbar;
        if (barPrefab != null && !barPrefab.transform.IsChildOf(original.transform))
        {
            GameObject bar = UnityEngine.Object.Instantiate(barPrefab.gameObject, panel);
            bar.name = "foe_trophy_scrollbar";
            RectTransform barRect = bar.GetComponent<RectTransform>();
            // The width is at least 8. A 10-wide bar moves the list's right edge to -12, leaving a
            // 2-unit gap.
            float width = Mathf.Max(8f, barRect.rect.width);
            barRect.anchorMin = new Vector2(1f, 0f);
            barRect.anchorMax = new Vector2(1f, 1f);
            barRect.pivot = new Vector2(1f, 0.5f);
            // The bar's vertical extent follows the same insets as the list.
            barRect.offsetMin = new Vector2(-width, bottomInset.y);
            barRect.offsetMax = new Vector2(0f, topInset.y);
            rect.offsetMax = new Vector2(-width - 2f, topInset.y);
            scroll.verticalScrollbar = bar.GetComponent<Scrollbar>();
        }

        RectTransform content = scroll.content;
        if (content == null)
        {
            // A scroll view without content is useless here. The clone is dropped and null sends
            // CreateList to the fallback.
            UnityEngine.Object.Destroy(cloned);
            return null;
        }

        ListFrame = FindFrame(cloned.transform, scroll.verticalScrollbar);

        // Destroy is deferred, so the old rows still count as children until the frame ends.
        for (int i = content.childCount - 1; i >= 0; i--)
        {
            UnityEngine.Object.Destroy(content.GetChild(i).gameObject);
        }
        // A new list starts scrolled to the top.
        scroll.verticalNormalizedPosition = 1f;

        return content;
    }

    private static RectTransform CreateScrollList(RectTransform parent, Vector2 bottomInset, Vector2 topInset)
    {
        // The root is its own viewport. The Mask clips rows to the root's rect.
        RectTransform root = new GameObject("trophies", typeof(RectTransform), typeof(Image), typeof(Mask), typeof(ScrollRect))
            .GetComponent<RectTransform>();
        root.SetParent(parent, false);
        root.anchorMin = Vector2.zero;
        root.anchorMax = Vector2.one;
        root.pivot = new Vector2(0.5f, 0.5f);
        root.offsetMin = bottomInset;
        root.offsetMax = topInset;

        Image frame = root.GetComponent<Image>();
        // The Mask needs a graphic. This translucent black is also drawn as the list backdrop,
        // because showMaskGraphic is true.
        frame.color = new Color(0f, 0f, 0f, 0.25f);

        Mask mask = root.GetComponent<Mask>();
        mask.showMaskGraphic = true;

        RectTransform content = new GameObject("content", typeof(RectTransform)).GetComponent<RectTransform>();
        content.SetParent(root, false);
        // Content is pinned to the top with zero height. CreateRow grows it one row at a time.
        content.anchorMin = new Vector2(0f, 1f);
        content.anchorMax = new Vector2(1f, 1f);
        content.pivot = new Vector2(0.5f, 1f);
        content.offsetMin = Vector2.zero;
        content.offsetMax = Vector2.zero;

        ScrollRect scroll = root.GetComponent<ScrollRect>();
        scroll.viewport = root;
        scroll.content = content;
        scroll.horizontal = false;
        scroll.vertical = true;
        scroll.movementType = ScrollRect.MovementType.Clamped;
        scroll.inertia = false;
        scroll.scrollSensitivity = 30f;

        return content;
    }

    public static void Clear(RectTransform parent)
    {
        UiKit.DestroyChildren(parent);
        // Resetting the height to 0 keeps the scroll range from holding on to the old rows.
        parent.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 0f);
    }

    /// <summary>
    /// Re-anchors a child to its parent's left edge, folding its horizontal anchors
    /// into absolute offsets (parentWidth is the parent's width), so it keeps its
    /// place when the parent is stretched.
    /// </summary>
    private static void PinToLeftEdge(RectTransform child, float parentWidth)
    {
        // With anchors 0.8..1.0, width 200 and zero offsets, the result is anchors 0..0 and
        // offsets 160..200.
        float fromLeft = child.anchorMin.x * parentWidth;
        float toLeft = child.anchorMax.x * parentWidth;
        child.anchorMin = new Vector2(0f, child.anchorMin.y);
        child.anchorMax = new Vector2(0f, child.anchorMax.y);
        child.offsetMin = new Vector2(child.offsetMin.x + fromLeft, child.offsetMin.y);
        child.offsetMax = new Vector2(child.offsetMax.x + toLeft, child.offsetMax.y);
    }

    /// <summary>
    /// A row laid on the game's own recipe-element prefab, stretched to the list's
    /// width and stacked at vanilla's row spacing. Returns the row's selection marker.
    /// </summary>
    public static GameObject CreateRow(InventoryGui gui, RectTransform content, int index, RowSpec spec)
    {
        GameObject obj = UnityEngine.Object.Instantiate(gui.m_recipeElementPrefab, content);
        obj.name = "foe_trophy_row";
        obj.SetActive(true);

        RectTransform rect = (RectTransform)obj.transform;
        // Before a layout pass rect can be zero-sized, so the prefab's sizeDelta stands in.
        float rowHeight = rect.rect.height > 0f ? rect.rect.height : rect.sizeDelta.y;
        float rowWidth = rect.rect.width > 0f ? rect.rect.width : rect.sizeDelta.x;
        // This must run before the row is stretched below. Otherwise QualityLevel would follow the
        // widened right edge.
        PinToLeftEdge((RectTransform)obj.transform.Find("QualityLevel"), rowWidth);

        rect.anchorMin = new Vector2(0f, 1f);
        rect.anchorMax = new Vector2(1f, 1f);
        rect.pivot = new Vector2(0.5f, 1f);
        // With stretched horizontal anchors, an x of 0 fills the content's width.
        rect.sizeDelta = new Vector2(0f, rowHeight);
        // Index 3 with a list space of 32 puts the row's top at -96.
        rect.anchoredPosition = new Vector2(0f, -index * gui.m_recipeListSpace);

        // The prefab must hold children named icon, name, Durability, QualityLevel, selected and,
        // optionally, bkg.
        Image icon = obj.transform.Find("icon").GetComponent<Image>();
        icon.sprite = spec.Icon;
        icon.enabled = spec.Icon != null;
        // An unusable row keeps its sprite, but alpha 0 makes it invisible.
        icon.color = spec.Usable ? Color.white : new Color(1f, 0f, 1f, 0f);

        TMP_Text name = obj.transform.Find("name").GetComponent<TMP_Text>();
        name.text = spec.Name;
        name.color = spec.Usable ? Color.white : new Color(0.66f, 0.66f, 0.66f);

        obj.transform.Find("Durability").gameObject.SetActive(false);
        TMP_Text quality = obj.transform.Find("QualityLevel").GetComponent<TMP_Text>();
        // Quality 0 hides the label. The rarity colour applies only above 0.
        quality.gameObject.SetActive(spec.Quality > 0);
        quality.text = spec.Quality.ToString();
        if (spec.QualityIsRarity && spec.Quality > 0)
        {
            quality.color = RarityStyle.Color(spec.Quality);
        }
        ScarMark.Add((RectTransform)icon.transform, quality, spec.Scars);
        GameObject selected = obj.transform.Find("selected").gameObject;
        selected.SetActive(false);                                            // a marker, shown by the list

        if (spec.OnClick != null)
        {
            obj.GetComponent<Button>().onClick.AddListener(spec.OnClick);
        }

        // A group colour is laid as a tint layer at the background's place.
        if (spec.GroupColor.HasValue)
        {
            Transform bkg = obj.transform.Find("bkg");
            // Without a bkg child, the tint layer goes first in sibling order, behind everything
            // else.
            int layerIndex = bkg != null ? bkg.GetSiblingIndex() : 0;
            SocketSlotWidget.AddTintLayer(obj.transform, layerIndex, null, Image.Type.Simple, SocketSlotWidget.RowLayerColor(spec.GroupColor.Value));
        }

        if (spec.TooltipText != null)
        {
            UiKit.InventoryTooltip(obj, spec.TooltipTopic, spec.TooltipText);
        }

        // Height is (index+1) × space, for example 4 × 32 = 128 for index 3. Rows must be added in
        // rising index order, or the last call sets a too-small height.
        content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, (index + 1) * gui.m_recipeListSpace);
        return selected;
    }

    /// <summary>
    /// Turns a row into a plain, non-interactive element - a header, or a row
    /// with nothing to do.
    /// </summary>
    public static void MakePlain(GameObject marker)
    {
        // The marker is a direct child of the row, so its parent is the row root.
        Transform root = marker != null ? marker.transform.parent : null;
        if (root == null)
        {
            return;
        }

        Button button = root.GetComponent<Button>();
        if (button != null)
        {
            // With no transition, the row stops reacting visually to hover and press. Its click
            // listeners are left in place.
            button.transition = Selectable.Transition.None;
        }
        Transform background = root.Find("bkg");
        if (background != null)
        {
            background.gameObject.SetActive(false);
        }
        marker.SetActive(false);
    }

    /// <summary>Shows or hides a row's selection marker.</summary>
    public static void SetSelected(GameObject marker, bool selected)
    {
        if (marker != null)
        {
            marker.SetActive(selected);
        }
    }

    /// <summary>A row's button - its onClick carries the row's choice.</summary>
    public static Button RowButton(GameObject marker)
    {
        Transform root = marker != null ? marker.transform.parent : null;
        return root != null ? root.GetComponent<Button>() : null;
    }

    /// <summary>
    /// Gives a row's tooltip a gamepad focus object, and anchors the tooltip to
    /// <paramref name="anchor"/> when one is given. Returns the object (inactive),
    /// or null when the row has no tooltip text.
    /// </summary>
    public static GameObject AddGamepadFocus(GameObject marker, RectTransform anchor)
    {
        Transform row = marker != null ? marker.transform.parent : null;
        UITooltip source = row != null ? row.GetComponent<UITooltip>() : null;
        // A tooltip with neither text nor topic gets no focus object.
        if (source == null || (string.IsNullOrEmpty(source.m_text) && string.IsNullOrEmpty(source.m_topic)))
        {
            return null;
        }

        GameObject focus = new GameObject("gamepad_focus", typeof(RectTransform));
        RectTransform rect = (RectTransform)focus.transform;
        rect.SetParent(row, false);
        // A zero-size, inactive child only marks the row for the tooltip's gamepad focus.
        rect.sizeDelta = Vector2.zero;
        focus.SetActive(false);
        source.m_gamepadFocusObject = focus;
        if (anchor != null)
        {
            // The topic and text are set again unchanged, only to attach the anchor.
            source.Set(source.m_topic, source.m_text, anchor);
        }
        return focus;
    }

    /// <summary>
    /// Brings a row fully into the list's viewport when it lies beyond its top or
    /// bottom edge. Computed from world corners, so the content's scale and the
    /// Forge's do not need to agree.
    /// </summary>
    public static void EnsureVisible(GameObject marker)
    {
        RectTransform rect = marker != null ? marker.transform.parent as RectTransform : null;
        ScrollRect scroll = rect != null ? rect.GetComponentInParent<ScrollRect>() : null;
        RectTransform content = scroll != null ? scroll.content : null;
        // The content's parent is the common space both rects are measured in.
        if (content == null || content.parent is not RectTransform frame)
        {
            return;
        }

        RectTransform view = scroll.viewport != null ? scroll.viewport : (RectTransform)scroll.transform;
        Vector3[] corners = new Vector3[4];
        view.GetWorldCorners(corners);
        // Corner 0 is bottom-left and corner 1 is top-left.
        float viewBottom = frame.InverseTransformPoint(corners[0]).y;
        float viewTop = frame.InverseTransformPoint(corners[1]).y;
        rect.GetWorldCorners(corners);
        float rowBottom = frame.InverseTransformPoint(corners[0]).y;
        float rowTop = frame.InverseTransformPoint(corners[1]).y;

        // With viewTop 0 and rowTop 20, push is -20. The top is tested first, so a row taller than
        // the view aligns to its top.
        float push = rowTop > viewTop ? viewTop - rowTop         // above the view: move the content down...
            : rowBottom < viewBottom ? viewBottom - rowBottom    // ...below it: move the content up
            : 0f;
        if (Mathf.Approximately(push, 0f))
        {
            return;
        }

        // Stop any running scroll motion so it does not carry on past this.
        scroll.StopMovement();
        content.anchoredPosition += new Vector2(0f, push);
    }

    public sealed class RowSpec
    {
        public Sprite Icon;
        public string Name;
        public int Quality;
        public bool QualityIsRarity;
        public int Scars;
        /// <summary>
        /// Rows are usable unless set otherwise.
        /// </summary>
        public bool Usable = true;
        public Color? GroupColor;
        public string TooltipTopic;
        public string TooltipText;
        public UnityAction OnClick;
    }
}

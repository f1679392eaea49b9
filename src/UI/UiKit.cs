namespace ForgeOfEnchantment.UI;

using Object = UnityEngine.Object;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shared UI construction helpers: cloned vanilla texts, panels, containers, layout
/// and tooltips.
/// </summary>
public static class UiKit
{
    /// <summary>
    /// Clones a vanilla text element under a parent, stripped of its size fitters and
    /// layout elements and of raycasting. `fixedSize`, when given, turns auto-sizing
    /// off and pins the font size.
    /// </summary>
    public static TMP_Text CloneText(TMP_Text template, Transform parent, string name, float? fixedSize = null)
    {
        TMP_Text clone = Object.Instantiate(template, parent);
        clone.name = name;

        // The template's fitters and layout elements are stripped so the new parent's layout
        // decides the size. Destroy is deferred until the end of the frame.
        foreach (ContentSizeFitter fitter in clone.GetComponents<ContentSizeFitter>())
            Object.Destroy(fitter);
        foreach (LayoutElement element in clone.GetComponents<LayoutElement>())
            Object.Destroy(element);

        // Clones never catch raycasts, so they do not block hover or clicks on what lies beneath.
        clone.raycastTarget = false;

        if (fixedSize.HasValue)
        {
            // A fixed size replaces the template's auto-sizing.
            clone.enableAutoSizing = false;
            clone.fontSize = fixedSize.Value;
        }
        return clone;
    }

    /// <summary>A panel image, raycastless, under a rect added to a parent.</summary>
    public static RectTransform Panel(string name, Transform parent, Color color)
    {
        GameObject gameObject = new GameObject(name, typeof(RectTransform), typeof(Image));
        RectTransform rect = gameObject.GetComponent<RectTransform>();
        rect.SetParent(parent, false);

        Image image = gameObject.GetComponent<Image>();
        image.color = color;
        image.raycastTarget = false;
        return rect;
    }

    /// <summary>An empty rect under a parent.</summary>
    public static RectTransform Container(string name, Transform parent)
    {
        GameObject gameObject = new GameObject(name, typeof(RectTransform));
        RectTransform rect = gameObject.GetComponent<RectTransform>();
        rect.SetParent(parent, false);
        return rect;
    }

    /// <summary>Fills its parent.</summary>
    public static void Stretch(RectTransform rect)
    {
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
    }

    /// <summary>Anchored at one point and sized; pivot centred horizontally, at the anchor's height.</summary>
    public static void Place(RectTransform rect, Vector2 anchor, Vector2 position, Vector2 size)
    {
        rect.anchorMin = rect.anchorMax = anchor;
        // The pivot's height follows the anchor. With an anchor at y 1, the rect hangs down from
        // its position.
        rect.pivot = new Vector2(0.5f, anchor.y);
        rect.sizeDelta = size;
        rect.anchoredPosition = position;
    }

    /// <summary>Destroys every child of a parent.</summary>
    public static void DestroyChildren(Transform parent)
    {
        // Walks backwards so each index stays valid however destruction is applied.
        for (int i = parent.childCount - 1; i >= 0; i--)
            Object.Destroy(parent.GetChild(i).gameObject);
    }

    public static Color WithAlpha(Color color, float alpha)
    {
        // Color is a struct, so only the copy changes and the caller's value is untouched.
        color.a = alpha;
        return color;
    }

    /// <summary>
    /// A tooltip on a target in the inventory grid elements' own tooltip skin.
    /// </summary>
    public static UITooltip InventoryTooltip(GameObject target, string topic, string text)
    {
        // Requires InventoryGui.instance, which is read here without a null check.
        UITooltip prefab = InventoryGui.instance.m_playerGrid.m_elementPrefab.GetComponent<InventoryElement>().m_tooltip;
        UITooltip tooltip = target.GetComponent<UITooltip>();
        // Reuses a tooltip already on the target, so repeated calls do not stack components.
        if (tooltip == null) tooltip = target.AddComponent<UITooltip>();
        tooltip.m_tooltipPrefab = prefab.m_tooltipPrefab;
        tooltip.Set(topic, text, null, Vector2.zero);
        return tooltip;
    }

    /// <summary>
    /// A small text tooltip in the craft button's own tooltip skin.
    /// </summary>
    public static void SmallTooltip(GameObject target, string text)
    {
        // Without a GUI instance, or a craft button tooltip to copy, no tooltip is added.
        UITooltip skin = InventoryGui.instance != null ? InventoryGui.instance.m_craftButton.GetComponent<UITooltip>() : null;
        if (skin == null) return;

        UITooltip tooltip = target.AddComponent<UITooltip>();
        tooltip.m_tooltipPrefab = skin.m_tooltipPrefab;
        tooltip.m_text = text;
    }
}

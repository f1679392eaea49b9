using ForgeOfEnchantment.Style;
using M2Core.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ForgeOfEnchantment.UI
{
    /// <summary>
    /// The socket slots shown on a trophy's upgrade recipe — a real grid slot
    /// (the game's) holding the trophy icon, tinted by its socket group.
    /// </summary>
    public static class SocketSlotWidget
    {
        /// <summary>How far toward black a socket slot's group tint pulls
        /// (same hue, ~55% of its brightness).</summary>
        public const float SlotTintBrightness = 0.55f;

        /// <summary>That same tint's coverage.</summary>
        public const float SlotTintAlpha = 0.45f;

        /// <summary>How far toward black a ROW tint pulls (separate layer, own alpha).</summary>
        public const float RowTintBrightness = 0.6f;
        public const float RowTintAlpha = 0.3f;

        /// <summary>Empty-socket slot's tint color (its layer gets this +
        /// <see cref="EmptySocketAlpha"/>): beige via the one shared palette entry.</summary>
        public static Color EmptySocketColor => UiTheme.Colors.Beige;

        /// <summary>
        /// Empty-socket slot alpha: a warm beige tint marks an empty socket,
        /// a group-hued one a filled socket.
        /// </summary>
        public const float EmptySocketAlpha = 0.14f;

        const string TintLayerName = "foe_group_tint";

        /// <summary>
        /// A socket slot of the given size: the game's grid slot prefab,
        /// scaled to fit, with its input stripped.
        /// </summary>
        public static RectTransform Create(Transform parent, float size,
                                           Sprite trophyIcon, int quality = 0, Color? groupColor = null,
                                           UnityAction onClick = null, int scars = 0)
        {
            // Requires InventoryGui.instance to exist; the grid's slot prefab is the template.
            var prefab = InventoryGui.instance.m_playerGrid.m_elementPrefab;
            // Floored at 1 so the scale below never divides by zero.
            var baseSize = Mathf.Max(1f, prefab.GetComponent<RectTransform>().sizeDelta.x);

            var container = new GameObject("foe_socket", typeof(RectTransform), typeof(LayoutElement))
                .GetComponent<RectTransform>();
            container.SetParent(parent, false);
            container.sizeDelta = new Vector2(size, size);
            var layout = container.GetComponent<LayoutElement>();
            // Min and preferred sizes are equal, so a layout group neither shrinks nor grows the
            // socket.
            layout.preferredWidth = layout.minWidth = size;
            layout.preferredHeight = layout.minHeight = size;

            var slot = UnityEngine.Object.Instantiate(prefab, container);
            slot.name = "slot";
            slot.SetActive(true);
            StripInput(slot);

            // Centered exactly and scaled to the requested size.
            var rt = slot.GetComponent<RectTransform>();
            rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = Vector2.zero;
            // Example: a 70-wide prefab at size 35 gets scale 0.5.
            rt.localScale = Vector3.one * (size / baseSize);

            var element = slot.GetComponent<InventoryElement>();
            element.Initialize(0, 0);

            // A null icon marks an empty socket; its icon and quality label stay hidden.
            var aboutTrophy = trophyIcon != null;
            element.m_icon.enabled = aboutTrophy;
            element.m_icon.sprite = trophyIcon;
            element.m_icon.color = Color.white;
            // Quality stays: it's what says "trophy" in a five-slot column.
            element.m_quality.enabled = aboutTrophy;
            element.m_quality.text = quality.ToString();
            if (aboutTrophy) element.m_quality.color = RarityStyle.Color(quality);
            // ScarMark clones the quality label, so it must come after that label is set up. The
            // clone then gets its own colour and text.
            if (aboutTrophy) ScarMark.Add(rt, element.m_quality, scars);

            // Every other overlay of the grid slot hides.
            element.m_amount.enabled = false;
            element.m_equiped.enabled = false;
            element.m_queued.enabled = false;
            element.m_noteleport.enabled = false;
            element.m_food.enabled = false;
            element.m_durability.gameObject.SetActive(false);
            element.m_selected.SetActive(false);

            var behindIcon = slot.transform.Find("binding");
            if (behindIcon != null) behindIcon.gameObject.SetActive(false);

            // The tint reuses the slot frame's own sprite and image type so its shape matches.
            var bg = slot.GetComponent<Image>();
            if (aboutTrophy)
            {
                if (groupColor != null)
                    AddTintLayer(slot.transform, 0, bg.sprite, bg.type, SocketLayerColor(groupColor));
                // else: no group color known — leave the frame itself alone.
            }
            else
                AddTintLayer(slot.transform, 0, bg.sprite, bg.type, SocketLayerColor(null)); // empty info

            // With a click handler the button stays live. Without one, every graphic stops
            // catching raycasts, so the slot takes no clicks or hovers.
            if (onClick != null)
                element.m_button.onClick.AddListener(onClick);
            else
                foreach (var g in slot.GetComponentsInChildren<Graphic>(true)) g.raycastTarget = false;
            return container;
        }

        /// <summary>
        /// Hover text for a socket slot.
        /// </summary>
        public static void AddTooltip(RectTransform container, string topic, string text)
        {
            // Empty text adds no hover target and no tooltip.
            if (container == null || string.IsNullOrEmpty(text)) return;

            // An invisible raycast target, so the container itself is hoverable.
            var hit = container.gameObject.AddComponent<Image>();
            hit.color = Color.clear;
            hit.raycastTarget = true;

            UiKit.InventoryTooltip(container.gameObject, topic, text);
        }

        public static Color RowLayerColor(Color group)
        {
            // Example: group (1, 0.5, 0) gives (0.6, 0.3, 0, 0.3).
            return new Color(group.r * RowTintBrightness, group.g * RowTintBrightness,
                             group.b * RowTintBrightness, RowTintAlpha);
        }

        public static Color SocketLayerColor(Color? group)
        {
            // Null means an empty socket: beige at 0.14 alpha.
            if (group == null)
                return new Color(EmptySocketColor.r, EmptySocketColor.g, EmptySocketColor.b,
                                 EmptySocketAlpha);
            // A socket in a group: its group color, dimmed.
            var c = group.Value;
            // Example: group (1, 0.5, 0) gives (0.55, 0.275, 0, 0.45).
            return new Color(c.r * SlotTintBrightness, c.g * SlotTintBrightness,
                             c.b * SlotTintBrightness, SlotTintAlpha);
        }

        /// <summary>
        /// A semi-transparent tint layer over an existing square, reusing its
        /// sprite and image type so the frame's shape is kept.
        /// </summary>
        public static void AddTintLayer(Transform parent, int siblingIndex, Sprite sprite,
                                        Image.Type type, Color layerColor)
        {
            var layer = new GameObject(TintLayerName, typeof(RectTransform), typeof(Image));
            var lrt = layer.GetComponent<RectTransform>();
            lrt.SetParent(parent, false);
            // The caller's sibling index decides what the tint draws over and under.
            lrt.SetSiblingIndex(siblingIndex);
            lrt.anchorMin = Vector2.zero;
            lrt.anchorMax = Vector2.one;
            // Zero offsets on full anchors cover the parent exactly.
            lrt.offsetMin = Vector2.zero;
            lrt.offsetMax = Vector2.zero;

            var img = layer.GetComponent<Image>();
            img.sprite = sprite;
            img.type = type;
            img.color = layerColor;
            // Not a raycast target, so clicks reach the slot's button underneath.
            img.raycastTarget = false;
        }

        /// <summary>
        /// Preview tile: selected frame and a pulsing icon.
        /// </summary>
        public static void MarkPreview(RectTransform container)
        {
            var target = container != null ? container.GetComponentInChildren<InventoryElement>(true) : null;
            if (target == null) return;
            target.m_selected.SetActive(true);

            // Pulse the icon's alpha.
            var pulse = target.m_icon.gameObject.AddComponent<SlotPulse>();
            pulse.Target = target.m_icon;
            // Applied once at once, so the first frame already shows the pulsed alpha.
            pulse.Apply();
        }

        /// <summary>
        /// "Being used": the selected frame, with a dimmed icon.
        /// </summary>
        public static void SetGreyedOut(RectTransform container)
        {
            var target = container != null ? container.GetComponentInChildren<InventoryElement>(true) : null;
            if (target == null) return;
            target.m_selected.SetActive(true);
            // SlotTintAlpha (0.45) serves as both the grey level and the alpha of the dimmed icon.
            target.m_icon.color = new Color(SlotTintAlpha, SlotTintAlpha, SlotTintAlpha, SlotTintAlpha);

            // The group tint hides while the socket is in use.
            var layer = target.transform.Find(TintLayerName);
            if (layer != null) layer.gameObject.SetActive(false);
        }

        // Keep the game's slot visuals but nothing that acts on it.
        static void StripInput(GameObject slot)
        {
            // Destroy takes effect at the end of the frame, so these components exist until then.
            foreach (var comp in slot.GetComponentsInChildren<UIInputHandler>(true))
                UnityEngine.Object.Destroy(comp);
            foreach (var comp in slot.GetComponentsInChildren<UIDragHandler>(true))
                UnityEngine.Object.Destroy(comp);
            foreach (var tip in slot.GetComponentsInChildren<UITooltip>(true))
                UnityEngine.Object.Destroy(tip);
        }
    }

    /// <summary>Pulses a graphic's alpha; marks a previewed socket.</summary>
    public class SlotPulse : MonoBehaviour
    {
        public Graphic Target;

        void OnEnable() => Apply();
        void Update() => Apply();

        public void Apply()
        {
            if (Target == null) return;
            var c = Target.color;
            // Alpha swings between 0.35 and 0.8; at 3 rad/s one cycle takes about 2.1 s.
            c.a = 0.35f + 0.45f * (0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 3f));
            Target.color = c;
        }
    }
}

/*
 * Builds and updates a hunt group's head slot: the group icon with a large bold Roman numeral
 * across its top. When a previewed stage differs from the current one, the numeral becomes "from →
 * to". Build restyles the slot's quality label once, and Show resets the text, size and icon
 * dimming on every call.
 */
using ForgeOfEnchantment.Core.Catalogs;
using ForgeOfEnchantment.Core;
using ForgeOfEnchantment.Style;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ForgeOfEnchantment.UI
{
    internal sealed class HuntGroupSlot
    {
        private const float NumeralScale = 1.6f;
        private const float IdleIconAlpha = 0.7f;
        private const float NumeralTop = 2f;
        private const float StepScale = 0.7f;
        private const string Arrow = " → ";
        private const string NoStage = "–";
        /// <summary>
        /// Arrow colour when the preview raises the stage; LossColor below is used when it lowers
        /// it.
        /// </summary>
        private static readonly Color GainColor = new Color(0.47f, 0.86f, 0.36f);
        private static readonly Color LossColor = new Color(0.93f, 0.36f, 0.32f);
        private readonly RectTransform _container;
        private readonly InventoryElement _element;
        /// <summary>
        /// Font size captured after Build's 1.6x enlargement. Show uses it for one numeral and 0.7
        /// times it for the two-numeral form.
        /// </summary>
        private readonly float _fontSize;

        public RectTransform Rect { get { return _container; } }

        private HuntGroupSlot(RectTransform container, InventoryElement element)
        {
            _container = container;
            _element = element;
            _fontSize = element.m_quality.fontSize;
        }

        public static HuntGroupSlot Build(Transform parent, float size, HuntGroup group)
        {
            ForgeCatalog catalog = ForgeCatalog.Current;
            // Groups without an icon entry in the catalog get a slot with no icon.
            Sprite icon = catalog.HuntGroupIcons.TryGetValue(group, out string prefab) ? ItemPrefabs.Icon(prefab) : null;
            RectTransform container = SocketSlotWidget.Create(parent, size, icon, 0, HuntGroupStyle.Color(group));
            container.name = "foe_hunt_group_" + group.ToString().ToLowerInvariant();
            InventoryElement element = container.GetComponentInChildren<InventoryElement>(true);
            // The label spans the slot's top edge and neither wraps nor clips, so the wider "from
            // → to" text stays on one line.
            element.m_quality.textWrappingMode = TextWrappingModes.NoWrap;
            element.m_quality.overflowMode = TextOverflowModes.Overflow;
            element.m_quality.richText = true;
            element.m_quality.fontSize = element.m_quality.fontSize * NumeralScale;
            element.m_quality.fontStyle |= FontStyles.Bold;
            RectTransform tag = element.m_quality.rectTransform;
            tag.anchorMin = new Vector2(0f, 1f);
            tag.anchorMax = new Vector2(1f, 1f);
            tag.pivot = new Vector2(0.5f, 1f);
            tag.anchoredPosition = new Vector2(0f, -NumeralTop);
            tag.sizeDelta = new Vector2(0f, tag.sizeDelta.y);
            element.m_quality.alignment = TextAlignmentOptions.Top;
            return new HuntGroupSlot(container, element);
        }

        public void Show(HuntGroup group, HuntGroupStanding now, int shownStage)
        {
            int stage = now.Stage(group);
            // Both stages at 0 hide the numeral entirely.
            _element.m_quality.enabled = stage > 0 || shownStage > 0;
            _element.m_quality.color = Color.white;
            if (shownStage == stage)
            {
                _element.m_quality.fontSize = _fontSize;
                _element.m_quality.text = Roman(stage);
            }
            else
            {
                _element.m_quality.fontSize = _fontSize * StepScale;
                string from = stage > 0 ? Roman(stage) : NoStage;
                string to = shownStage > 0 ? Roman(shownStage) : NoStage;
                // For example, now 1 and shown 2 give "I → II" with a green arrow, and now 2 and
                // shown 0 give "II → –" with a red arrow.
                _element.m_quality.text = from + TextStyle.Colored(Hex(shownStage > stage ? GainColor : LossColor), Arrow) + to;
            }
            // When the shown stage is 0, the icon is dimmed to 0.7 alpha.
            _element.m_icon.color = shownStage > 0 ? Color.white : new Color(1f, 1f, 1f, IdleIconAlpha);
        }

        private static string Hex(Color color)
        {
            return "#" + ColorUtility.ToHtmlStringRGB(color);
        }

        public static string Roman(int stage)
        {
            // Only stages 1 to 3 have numerals; any other value, including 0, gives an empty
            // string.
            return stage == 1 ? "I" : stage == 2 ? "II" : stage == 3 ? "III" : "";
        }
    }
}

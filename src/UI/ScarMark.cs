using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ForgeOfEnchantment.UI
{
    /// <summary>
    /// The "has been runed" tell: a Roman numeral in the bottom-left corner
    /// of the given rect, copied from the quality label's text style.
    /// </summary>
    public static class ScarMark
    {
        const string ColorHex = "#c0504a";
        const string MarkName = "foe_scars";

        public static void Add(RectTransform corner, TMP_Text template, int scars)
        {
            // A count of zero or below adds no mark, so an item never runed gets nothing.
            if (scars <= 0 || corner == null || template == null) return;

            var go = Object.Instantiate(template.gameObject, corner);
            go.name = MarkName;
            go.SetActive(true);

            var rt = (RectTransform)go.transform;
            rt.anchorMin = rt.anchorMax = rt.pivot = Vector2.zero;
            // Anchored and pivoted at the bottom-left corner, then nudged 3 right and 1 up from
            // it.
            rt.anchoredPosition = new Vector2(3f, 1f);
            var size = corner.rect.size;
            // A rect not yet laid out reports zero width; the corner's sizeDelta stands in then.
            rt.sizeDelta = size.x > 0f ? size : corner.sizeDelta;

            var text = go.GetComponent<TMP_Text>();
            text.alignment = TextAlignmentOptions.BottomLeft;
            // A colour string that fails to parse falls back to plain red.
            text.color = ColorUtility.TryParseHtmlString(ColorHex, out var c) ? c : Color.red;
            text.text = Roman(scars);
        }
        // Counts 1..5 become numerals; anything past that is written out as a number.
        static string Roman(int n) => n switch
        {
            1 => "I", 2 => "II", 3 => "III", 4 => "IV", 5 => "V", _ => n.ToString(),
        };
    }
}

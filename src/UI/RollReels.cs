/*
 * Builds a row of slot-machine columns inside a parent rectangle and redraws them from callbacks
 * each time Render is called, as RollShow.Render does with time-derived positions and cells.
 * Render first runs Layout, which creates any missing columns and sets the shared row count and
 * row height. Render then places each column's labels from a fractional position, fades them by
 * distance from the middle row, and sets the highlight, outline, text bands and sparkles. Columns
 * are created once and then reused or hidden, never destroyed. A click on a column reports its
 * index through Clicked, but only while Render was last given selectable.
 */
using System;
using System.Collections.Generic;
using M2Core.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ForgeOfEnchantment.UI
{
    /// Slot-machine columns for effect rolling and the socket preview. Position is
    /// a fractional row, so a column slides continuously between stops instead of
    /// jumping a cell per tick. Each column is a strip of text labels with one
    /// line above and one below, the strip clipped to its window.
    public sealed class RollReels
    {
        /// <summary>
        /// Layout divides the strip height by this to get the most rows that fit, and CreateLabel
        /// uses it as each label's starting height.
        /// </summary>
        private const float MinRowHeight = 18f;
        private const int MinRows = 3;
        /// <summary>
        /// An odd cap, so the even-count decrement in Layout always leaves an odd count between 3
        /// and 7.
        /// </summary>
        private const int MaxRows = 7;
        private const float Spacing = 6f;
        /// The lines above and below the strip each own a band this share of the
        /// column height.
        private const float LineShare = 0.16f;
        private const float MinLineHeight = 14f;
        private const float MaxLineHeight = 24f;
        private const float OutlinePadding = 3f;
        private const float LabelFontScale = 0.8f;
        private const float SpanFontScale = 0.7f;
        private const float MinFontScale = 0.4f;
        /// Cap on the share of a column's width the gap may use.
        private const float MaxGapShare = 0.1f;
        /// Distant rows fade toward this fraction of their colour's opacity.
        private const float OuterRowAlpha = 0.2f;
        /// The finished column pulses its marker between these opacities.
        private const float HighlightBlinkOn = 0.35f;
        private const float HighlightBlinkOff = 0.08f;
        /// <summary>
        /// Cycles per unscaled second, so one on-and-off cycle lasts about 0.67 s, half at each
        /// opacity.
        /// </summary>
        private const float HighlightBlinkRate = 1.5f;
        /// The highlight marker is inset from the column border.
        private const float CenterInset = 2f;
        /// <summary>
        /// Frame tint used only when the forge tab's list frame is unavailable.
        /// </summary>
        private static readonly Color Frame = new Color(0.12f, 0.1f, 0.08f, 0.9f);

        private readonly RectTransform _root;
        private readonly TMP_Text _labelTemplate;
        private readonly float _baseFontSize;
        /// <summary>
        /// Grows to the largest count ever rendered; columns past the current count are deactivated
        /// rather than removed.
        /// </summary>
        private readonly List<Reel> _reels = new List<Reel>();
        /// <summary>
        /// Written by Layout and read by Render and SetCell, so both must only be used after Layout
        /// has run in the same Render call.
        /// </summary>
        private int _rows = MinRows;
        private float _rowHeight = MinRowHeight;
        /// <summary>
        /// Receives the column index captured when that column was created.
        /// </summary>
        public Action<int> Clicked;

        /// <summary>
        /// Holds the objects of one column. Labels, the highlight and the centre mark live in the
        /// clipped window, while the span, caption and outline sit on the column itself.
        /// </summary>
        private sealed class Reel
        {
            public RectTransform Rect;
            public Image HitArea;
            public RectTransform Window;
            public Image Frame;
            /// <summary>
            /// Frame colour captured at creation and reapplied on every Render.
            /// </summary>
            public Color FrameColor;
            public RectTransform Center;
            public Image HighlightImage;
            public GameObject Outline;
            /// <summary>
            /// MaxRows + 1 labels: Render uses the first rows + 1 of them, and the extra one
            /// scrolls in from above.
            /// </summary>
            public TMP_Text[] Labels;
            public TMP_Text Span;
            public TMP_Text Caption;
        }

        /// <summary>
        /// The template's font size is read once here, so later changes to the template do not
        /// resize existing labels.
        /// </summary>
        public RollReels(RectTransform parent, TMP_Text labelTemplate)
        {
            _labelTemplate = labelTemplate;
            _baseFontSize = labelTemplate.fontSize;
            _root = new GameObject("foe_roll_reels", typeof(RectTransform)).GetComponent<RectTransform>();
            _root.SetParent(parent, false);
            _root.anchorMin = Vector2.zero;
            _root.anchorMax = Vector2.one;
            _root.pivot = new Vector2(0.5f, 0.5f);
            _root.offsetMin = Vector2.zero;
            _root.offsetMax = Vector2.zero;
            // Kept hidden until the first Render, whose Layout activates it.
            _root.gameObject.SetActive(false);
        }

        public RectTransform Root { get { return _root; } }

        public void Hide()
        {
            if (_root.gameObject.activeSelf) _root.gameObject.SetActive(false);
        }

        /// <summary>
        /// Draws one column per reel, with <paramref name="span"/> above the strip and
        /// <paramref name="caption"/> below it; <paramref name="sparkle"/> returns the
        /// rarity tier whose dust is shown behind the column's centre.
        /// </summary>
        public void Render(int count, Func<int, float> position, Func<int, int, ReelCell> cellAt,
            Func<int, string> span, Func<int, string> caption, Func<int, int> sparkle, int highlight,
            bool selectable, Sprite frameSprite, Image.Type frameType)
        {
            // Layout must come first because the row math below depends on _rows and _rowHeight as
            // recalculated for the current root size.
            Layout(count, frameSprite, frameType);
            // _rows is always odd, so half is the number of rows above and below the centre row.
            // For example, 5 rows give half = 2.
            int half = _rows / 2;
            for (int i = 0; i < count; i++)
            {
                Reel r = _reels[i];
                float v = position(i);
                // The whole part of the position picks which cell values are shown, and the
                // fraction shifts them off-centre.
                int floor = Mathf.FloorToInt(v);
                bool on = i == highlight;

                // One extra row on the far side of the window shows the next value
                // sliding in as the strip moves, so each stop reads as a spin.
                for (int k = 0; k < r.Labels.Length; k++)
                {
                    TMP_Text l = r.Labels[k];
                    // Labels beyond rows + 1 stay hidden, since a smaller window has no room for
                    // them.
                    bool active = k <= _rows;
                    l.gameObject.SetActive(active);
                    if (!active) continue;
                    // Steps run from floor - half upward. For example, with rows = 3 and v = 4.25,
                    // k = 0..3 shows steps 3, 4, 5 and 6.
                    int step = floor - half + k;
                    // Higher steps sit higher, and increasing v moves every label down. In the
                    // example above, y is -1.25, -0.25, 0.75 and 1.75 rows, and at v = 4 step 4
                    // rests exactly at y = 0.
                    float y = (step - v) * _rowHeight;
                    // Bold only for the label within half a pixel of the centre on the highlighted
                    // column, so it turns bold when that column is at rest.
                    SetCell(l, cellAt(i, step), y, half, on && Mathf.Abs(y) < 0.5f);
                }

                r.Span.text = span(i);
                r.Caption.text = caption(i);
                // The invisible hit image is the button's click target, so turning raycasts off
                // here stops clicks on every column.
                r.HitArea.raycastTarget = selectable;
                // Checked first so the outline's active state changes only when the highlight
                // moves.
                if (r.Outline.activeSelf != on) r.Outline.SetActive(on);
                r.HighlightImage.enabled = on;
                if (on)
                {
                    // Based on unscaled time, so the blink keeps going while the game is paused or
                    // time-scaled, and it needs a Render every frame to animate.
                    float phase = Mathf.Repeat(Time.unscaledTime * HighlightBlinkRate, 1f);
                    r.HighlightImage.color = UiKit.WithAlpha(UiTheme.Colors.Orange,
                        phase < 0.5f ? HighlightBlinkOn : HighlightBlinkOff);
                }
                // Restores the frame colour captured at creation on every redraw.
                r.Frame.color = r.FrameColor;
                // The sparkles hang on the centre mark, so they sit behind the middle row; the
                // tier comes from the caller and 1f is passed through unchanged.
                SlotMarkers.ShowSparkles(r.Center.gameObject, sparkle(i), 1f);
            }
        }

        /// <summary>
        /// Creates missing columns, then sizes every column, its strip and its two
        /// line bands to the root.
        /// </summary>
        private void Layout(int count, Sprite frameSprite, Image.Type frameType)
        {
            // Runs on every Render, so drawing also reveals a hidden root.
            if (!_root.gameObject.activeSelf) _root.gameObject.SetActive(true);
            while (_reels.Count < count) _reels.Add(CreateReel(frameSprite, frameType));

            // The strip takes what is left over between the two bands.
            float height = _root.rect.height > 0 ? _root.rect.height : 82f;
            // For example, an unsized root falls back to 82 px: the band is 13.12 clamped up to
            // 14, the strip is max(54, 54) = 54, and floor(54 / 18) = 3 rows of 18 px.
            float line = Mathf.Clamp(height * LineShare, MinLineHeight, MaxLineHeight);
            // The 54 px floor means a very short root still gets a strip of three 18 px rows, even
            // if it then overflows the root.
            float stripHeight = Mathf.Max(54f, height - 2f * line);
            // For example, a 200 px root gives 24 px bands and a 152 px strip; floor(8.4) = 8 is
            // clamped to 7 rows of about 21.7 px.
            _rows = Mathf.Clamp(Mathf.FloorToInt(stripHeight / MinRowHeight), MinRows, MaxRows);
            // An even count would leave no single middle row. For example, a 130 px root gives
            // floor(88.4 / 18) = 4, which drops to 3 rows of about 29.5 px.
            if ((_rows & 1) == 0) _rows--;
            // Rows stretch to fill the strip exactly, so they are never shorter than MinRowHeight.
            _rowHeight = stripHeight / _rows;

            // For example, with no measured width and 3 columns, width = 240, gap = min(6, 8) = 6,
            // and each cell is (240 - 12) / 3 = 76, placed at x = 0, 82 and 164.
            float width = _root.rect.width > 0 ? _root.rect.width : count * 80f;
            // The Max(1, count) guards keep a zero count from dividing by zero; the loop then
            // simply deactivates every column.
            float gap = Mathf.Min(Spacing, width / Mathf.Max(1, count) * MaxGapShare);
            float cell = (width - gap * (count - 1)) / Mathf.Max(1, count);
            float mark = _rowHeight;

            for (int i = 0; i < _reels.Count; i++)
            {
                Reel r = _reels[i];
                // Columns beyond count are hidden but keep their objects, so a later larger count
                // reuses them without rebuilding.
                r.Rect.gameObject.SetActive(i < count);
                if (i >= count) continue;
                r.Rect.sizeDelta = new Vector2(cell, height);
                // Left-edge pivot and anchor, so columns are laid out left to right from the
                // root's left edge.
                r.Rect.anchoredPosition = new Vector2(i * (cell + gap), 0f);
                // Insets the clipped window by a band at top and bottom, leaving room for the span
                // and caption lines.
                r.Window.offsetMin = new Vector2(0f, line);
                r.Window.offsetMax = new Vector2(0f, -line);
                r.Span.rectTransform.sizeDelta = new Vector2(0f, line);
                r.Caption.rectTransform.sizeDelta = new Vector2(0f, line);
                // The mark is anchored to the window's middle, so these offsets make it one row
                // plus 2 px tall. For example, 18 px rows give a 20 px mark, inset 2 px on each
                // side.
                r.Center.offsetMin = new Vector2(CenterInset, -mark * 0.5f - 1f);
                r.Center.offsetMax = new Vector2(-CenterInset, mark * 0.5f + 1f);
                RectTransform highlight = r.HighlightImage.rectTransform;
                // The pulsing highlight gets the same rectangle as the mark.
                highlight.offsetMin = r.Center.offsetMin;
                highlight.offsetMax = r.Center.offsetMax;
                // Only the height follows the row; zero width with stretched anchors makes each
                // label fill the column.
                foreach (TMP_Text l in r.Labels) l.rectTransform.sizeDelta = new Vector2(0f, _rowHeight);
            }
        }

        /// <summary>Tints a cell by how far from the middle it sits.</summary>
        private void SetCell(TMP_Text label, ReelCell cell, float y, int half, bool bold)
        {
            // The bold tags are wrapped as TextMeshPro rich text.
            label.text = bold ? "<b>" + cell.Text + "</b>" : cell.Text;
            Color c = cell.Color;
            // Opacity falls linearly to OuterRowAlpha at half rows from the centre and stays there
            // beyond. For example, with half = 1, y = 0.5 rows gives 0.6 and y = 1 row gives 0.2
            // of the cell's own alpha.
            c.a *= Mathf.Lerp(1f, OuterRowAlpha, Mathf.Clamp01(Mathf.Abs(y) / (_rowHeight * Mathf.Max(1, half))));
            label.color = c;
            // The label's pivot is the window's vertical centre, so y = 0 is the middle row.
            label.rectTransform.anchoredPosition = new Vector2(0f, y);
        }

        private Reel CreateReel(Sprite sprite, Image.Type type)
        {
            // Reels are only ever appended, so the count before adding equals this column's index,
            // which the click closure captures.
            int index = _reels.Count;
            RectTransform rect = new GameObject("reel", typeof(RectTransform), typeof(Image), typeof(Button))
                .GetComponent<RectTransform>();
            rect.SetParent(_root, false);
            rect.anchorMin = rect.anchorMax = new Vector2(0f, 0.5f);
            rect.pivot = new Vector2(0f, 0.5f);

            Image hitArea = rect.GetComponent<Image>();
            // Fully transparent but still an Image, so it can serve as the button's hit area when
            // enabled.
            hitArea.color = new Color(0f, 0f, 0f, 0f);
            // Starts off so a new column cannot be clicked before Render sets selectable.
            hitArea.raycastTarget = false;
            Button button = rect.GetComponent<Button>();
            button.transition = Selectable.Transition.None;
            button.navigation = new Navigation { mode = Navigation.Mode.None };
            button.onClick.AddListener(delegate
            {
                if (Clicked != null) Clicked(index);
            });
            // Copies the game's upgrade-tab click sound onto the column when the inventory and
            // that button carry one; otherwise the column stays silent.
            ButtonSfx upgradeSfx = InventoryGui.instance != null
                ? InventoryGui.instance.m_tabUpgrade.GetComponent<ButtonSfx>() : null;
            if (upgradeSfx != null) rect.gameObject.AddComponent<ButtonSfx>().m_sfxPrefab = upgradeSfx.m_sfxPrefab;

            GameObject windowObject = new GameObject("window", typeof(RectTransform), typeof(Image), typeof(RectMask2D));
            RectTransform window = windowObject.GetComponent<RectTransform>();
            window.SetParent(rect, false);
            window.anchorMin = Vector2.zero;
            window.anchorMax = Vector2.one;
            window.pivot = new Vector2(0.5f, 0.5f);
            Image frame = windowObject.GetComponent<Image>();
            // Prefer the tab's list frame; otherwise fall back to the given sprite.
            Image theme = ForgeTabView.ListFrame;
            if (theme != null)
            {
                frame.sprite = theme.sprite;
                frame.type = theme.type;
                frame.pixelsPerUnitMultiplier = theme.pixelsPerUnitMultiplier;
                frame.material = theme.material;
                frame.color = theme.color;
            }
            else
            {
                frame.sprite = sprite;
                // Without a sprite, a sliced or tiled type has nothing to slice, so Simple is
                // used.
                frame.type = sprite != null ? type : Image.Type.Simple;
                frame.pixelsPerUnitMultiplier = 2.6666667f;
                frame.color = Frame;
            }
            // Neither the frame nor the decoration images take raycasts, so clicks reach only the
            // hit area.
            frame.raycastTarget = false;

            Image highlightImage = CreateHighlight(window);
            RectTransform mark = CreateCenterMark(window);
            // Created after the highlight and centre mark within the window, so sibling order
            // draws the text on top of both.
            TMP_Text[] labels = new TMP_Text[MaxRows + 1];
            for (int k = 0; k < labels.Length; k++) labels[k] = CreateLabel(window, "value", LabelFontScale);
            TMP_Text span = CreateLine(rect, "span", true);
            span.color = ForgeOfEnchantment.Style.TextStyle.GreyColor;
            TMP_Text caption = CreateLine(rect, "caption", false);
            caption.color = Color.white;
            // Created last on the column, so it draws above the window and its frame.
            GameObject outline = CreateOutline(rect);

            return new Reel
            {
                Rect = rect,
                HitArea = hitArea,
                Window = window,
                Frame = frame,
                FrameColor = frame.color,
                Center = mark,
                HighlightImage = highlightImage,
                Outline = outline,
                Labels = labels,
                Span = span,
                Caption = caption
            };
        }

        /// <summary>A single-line label pinned above or below the column body.</summary>
        private TMP_Text CreateLine(RectTransform column, string name, bool top)
        {
            // The top line takes the smaller span scale and the bottom caption uses the value
            // scale.
            TMP_Text line = CreateLabel(column, name, top ? SpanFontScale : LabelFontScale);
            RectTransform rect = line.rectTransform;
            // A shared edge value for the anchors and pivot pins the line flush to the column's
            // top (1) or bottom (0), and Layout later sets its height to the band size.
            float edge = top ? 1f : 0f;
            rect.anchorMin = new Vector2(0f, edge);
            rect.anchorMax = new Vector2(1f, edge);
            rect.pivot = new Vector2(0.5f, edge);
            rect.anchoredPosition = Vector2.zero;
            return line;
        }

        /// <summary>
        /// The band behind the centre row of the finished column, pulsed each frame.
        /// </summary>
        private static Image CreateHighlight(RectTransform window)
        {
            GameObject obj = new GameObject("highlight", typeof(RectTransform), typeof(Image));
            RectTransform rect = obj.GetComponent<RectTransform>();
            rect.SetParent(window, false);
            rect.anchorMin = new Vector2(0f, 0.5f);
            rect.anchorMax = new Vector2(1f, 0.5f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            Image image = obj.GetComponent<Image>();
            image.raycastTarget = false;
            // Stays off until Render enables it on the highlighted column.
            image.enabled = false;
            return image;
        }

        /// <summary>
        /// The finished column's border, drawn just outside the column.
        /// </summary>
        private static GameObject CreateOutline(RectTransform column)
        {
            GameObject obj = new GameObject("outline", typeof(RectTransform), typeof(Image));
            RectTransform rect = obj.GetComponent<RectTransform>();
            rect.SetParent(column, false);
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            // Grows the outline past the column by OutlinePadding on all four sides.
            rect.offsetMin = new Vector2(-OutlinePadding, -OutlinePadding);
            rect.offsetMax = new Vector2(OutlinePadding, OutlinePadding);
            Image image = obj.GetComponent<Image>();
            image.sprite = ForgeSprites.ReelOutline;
            image.type = Image.Type.Sliced;
            image.color = UiTheme.Colors.Orange;
            image.raycastTarget = false;
            // Hidden until Render marks this column highlighted.
            obj.SetActive(false);
            return obj;
        }

        /// <summary>The centre row's marker, clipped to the column's window.</summary>
        private static RectTransform CreateCenterMark(RectTransform window)
        {
            GameObject obj = new GameObject("center", typeof(RectTransform), typeof(Image));
            RectTransform rect = obj.GetComponent<RectTransform>();
            rect.SetParent(window, false);
            rect.anchorMin = new Vector2(0f, 0.5f);
            rect.anchorMax = new Vector2(1f, 0.5f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            Image image = obj.GetComponent<Image>();
            image.raycastTarget = false;
            // When the game's selection frame cannot be copied, a plain orange tint at 0.25 alpha
            // stands in.
            if (!CopySelectionFrame(image))
            {
                Color orange = UiTheme.Colors.Orange;
                image.color = new Color(orange.r, orange.g, orange.b, 0.25f);
            }
            return rect;
        }

        /// <summary>Adopts the game's own recipe-selection frame; false when unavailable.</summary>
        private static bool CopySelectionFrame(Image image)
        {
            InventoryGui gui = InventoryGui.instance;
            // Each lookup depends on the one before it, so a missing inventory, child or image
            // leaves source null and gives false.
            Transform selected = gui != null ? gui.m_recipeElementPrefab.transform.Find("selected") : null;
            Image source = selected != null ? selected.GetComponent<Image>() : null;
            // A source without a sprite also counts as unavailable, so the fallback tint is used
            // instead of an empty image.
            if (source == null || source.sprite == null) return false;
            image.sprite = source.sprite;
            image.type = source.type;
            image.pixelsPerUnitMultiplier = source.pixelsPerUnitMultiplier;
            image.material = source.material;
            image.color = source.color;
            return true;
        }

        private TMP_Text CreateLabel(RectTransform parent, string name, float fontScale)
        {
            // Each label is a clone of the template, so it inherits the template's font and
            // material.
            TMP_Text label = UiKit.CloneText(_labelTemplate, parent, name);
            // Auto-sizing lets long effect names shrink to fit the column instead of wrapping,
            // down to the minimum size.
            label.enableAutoSizing = true;
            label.fontSizeMax = _baseFontSize * fontScale;
            label.fontSizeMin = _baseFontSize * MinFontScale;
            label.alignment = TextAlignmentOptions.Center;
            label.textWrappingMode = TextWrappingModes.NoWrap;
            RectTransform rect = label.rectTransform;
            rect.anchorMin = new Vector2(0f, 0.5f);
            rect.anchorMax = new Vector2(1f, 0.5f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            // A starting height only; Layout resizes value labels to the row height and line
            // labels to the band height.
            rect.sizeDelta = new Vector2(0f, MinRowHeight);
            rect.anchoredPosition = Vector2.zero;
            return label;
        }

    }
}

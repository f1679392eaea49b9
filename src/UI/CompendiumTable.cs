/*
 * Builds a table of effects under the intro text of the Compendium effects page: rarity chips, a
 * gear filter grid, a hunt group filter, a header, then a heading and striped rows for each group.
 * Show runs on every page change. It clears both filters, keeps the dialog, and calls Rebuild,
 * which removes any earlier table and calls Build only for effect pages. The two filter selections
 * live in static fields. A click on a filter changes them and calls Rebuild, so the table is
 * always built again from scratch and never patched. The icon, value and group columns have fixed
 * widths, and the text column takes what is left.
 */
using System;
using System.Collections.Generic;
using ForgeOfEnchantment.Core;
using ForgeOfEnchantment.Core.Catalogs;
using ForgeOfEnchantment.Style;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ForgeOfEnchantment.UI
{
    /// <summary>
    /// The effect reference of the Compendium, laid out under the intro text of
    /// the effects page.
    ///
    /// Every column here has a reserved width, and every text box grows with its text.
    /// </summary>
    public static class CompendiumTable
    {
        /// <summary>
        /// Rebuild finds the previous table by this name among the direct children of the content,
        /// so no other child there may use it.
        /// </summary>
        const string RootName = "foe_codex_table";
        /// <summary>
        /// With these three values, IconColumnWidth is 6 * (28 + 3) - 3 = 183.
        /// </summary>
        const float IconSize = 28f;
        const float IconGap = 3f;
        const int IconsPerLine = 6;

        /// <summary>
        /// The header and every row use the same fixed width here, so values line up under their
        /// header.
        /// </summary>
        const float ValueWidth = 130f;
        const float ColumnGap = 14f;
        const float ChipHeight = 50f;
        const float RowPadding = 7f;

        /// <summary>
        /// These alphas are for the tint on odd rows, the one-pixel dividers and the rarity chip
        /// backgrounds.
        /// </summary>
        const float StripeAlpha = 0.045f;
        const float DividerAlpha = 0.12f;
        const float ChipAlpha = 0.14f;

        /// <summary>
        /// Holds the selected gear Kind, or null for all gear. Rows are matched by string equality
        /// against GearMark.Kind.
        /// </summary>
        static string s_filter;
        /// <summary>
        /// Holds the selected hunt group, or null for all groups. Rows are matched against
        /// EffectRow.Home.
        /// </summary>
        static HuntGroup? s_group;
        /// <summary>
        /// Lists the enum values in declaration order. The group filter row shows them in this
        /// order, and the gamepad key steps through them in this order.
        /// </summary>
        static readonly HuntGroup[] Groups = (HuntGroup[])Enum.GetValues(typeof(HuntGroup));
        const float GroupSymbolSize = 30f;
        /// <summary>
        /// Kept so that button callbacks can call Rebuild without a dialog of their own.
        /// </summary>
        static TextsDialog s_dialog;
        /// <summary>
        /// FilterSize is the cell size of both filter rows. The FilterKey values give the size of
        /// the gamepad key and its gap after the label text.
        /// </summary>
        const float FilterSize = 34f;
        const float FilterKeySize = 32f;
        const float FilterKeyGap = 8f;

        /// <summary>
        /// Every page change comes through here, effect pages and all other pages
        /// alike, and the old table is dropped first since none of its GameObjects
        /// belong to the new text area.
        /// </summary>
        public static void Show(TextsDialog dialog, TextsDialog.TextInfo text)
        {
            // Both filters start empty on every page change, so coming back to the effects page
            // always shows the full table.
            s_filter = null;
            s_group = null;
            s_dialog = dialog;
            // A null text counts as a page that is not an effects page: the old table is still
            // dropped and no new one is built.
            Rebuild(text != null && Compendium.IsEffectsPage(text.m_topic));
        }

        /// <summary>
        /// Drops the table, and lays it out again when <paramref name="effectsPage"/>
        /// is set.
        /// </summary>
        static void Rebuild(bool effectsPage)
        {
            // This returns quietly when the dialog or its text area is gone. Filter clicks call
            // this too, long after Show.
            TextsDialog dialog = s_dialog;
            if (dialog == null || dialog.m_textArea == null) return;
            // The table goes into the parent of the text area, as a sibling of the intro text, so
            // it scrolls with it.
            RectTransform content = dialog.m_textArea.transform.parent as RectTransform;
            if (content == null) return;

            Transform old = content.Find(RootName);
            if (old != null)
            {
                // Object.Destroy() only removes at the end of the frame, while a
                // later Find() would still find this table – so rename and hide it at once.
                old.gameObject.SetActive(false);
                old.name = RootName + "_old";
                UnityEngine.Object.Destroy(old.gameObject);
            }
            // Other pages stop here with the old table removed and nothing new built.
            if (!effectsPage) return;

            try
            {
                // If Build throws partway, whatever it already made stays under the root named
                // RootName. The next Rebuild finds and removes it by that name.
                Build(dialog, content);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"Compendium effect table failed: {ex}");
            }
        }

        /// <summary>
        /// This matches IconsPerLine icons with a gap between neighbours and no gap after the last
        /// one.
        /// </summary>
        static float IconColumnWidth => IconsPerLine * (IconSize + IconGap) - IconGap;

        static void Build(TextsDialog dialog, RectTransform content)
        {
            // Every label in the table is cloned from the intro text, so all of them share its
            // font, and their sizes are scaled from its fontSize.
            TMP_Text template = dialog.m_textArea;
            RectTransform area = (RectTransform)template.transform;
            // When the rect reports no width yet, the width falls back to sizeDelta.x. The chips
            // and the filter grid size themselves from this value.
            float width = area.rect.width > 0f ? area.rect.width : area.sizeDelta.x;

            // The root has zero spacing, so every gap between sections comes from an explicit
            // Spacer.
            RectTransform root = VerticalGroup(RootName, content, 0f);
            root.sizeDelta = new Vector2(width, 0f);
            // Under the intro text inside the scrolled area.
            root.SetSiblingIndex(template.transform.GetSiblingIndex() + 1);

            // These calls run in the same order as the sections appear from top to bottom, since
            // each one appends children to the root.
            BuildChips(root, template, width);
            Spacer(root, ColumnGap);
            FilterRow(root, template, width);
            Spacer(root, 6f);
            GroupFilterRow(root, template);
            Spacer(root, 8f);
            HeaderRow(root, template);

            // Groups come in the order EffectTable returns them. Both filters must pass: a row is
            // kept only if one of its gear marks has the selected Kind and its Home equals the
            // selected group.
            foreach (KeyValuePair<string, List<Compendium.EffectRow>> group in Compendium.EffectTable())
            {
                List<Compendium.EffectRow> rows = group.Value.FindAll(row =>
                    (s_filter == null || row.Gear.Exists(gear => gear.Kind == s_filter)) &&
                    (!s_group.HasValue || row.Home == s_group.Value));
                // A group with no rows left after filtering gets no heading at all.
                if (rows.Count == 0) continue;

                Heading(root, template, group.Key);
                for (int i = 0; i < rows.Count; i++)
                {
                    // Dividers go only between rows. The stripe goes on odd indices, so the
                    // second, fourth and later even-numbered rows of a group are tinted.
                    if (i > 0) Divider(root);
                    Row(root, template, rows[i], i % 2 == 1);
                }
            }

            // The note is added, at 90% of the template size, only when CapeNote returns one.
            string cape = Compendium.CapeNote();
            if (cape != null)
            {
                Spacer(root, ColumnGap);
                Text(root, template, TextStyle.Colored("#9a9a9a", cape), template.fontSize * 0.9f, TextAlignmentOptions.TopLeft);
            }

            // The root is rebuilt first so that the content, rebuilt next, already sees the root's
            // new height in this same frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(root);
            LayoutRebuilder.ForceRebuildLayoutImmediate(content);
        }

        /// <summary>
        /// Builds the gear filter: a label showing the current choice, an optional gamepad key
        /// beside it, and a wrapping grid with one toggle button per gear kind.
        /// </summary>
        static void FilterRow(RectTransform root, TMPro.TMP_Text template, float width)
        {
            List<Compendium.GearMark> kinds = Compendium.AllGear();
            string highlight = s_filter != null ? TextStyle.Colored("#ffc84a", s_filter) : TextStyle.Colored("#9a9a9a", TextStyle.L("$foe_codex_filter_all"));
            TMP_Text label = Text(root, template, $"{TextStyle.L("$foe_codex_filter")}  {highlight}", template.fontSize * 0.85f, TextAlignmentOptions.BottomLeft);
            // A key button must not cost the whole filter row when the hint graphics
            // can't be reparented – the filter also works with the mouse alone.
            try { AddFilterKey(label, kinds); }
            catch (Exception ex) { Plugin.Log.LogWarning($"Compendium filter key failed; the filter works with the mouse: {ex}"); }

            // Grid, not a fixed row of icons, so the filter wraps at the page width.
            RectTransform grid = new GameObject("foe_codex_filter", typeof(RectTransform), typeof(GridLayoutGroup), typeof(LayoutElement)).GetComponent<RectTransform>();
            grid.SetParent(root, worldPositionStays: false);
            GridLayoutGroup glg = grid.GetComponent<GridLayoutGroup>();
            float size = FilterSize;
            glg.cellSize = new Vector2(size, size);
            glg.spacing = new Vector2(6f, 6f);
            // Fits as many cells as the width allows, for example (600 + 6) / (34 + 6) = 15.15,
            // which floors to 15. Max(1, …) keeps at least one column on a very narrow page.
            int columns = Mathf.Max(1, Mathf.FloorToInt((width + glg.spacing.x) / (size + glg.spacing.x)));
            glg.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            glg.constraintCount = columns;
            // Twenty kinds in 15 columns need 2 lines, so the height is 2 * 34 + 6 = 74. An empty
            // list still keeps one line of 34.
            int lines = Mathf.Max(1, Mathf.CeilToInt((float)kinds.Count / columns));
            LayoutElement le = grid.GetComponent<LayoutElement>();
            le.minHeight = le.preferredHeight = lines * size + (lines - 1) * glg.spacing.y;

            foreach (Compendium.GearMark gear in kinds)
            {
                bool selected = gear.Kind == s_filter;
                // A selected slot gets a brighter background, at alpha 0.28 against 0.06.
                RectTransform slot = UiKit.Panel("kind", grid, new Color(1f, 1f, 1f, selected ? 0.28f : 0.06f));
                // Image not Graphic - the click needs a graphic that reacts to it.
                Image bg = slot.GetComponent<Image>();
                bg.raycastTarget = true;

                RectTransform icon = new GameObject("icon", typeof(RectTransform), typeof(Image)).GetComponent<RectTransform>();
                icon.SetParent(slot, worldPositionStays: false);
                UiKit.Stretch(icon);
                icon.offsetMin = new Vector2(3f, 3f);
                icon.offsetMax = new Vector2(-3f, -3f);
                Image image = icon.GetComponent<Image>();
                image.sprite = ItemPrefabs.Icon(gear.IconPrefab);
                image.preserveAspect = true;
                image.raycastTarget = false;
                // While a filter is set, every icon except the selected one is dimmed to 45%. With
                // no filter set, all icons are shown at full strength.
                image.color = s_filter == null || selected ? Color.white : new Color(1f, 1f, 1f, 0.45f);

                string kind = gear.Kind;
                Button button = slot.gameObject.AddComponent<Button>();
                button.targetGraphic = bg;
                button.onClick.AddListener(() =>
                {
                    // Clicking the selected kind again clears the filter, and any other kind
                    // replaces it.
                    s_filter = s_filter == kind ? null : kind;
                    // This destroys the table that holds the button being clicked. The old root is
                    // only hidden and renamed now, and removed at the end of the frame.
                    Rebuild(effectsPage: true);
                });
                UiKit.SmallTooltip(slot.gameObject, gear.Tooltip);
            }
        }

        /// <summary>
        /// Builds the hunt group filter the same way as FilterRow, but with one fixed-size symbol
        /// per HuntGroup in a single horizontal line.
        /// </summary>
        static void GroupFilterRow(RectTransform root, TMP_Text template)
        {
            string label = TextStyle.L("$foe_codex_group_filter") + "  " +
                (s_group.HasValue ? TextStyle.Colored(HuntGroupStyle.ColorHex(s_group.Value), TextStyle.L(HuntGroupStyle.NameKey(s_group.Value)))
                                  : TextStyle.Colored("#9a9a9a", TextStyle.L("$foe_codex_group_filter_all")));
            TMP_Text text = Text(root, template, label, template.fontSize * 0.85f, TextAlignmentOptions.BottomLeft);
            try { AddGroupFilterKey(text); }
            catch (Exception ex) { Plugin.Log.LogWarning($"Compendium hunt group filter key failed; the filter works with the mouse: {ex}"); }

            RectTransform grid = new GameObject("foe_codex_group_filter", typeof(RectTransform), typeof(HorizontalLayoutGroup), typeof(LayoutElement)).GetComponent<RectTransform>();
            grid.SetParent(root, worldPositionStays: false);
            HorizontalLayoutGroup hg = grid.GetComponent<HorizontalLayoutGroup>();
            hg.spacing = 6f;
            hg.childAlignment = TextAnchor.MiddleLeft;
            // The layout group controls neither size of its children, so each symbol keeps the
            // size GroupSymbol gives it.
            hg.childControlHeight = hg.childControlWidth = hg.childForceExpandHeight = hg.childForceExpandWidth = false;
            LayoutElement le = grid.GetComponent<LayoutElement>();
            le.minHeight = le.preferredHeight = FilterSize;

            foreach (HuntGroup group in Groups)
            {
                bool selected = s_group == group;
                RectTransform slot = GroupSymbol(grid, group, FilterSize);
                // The true argument also finds the element when it sits on an inactive child.
                InventoryElement element = slot.GetComponentInChildren<InventoryElement>(true);
                element.m_selected.SetActive(selected);
                element.m_icon.color = !s_group.HasValue || selected ? Color.white : new Color(1f, 1f, 1f, 0.45f);
                // A transparent Image gives the button a graphic that takes the click over the
                // whole slot.
                Image bg = slot.gameObject.AddComponent<Image>();
                bg.color = Color.clear;
                bg.raycastTarget = true;
                HuntGroup key = group;
                Button button = slot.gameObject.AddComponent<Button>();
                button.targetGraphic = bg;
                // Clicking the selected group clears it, and any other group replaces it.
                button.onClick.AddListener(() => { s_group = s_group == key ? null : (HuntGroup?)key; Rebuild(effectsPage: true); });
                UiKit.SmallTooltip(slot.gameObject, TextStyle.Colored(HuntGroupStyle.ColorHex(group), TextStyle.L(HuntGroupStyle.NameKey(group))));
            }
        }

        /// <summary>
        /// Adds a button with no visible transition or navigation, placed after the label text and
        /// bound to the right-stick hint. Each press moves the group filter one step.
        /// </summary>
        static void AddGroupFilterKey(TMP_Text label)
        {
            RectTransform key = new GameObject("foe_codex_group_filter_key", typeof(RectTransform), typeof(Button)).GetComponent<RectTransform>();
            key.SetParent(label.transform, worldPositionStays: false);
            float textWidth = label.preferredWidth;
            bool hasWidth = textWidth > 0f && !float.IsInfinity(textWidth);
            // If the preferred width is zero or infinite, the key is pinned to the label's right
            // edge instead of after the text.
            key.anchorMin = key.anchorMax = key.pivot = new Vector2(hasWidth ? 0f : 1f, 0.5f);
            key.anchoredPosition = new Vector2(hasWidth ? textWidth + FilterKeyGap : 0f, 0f);
            key.sizeDelta = new Vector2(FilterKeySize, FilterKeySize);
            Button button = key.GetComponent<Button>();
            button.transition = Selectable.Transition.None;
            button.navigation = new Navigation { mode = Navigation.Mode.None };
            button.onClick.AddListener(() =>
            {
                // With no group selected, i is -1, so a press picks Groups[0]. After the last
                // group, a press goes back to null, which means all groups.
                int i = s_group.HasValue ? Array.IndexOf(Groups, s_group.Value) : -1;
                s_group = i + 1 < Groups.Length ? (HuntGroup?)Groups[i + 1] : null;
                Rebuild(effectsPage: true);
            });
            UIGamePad hint = GamepadHints.Bind(button, "JoyRStick");
            // The prompt is moved only when Bind returned a hint with a hint object, and it is
            // centred on the key.
            RectTransform prompt = hint != null && hint.m_hint != null ? hint.m_hint.transform as RectTransform : null;
            if (prompt == null) return;
            prompt.anchorMin = prompt.anchorMax = prompt.pivot = new Vector2(0.5f, 0.5f);
            prompt.anchoredPosition = Vector2.zero;
        }

        static RectTransform GroupSymbol(RectTransform parent, HuntGroup group, float size)
        {
            // A group with no entry in HuntGroupIcons gets a null sprite.
            Sprite sprite = ForgeCatalog.Current.HuntGroupIcons.TryGetValue(group, out string prefab) ? ItemPrefabs.Icon(prefab) : null;
            RectTransform slot = SocketSlotWidget.Create(parent, size, sprite, 0, HuntGroupStyle.Color(group));
            // The quality marker of the slot widget is hidden for group symbols.
            slot.GetComponentInChildren<InventoryElement>(true).m_quality.enabled = false;
            return slot;
        }

        /// <summary>
        /// Like AddGroupFilterKey, but it steps through the gear kinds in the order of the list and
        /// is bound to the X button.
        /// </summary>
        static void AddFilterKey(TMP_Text label, List<Compendium.GearMark> kinds)
        {
            // No piece of gear produces any effect, so X has nothing to filter.
            if (kinds.Count == 0) return;

            RectTransform key = new GameObject("foe_codex_filter_key", typeof(RectTransform), typeof(Button)).GetComponent<RectTransform>();
            key.SetParent(label.transform, worldPositionStays: false);
            // The key hangs off the label's own preferred width, which is known
            // even while the filter row is still being built.
            float textWidth = label.preferredWidth;
            bool hasWidth = textWidth > 0f && !float.IsInfinity(textWidth);
            key.anchorMin = key.anchorMax = key.pivot = new Vector2(hasWidth ? 0f : 1f, 0.5f);
            key.anchoredPosition = new Vector2(hasWidth ? textWidth + FilterKeyGap : 0f, 0f);
            key.sizeDelta = new Vector2(FilterKeySize, FilterKeySize);

            Button button = key.GetComponent<Button>();
            button.transition = Selectable.Transition.None;
            button.navigation = new Navigation { mode = Navigation.Mode.None };
            button.onClick.AddListener(() =>
            {
                // FindIndex returns -1 when no kind is selected, so with kinds A, B and C the
                // presses go none, A, B, C, then none again.
                int i = kinds.FindIndex(kind => kind.Kind == s_filter);
                s_filter = i + 1 < kinds.Count ? kinds[i + 1].Kind : null;
                Rebuild(effectsPage: true);
            });
            UIGamePad hint = GamepadHints.Bind(button, "JoyButtonX");
            RectTransform prompt = hint != null && hint.m_hint != null ? hint.m_hint.transform as RectTransform : null;
            if (prompt == null) return;
            // Put the prompt over the key it was made for.
            prompt.anchorMin = prompt.anchorMax = prompt.pivot = new Vector2(0.5f, 0.5f);
            prompt.anchoredPosition = Vector2.zero;
        }

        /// <summary>
        /// The rarity chips sit on top of the table, spread over its full width.
        /// </summary>
        static void BuildChips(RectTransform root, TMP_Text template, float width)
        {
            // One chip is made for each rarity span, all in a single row of equal cells across the
            // full width.
            RectTransform chips = new GameObject("foe_codex_spans", typeof(RectTransform), typeof(GridLayoutGroup), typeof(LayoutElement)).GetComponent<RectTransform>();
            chips.SetParent(root, worldPositionStays: false);
            List<KeyValuePair<int, string>> spans = Compendium.RaritySpans();
            GridLayoutGroup grid = chips.GetComponent<GridLayoutGroup>();
            grid.spacing = new Vector2(4f, 4f);
            // Each cell gets the width minus the 4-pixel gaps, shared out evenly: for 600 wide and
            // 4 spans, (600 - 12) / 4 = 147.
            grid.cellSize = new Vector2((width - 4f * (spans.Count - 1)) / spans.Count, ChipHeight);
            grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            grid.constraintCount = spans.Count;
            LayoutElement le = chips.GetComponent<LayoutElement>();
            le.minHeight = le.preferredHeight = ChipHeight;

            foreach (KeyValuePair<int, string> span in spans)
            {
                RectTransform chip = UiKit.Panel("chip", chips, UiKit.WithAlpha(RarityStyle.Color(span.Key), ChipAlpha));
                // The chip shows two lines: the coloured rarity name, then the span text at 85% of
                // the label size.
                TMP_Text label = CloneText(chip, template, TextStyle.L(RarityStyle.ColoredName(span.Key)) + $"\n<size=85%>{span.Value}</size>", template.fontSize * 0.8f, TextAlignmentOptions.Center);
                UiKit.Stretch((RectTransform)label.transform);
            }
        }

        /// <summary>
        /// The header uses the same column widths as Row, so its titles sit over their columns.
        /// TableHeaders must return at least three entries.
        /// </summary>
        static void HeaderRow(RectTransform root, TMP_Text template)
        {
            string[] headers = Compendium.TableHeaders();
            RectTransform row = HorizontalRow("foe_codex_header", root, Color.clear);
            float size = template.fontSize * 0.75f;
            TMP_Text spacer = Text(row, template, TextStyle.Colored(TextStyle.Header, headers[0]), size, TextAlignmentOptions.BottomLeft);
            FixWidth(spacer.GetComponent<LayoutElement>(), IconColumnWidth);
            TMP_Text texts = Text(row, template, TextStyle.Colored(TextStyle.Header, headers[1]), size, TextAlignmentOptions.BottomLeft);
            texts.GetComponent<LayoutElement>().flexibleWidth = 1f;
            TMP_Text value = Text(row, template, TextStyle.Colored(TextStyle.Header, headers[2]), size, TextAlignmentOptions.BottomRight);
            FixWidth(value.GetComponent<LayoutElement>(), ValueWidth);
            // A null group reserves the group column but leaves it empty, which keeps the header
            // aligned with the rows.
            GroupColumn(row, null);
            Divider(root);
        }

        static void Heading(RectTransform root, TMP_Text template, string title)
        {
            TMP_Text heading = Text(root, template, TextStyle.Colored(TextStyle.Orange, title), template.fontSize * 1.1f, TextAlignmentOptions.BottomLeft);
            // A minimum height of 2.2 times the font size leaves room above each group title.
            heading.GetComponent<LayoutElement>().minHeight = template.fontSize * 2.2f;
        }

        static void Row(RectTransform root, TMP_Text template, Compendium.EffectRow effect, bool stripe)
        {
            RectTransform line = HorizontalRow("foe_codex_row", root, stripe ? new Color(1f, 1f, 1f, StripeAlpha) : Color.clear);

            RectTransform icons = new GameObject("icons", typeof(RectTransform), typeof(GridLayoutGroup), typeof(LayoutElement)).GetComponent<RectTransform>();
            icons.SetParent(line, worldPositionStays: false);
            GridLayoutGroup grid = icons.GetComponent<GridLayoutGroup>();
            grid.cellSize = new Vector2(IconSize, IconSize);
            grid.spacing = new Vector2(IconGap, IconGap);
            grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            grid.constraintCount = IconsPerLine;
            grid.childAlignment = TextAnchor.MiddleLeft;
            // Seven gear marks need ceil(7 / 6) = 2 lines, so the height is 2 * 28 + 3 = 59. A row
            // without gear still keeps one line of 28.
            int lines = Mathf.Max(1, Mathf.CeilToInt(effect.Gear.Count / (float)IconsPerLine));
            // An icon line that grows must not squeeze the value out of its column.
            LayoutElement icon = icons.GetComponent<LayoutElement>();
            FixWidth(icon, IconColumnWidth);
            icon.minHeight = icon.preferredHeight = lines * IconSize + (lines - 1) * IconGap;
            foreach (Compendium.GearMark gear in effect.Gear) Icon(icons, gear);

            // The text column stacks name and description with 1 pixel between them and takes all
            // leftover width.
            RectTransform texts = VerticalGroup("text", line, 1f);
            texts.gameObject.AddComponent<LayoutElement>().flexibleWidth = 1f;
            string name = effect.Name;
            // The rarity note is added to the name only when the effect needs more than the lowest
            // rarity.
            if (effect.MinRarity > RarityRoll.Lowest) name += $"   <size=80%>{Compendium.FromRarity(effect.MinRarity)}</size>";
            Text(texts, template, name, template.fontSize, TextAlignmentOptions.TopLeft);
            Text(texts, template, TextStyle.Colored(TextStyle.Description, effect.Description), template.fontSize * 0.8f, TextAlignmentOptions.TopLeft);

            TMP_Text value = Text(line, template, TextStyle.Colored(TextStyle.Value, effect.Value), template.fontSize, TextAlignmentOptions.Right);
            FixWidth(value.GetComponent<LayoutElement>(), ValueWidth);
            GroupColumn(line, effect.Home);
        }

        /// <summary>
        /// Adds a fixed 30 by 30 slot at the end of a row. A symbol with a tooltip is placed
        /// centred in it only when a group is given.
        /// </summary>
        static void GroupColumn(RectTransform row, HuntGroup? group)
        {
            RectTransform slot = UiKit.Container("group", row);
            LayoutElement le = slot.gameObject.AddComponent<LayoutElement>();
            FixWidth(le, GroupSymbolSize);
            le.minHeight = le.preferredHeight = GroupSymbolSize;
            if (!group.HasValue) return;
            RectTransform icon = GroupSymbol(slot, group.Value, GroupSymbolSize);
            icon.anchorMin = icon.anchorMax = icon.pivot = new Vector2(0.5f, 0.5f);
            icon.anchoredPosition = Vector2.zero;
            // This transparent Image gives the pointer something to hit over the symbol, so the
            // tooltip can show.
            Image catcher = icon.gameObject.AddComponent<Image>();
            catcher.color = Color.clear;
            UiKit.SmallTooltip(icon.gameObject, TextStyle.Colored(HuntGroupStyle.ColorHex(group.Value), TextStyle.L(HuntGroupStyle.NameKey(group.Value))));
        }

        static void Icon(RectTransform parent, Compendium.GearMark gear)
        {
            RectTransform rt = new GameObject("icon", typeof(RectTransform), typeof(Image)).GetComponent<RectTransform>();
            rt.SetParent(parent, worldPositionStays: false);
            Image image = rt.GetComponent<Image>();
            image.sprite = ItemPrefabs.Icon(gear.IconPrefab);
            image.preserveAspect = true;
            // An icon without a sprite is hidden rather than drawn as a blank square. Its grid
            // cell is still kept.
            image.enabled = image.sprite != null;
            // The hover makes clear the gear or material is relevant for the effect.
            UiKit.SmallTooltip(rt.gameObject, gear.Tooltip);
        }

        /// <summary>
        /// Rows get 6 pixels of padding on the left, 10 on the right and 7 at top and bottom.
        /// Children keep their preferred sizes and are not stretched.
        /// </summary>
        static RectTransform HorizontalRow(string name, RectTransform root, Color background)
        {
            RectTransform row = UiKit.Panel(name, root, background);
            HorizontalLayoutGroup group = row.gameObject.AddComponent<HorizontalLayoutGroup>();
            group.spacing = ColumnGap;
            group.padding = new RectOffset(6, 10, (int)RowPadding, (int)RowPadding);
            group.childAlignment = TextAnchor.MiddleLeft;
            group.childControlHeight = group.childControlWidth = true;
            group.childForceExpandHeight = false;
            group.childForceExpandWidth = false;
            return row;
        }

        static void Divider(RectTransform root)
        {
            // Each divider is a one-pixel line at DividerAlpha, stretched across the root by the
            // root's vertical layout.
            RectTransform line = UiKit.Panel("divider", root, new Color(1f, 1f, 1f, DividerAlpha));
            LayoutElement le = line.gameObject.AddComponent<LayoutElement>();
            le.minHeight = le.preferredHeight = 1f;
        }

        static void Spacer(RectTransform root, float height)
        {
            // Spacers only take up height in the root's vertical layout and have no graphic.
            RectTransform space = new GameObject("space", typeof(RectTransform), typeof(LayoutElement)).GetComponent<RectTransform>();
            space.SetParent(root, worldPositionStays: false);
            LayoutElement le = space.GetComponent<LayoutElement>();
            le.minHeight = le.preferredHeight = height;
        }

        /// <summary>
        /// Setting the flexible width to zero keeps a fixed column from taking leftover width away
        /// from the text column.
        /// </summary>
        static void FixWidth(LayoutElement element, float width)
        {
            element.minWidth = element.preferredWidth = width;
            element.flexibleWidth = 0f;
        }

        /// <summary>
        /// Adds a LayoutElement so callers can fix the width or height. Chip labels use CloneText
        /// directly because they are stretched over their chip instead.
        /// </summary>
        static TMP_Text Text(RectTransform parent, TMP_Text template, string text, float size, TextAlignmentOptions alignment)
        {
            TMP_Text label = CloneText(parent, template, text, size, alignment);
            label.gameObject.AddComponent<LayoutElement>();
            return label;
        }

        static TMP_Text CloneText(RectTransform parent, TMP_Text template, string text, float size, TextAlignmentOptions alignment)
        {
            TMP_Text label = UiKit.CloneText(template, parent, "text", size);
            label.alignment = alignment;
            label.text = text;
            return label;
        }

        /// <summary>
        /// The group sizes its children's width and height, stretches their width to fill, and
        /// leaves their height at the preferred value.
        /// </summary>
        static RectTransform VerticalGroup(string name, Transform parent, float spacing)
        {
            RectTransform rt = new GameObject(name, typeof(RectTransform), typeof(VerticalLayoutGroup)).GetComponent<RectTransform>();
            rt.SetParent(parent, worldPositionStays: false);
            VerticalLayoutGroup group = rt.GetComponent<VerticalLayoutGroup>();
            group.spacing = spacing;
            group.childControlWidth = group.childControlHeight = true;
            group.childForceExpandWidth = true;
            group.childForceExpandHeight = false;
            return rt;
        }
    }
}

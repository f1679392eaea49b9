/*
 * Lays out the lower part of a forge tab panel, with a scrolling list on top and a bottom region
 * holding preview text plus roll reels, a pool view and a merge view. Apply grows the panel
 * downward by a given amount and arranges the bottom region for a mode, skipping repeat calls with
 * the same values. SpaceDownTo measures how far requirement objects reach below the panel's
 * unextended bottom edge, and it reads the extension last applied to do so. The constructor
 * applies a zero extension in Remove mode.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using ForgeOfEnchantment.Core.Catalogs;

namespace ForgeOfEnchantment.UI
{
    public sealed class ChoicePanel
    {
        public RectTransform Root { get; }
        public RectTransform ListContent { get; }
        public TMP_Text Preview { get; }
        public RollReels Reels { get; }
        public PoolView Pool { get; }
        public MergeView Merge { get; }
        /// <summary>
        /// Starting at -1 means the constructor's Apply(0, Remove) never matches the cache and
        /// always lays out.
        /// </summary>
        private float _extra = -1f;
        private ForgeTab.Mode _mode;


        /// <summary>
        /// The inset is the padding inside the bottom region, and InsertTextHeight is the height of
        /// the preview text in Insert mode.
        /// </summary>
        private const float Inset = 4f;
        private const float InsertTextHeight = 66f;
        private readonly RectTransform _listArea;
        private readonly RectTransform _bottom;
        /// <summary>
        /// The root's original bottom offset is the baseline that each extension is subtracted
        /// from.
        /// </summary>
        private readonly Vector2 _baseOffsetMin;
        private readonly float _baseFontSize;
        private readonly ScrollRect _scroll;

        public ChoicePanel(RectTransform root, RectTransform listArea, RectTransform listContent,
            RectTransform bottom, TMP_Text preview)
        {
            Root = root;
            _listArea = listArea;
            ListContent = listContent;
            _bottom = bottom;
            Preview = preview;
            // The font size is captured before PoolView is built, because PoolView takes it as a
            // parameter.
            _baseFontSize = preview.fontSize;
            Reels = new RollReels(bottom, preview);
            Pool = new PoolView(bottom, preview, _baseFontSize);
            Merge = new MergeView(bottom, preview);
            _baseOffsetMin = root.offsetMin;
            // Passing true finds the ScrollRect even on inactive parents.
            _scroll = listContent.GetComponentInParent<ScrollRect>(true);
            Apply(0f, ForgeTab.Mode.Remove);
        }

        /// <summary>The lower region everything beneath the list sits in, taller by
        /// <paramref name="extraDown"/>; its contents are arranged for <paramref name="mode"/>.</summary>
        public void Apply(float extraDown, ForgeTab.Mode mode)
        {
            if (Mathf.Approximately(extraDown, _extra) && mode == _mode) return;
            _extra = extraDown;
            _mode = mode;
            // With extraDown 20, the root's bottom moves 20 lower, and both the list's bottom
            // margin and the bottom region grow by 20.
            float gap = ForgeTabView.PreviewHeight + extraDown;
            Root.offsetMin = _baseOffsetMin - new Vector2(0f, extraDown);
            _listArea.offsetMin = new Vector2(0f, gap);
            _bottom.sizeDelta = new Vector2(0f, gap);
            float contentBottom = gap - Inset;
            float textBottom = Inset;
            // In Insert mode the text takes the top InsertTextHeight of the content, and the reels
            // and pool span from Inset up to 74 below the region's top. Other modes leave their
            // offsets unchanged.
            if (mode == ForgeTab.Mode.Insert)
            {
                textBottom = contentBottom - InsertTextHeight;
                Reels.Root.offsetMin = new Vector2(0f, Inset);
                Reels.Root.offsetMax = new Vector2(0f, -74f);
                Pool.Root.offsetMin = new Vector2(Inset, Inset);
                Pool.Root.offsetMax = new Vector2(-Inset, -74f);
            }
            var textRect = Preview.rectTransform;
            textRect.offsetMin = new Vector2(Inset, textBottom);
            textRect.offsetMax = new Vector2(-Inset, contentBottom);
            Preview.gameObject.SetActive(mode != ForgeTab.Mode.Merge);
            // Layout is forced first so the wheel fitting reads updated sizes.
            Canvas.ForceUpdateCanvases();
            ScrollKit.FitWheel(_scroll);
            Pool.FitWheel();
        }

        /// <summary>How far the lowest requirement reaches below the panel's unextended
        /// bottom edge, no lower than <paramref name="floor"/>; zero when nothing reaches below.</summary>
        public float SpaceDownTo(GameObject[] requirements, RectTransform floor)
        {
            if (requirements == null || requirements.Length == 0) return 0f;
            var parent = Root.parent;
            var corners = new Vector3[4];
            // This tracks the lowest bottom edge. MaxValue stays only when every
            // entry is null, which returns zero.
            var requirementsBottom = float.MaxValue;
            foreach (var it in requirements)
            {
                if (it == null) continue;
                ((RectTransform)it.transform).GetWorldCorners(corners);
                // corners[0] is the bottom-left corner, converted into the parent's space so it
                // can be compared with the root's edge.
                requirementsBottom = Mathf.Min(requirementsBottom, parent.InverseTransformPoint(corners[0]).y);
            }
            if (requirementsBottom != float.MaxValue && floor != null)
            {
                floor.GetWorldCorners(corners);
                // Taking the max keeps the result from reaching lower than the floor's bottom.
                requirementsBottom = Mathf.Max(requirementsBottom, parent.InverseTransformPoint(corners[0]).y);
            }
            Root.GetWorldCorners(corners);
            // Adding _extra undoes the current extension. For example, a root bottom of -100 with
            // _extra 20 gives -80, and a requirement at -130 returns 50.
            float railTop = parent.InverseTransformPoint(corners[0]).y + _extra;
            return requirementsBottom == float.MaxValue ? 0f : Mathf.Max(0f, railTop - requirementsBottom);
        }
    }
}

using UnityEngine;
using UnityEngine.UI;

namespace ForgeOfEnchantment.UI
{
    /// <summary>
    /// Scroll behaviour shared by every panel: wheel capture, board-speed
    /// pacing, and gamepad stick traversal.
    /// </summary>
    public static class ScrollKit
    {
        /// <summary>Views per second the right stick moves a full deflection.</summary>
        public const float StickViewsPerSecond = 1.25f;
        public const float StickDeadZone = 0.1f;

        /// <summary>
        /// Pace a sub-panel's wheel to match the board: its sensitivity is the
        /// board's, scaled by how much shorter the panel is.
        /// </summary>
        public static void FitWheel(ScrollRect scroll)
        {
            // The board is the ScrollRect above the recipe list, searched including inactive
            // parents.
            var board = InventoryGui.instance != null && InventoryGui.instance.m_recipeListRoot != null
                ? InventoryGui.instance.m_recipeListRoot.GetComponentInParent<ScrollRect>(true)
                : null;
            // With no board, or when the panel is the board itself, the sensitivity is left as it
            // is.
            if (scroll == null || board == null || scroll == board) return;

            var boardHeight = ((RectTransform)board.transform).rect.height;
            var panelHeight = ((RectTransform)scroll.transform).rect.height;
            if (boardHeight <= 0f || panelHeight <= 0f) return;

            // Example: board 600 high, panel 300 high gives half the board's sensitivity. A panel
            // taller than the board clamps to 1, so it is never faster than the board.
            scroll.scrollSensitivity = board.scrollSensitivity * Mathf.Clamp01(panelHeight / boardHeight);
        }

        /// <summary>
        /// A ScrollRect only receives scroll events over a *raycast target*:
        /// the viewport's own graphic becomes one, or a clear image is added.
        /// </summary>
        public static void CatchWheel(ScrollRect scroll)
        {
            if (scroll == null) return;

            var view = scroll.viewport != null ? scroll.viewport : (RectTransform)scroll.transform;
            var graphic = view.GetComponent<Graphic>();
            // An existing graphic is reused, since a second Graphic can't share its object.
            if (graphic != null) { graphic.raycastTarget = true; return; }

            var image = view.gameObject.AddComponent<Image>();
            // Clear but still hit by raycasts, so the wheel is caught over empty areas.
            image.color = Color.clear;
            image.raycastTarget = true;
        }

        /// <summary>Right stick over a ScrollRect pages it; a no-op otherwise.</summary>
        public static void Stick(ScrollRect scroll, float down, float deltaTime)
        {
            if (scroll == null || Mathf.Abs(down) <= StickDeadZone || scroll.content == null) return;

            var view = scroll.viewport != null ? scroll.viewport : (RectTransform)scroll.transform;
            var scrollable = scroll.content.rect.height - view.rect.height;
            // Content that fits the view has nothing to scroll. This also keeps the division below
            // off zero.
            if (scrollable <= 0f) return;

            // View heights per second become normalized units. Example: view 200, content 1000, so
            // 800 is scrollable; full deflection over 1/60 s moves 1.25 × 200 / 60 ≈ 4.17 px,
            // about 0.0052. It is subtracted because 1 is the top, so a positive value moves down.
            var delta = (down * StickViewsPerSecond * view.rect.height * deltaTime) / scrollable;
            scroll.verticalNormalizedPosition = Mathf.Clamp01(scroll.verticalNormalizedPosition - delta);
        }
    }
}

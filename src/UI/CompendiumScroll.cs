using UnityEngine;
using UnityEngine.UI;

namespace ForgeOfEnchantment.UI;

// The encyclopedia scrolls its own text area off the left stick. When one of our pages is shown,
// the position from before the dialog's update is put back after it, and the page is handed to
// ScrollKit, which reads the right stick.
internal static class CompendiumScroll
{
    private static bool s_ownPage;
    private static int s_shown;
    private static float s_before;
    private static int s_shownBefore;

    // A page that is not a compendium entry but is still handled here.
    private static TextsDialog.TextInfo s_activeEffects;

    public static void TakeOver(TextsDialog.TextInfo page) => s_activeEffects = page;

    public static void Shown(TextsDialog dialog, TextsDialog.TextInfo text)
    {
        s_ownPage = text != null && (Compendium.IsOwnPage(text.m_topic) || ReferenceEquals(text, s_activeEffects));
        s_shown++;
        ScrollKit.CatchWheel(Area(dialog));
    }

    public static void Before(TextsDialog dialog)
    {
        s_shownBefore = s_shown;
        ScrollRect area = Area(dialog);
        if (area != null)
            s_before = area.verticalNormalizedPosition;
    }

    public static void After(TextsDialog dialog)
    {
        // If Shown ran during the dialog's update, a different page was opened, so the saved
        // position belongs to the old page and must not be restored.
        if (!s_ownPage || s_shown != s_shownBefore || !ZInput.IsExclusiveGamepadActive())
            return;
        ScrollRect area = Area(dialog);
        // An inactive scrollbar means the text fits, so there is nothing to scroll.
        if (area == null || dialog.m_rightScrollbar == null || !dialog.m_rightScrollbar.gameObject.activeSelf)
            return;
        // Putting back the pre-update position undoes the game's left-stick scrolling before the
        // right stick is applied.
        area.verticalNormalizedPosition = s_before;
        ScrollKit.Stick(area, ZInput.GetJoyRightStickY(), Time.unscaledDeltaTime);
    }

    private static ScrollRect Area(TextsDialog dialog) =>
        dialog != null && dialog.m_textArea != null ? dialog.m_textArea.GetComponentInParent<ScrollRect>() : null;
}

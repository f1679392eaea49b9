/*
 * Loads the mod's translations through LocalizationManager's Localizer.Load.
 */
using LocalizationManager;

namespace ForgeOfEnchantment.Integration
{
    public static class ForgeLocalization
    {
        public static void Register() => Localizer.Load();
    }
}

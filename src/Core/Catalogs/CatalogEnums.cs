/*
 * Plain enumerations the catalog uses: hunt groups, item slots, effect units and categories, and
 * stand levers; each value is its position, starting at zero.
 */
namespace ForgeOfEnchantment.Core.Catalogs
{
    public enum HuntGroup { Wildlife, Brutes, Warriors, Mystics, Blight }

    public enum ItemSlot { Weapon, Shield, Helmet, Chest, Legs, Cape, Utility, Trinket, Tool }

    public enum EffectUnit { Fixed, Flat, Percent, PercentOfWeaponDamage, PercentOfDurabilityPerMinute }

    public enum EffectCategory { Offense, Defense, Movement, Skills, Utility, Upkeep }

    public enum StandLever { Reels, SocketFail, MergeFail, ScarSkip }
}

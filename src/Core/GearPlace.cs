namespace ForgeOfEnchantment.Core
{
    /// <summary>Where a worn or held piece sits.</summary>
    public enum GearPlace { Head, Chest, Legs, Cape, Utility, Trinket, MainHand, OffHand, BothHands }
}

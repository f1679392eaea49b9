namespace ForgeOfEnchantment.Core
{
    /// <summary>The items in the main and the off hand.</summary>
    public struct HandItems
    {
        public ItemDrop.ItemData Main;
        public ItemDrop.ItemData Off;
    }
}

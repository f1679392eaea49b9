namespace ForgeOfEnchantment.Core
{
    /// <summary>How hard a creature is to loot, Normal first and Boss last; values run 0 to n-1.</summary>
    public enum LootClass { Normal, Tough, Elite, Miniboss, Boss }
}

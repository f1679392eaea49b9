/*
 * Checks and takes a forge recipe's cost: a null recipe, the player's no-cost cheat or the world's
 * no-craft-cost global key make an action free, and TryPay then succeeds without consuming
 * resources.
 */
namespace ForgeOfEnchantment.Core
{
    public static class ForgeCost
    {
        public static bool IsFree(Player player) =>
            player.NoCostCheat() || (ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoCraftCost));

        public static bool CanPay(Player player, Recipe cost) => cost == null || IsFree(player) || player.HaveRequirements(cost, false, 1, 1);

        public static bool TryPay(Player player, Recipe cost)
        {
            if (!CanPay(player, cost))
                return false;

            if (cost != null && !IsFree(player))
                player.ConsumeResources(cost.m_resources, 1);

            return true;
        }
    }
}

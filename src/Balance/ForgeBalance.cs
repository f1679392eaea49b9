/*
 * Holds fixed forge balance values: item costs for opening a socket, a per-trophy merge cost, a
 * socket cap, a merge success floor and a synergy switch. The two lookup methods turn a socket
 * number or a trophy count into a list of prefab-and-amount costs.
 */
namespace ForgeOfEnchantment.Balance
{
    public readonly struct SocketCost
    {
        public readonly string ItemPrefab;
        public readonly int Amount;
        public SocketCost(string itemPrefab, int amount) { ItemPrefab = itemPrefab; Amount = amount; }
    }

    public static class ForgeBalance
    {
        private static readonly SocketCost[][] CostsBySocketIndex =
        {
            // first socket (index 0)
            new[] { new SocketCost("MushroomYellow", 2) },
            // second socket (index 1)
            new[] { new SocketCost("MushroomYellow", 4) },
            // third socket (index 2)
            new[] { new SocketCost("MushroomYellow", 6) }
        };

        private static readonly SocketCost[] MergeCostPerTrophy =
        {
            new SocketCost("Thunderstone", 1)
        };

        public const int MaxSockets = 3;
        public const float MergeMinSuccess = 0.20f;

        public static readonly bool SynergiesEnabled = false;

        /// <summary>
        /// Each cost is scaled by the trophy count. For example, 3 trophies give Thunderstone x3,
        /// and 0 trophies give an amount of 0.
        /// </summary>
        public static SocketCost[] CostsForMerge(int trophyCount)
        {
            // A new array is built on every call, so the stored per-trophy table is never changed.
            var result = new SocketCost[MergeCostPerTrophy.Length];
            for (int i = 0; i < result.Length; i++)
                result[i] = new SocketCost(MergeCostPerTrophy[i].ItemPrefab, MergeCostPerTrophy[i].Amount * trophyCount);
            return result;
        }

        public static SocketCost[] CostsForSocket(int socketIndex)
        {
            // The socket number counts from 1 and is clamped into the table. For example, 1 gives
            // MushroomYellow x2, 0 also falls to x2, and 5 clamps to the last entry, x6. The
            // stored array itself is returned.
            int idx = socketIndex - 1;
            if (idx < 0) idx = 0;
            if (idx >= CostsBySocketIndex.Length) idx = CostsBySocketIndex.Length - 1;
            return CostsBySocketIndex[idx];
        }
    }
}

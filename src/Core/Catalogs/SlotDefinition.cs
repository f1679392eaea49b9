/*
 * Catalog records: an immutable slot entry with its socket count and theme, plus two mutable field
 * bags, one for synergies and one for forge stands.
 */
using System.Collections.Generic;

namespace ForgeOfEnchantment.Core.Catalogs
{
    public sealed class SlotDefinition
    {
        public ItemSlot Slot { get; }
        public int Sockets { get; }
        public string Theme { get; }

        public SlotDefinition(ItemSlot slot, int sockets, string theme)
        {
            Slot = slot;
            Sockets = sockets;
            Theme = theme;
        }
    }

    public sealed class SynergyDefinition
    {
        public string Id;
        /// <summary>
        /// Only the reference is readonly; callers fill the recipe in place after construction.
        /// </summary>
        public readonly Dictionary<HuntGroup, int> Recipe = new Dictionary<HuntGroup, int>();
        public string BossTrophy;
        public string NameKey;
        public string Special;
        public float SpecialValue;
    }

    public sealed class ForgeStandDefinition
    {
        public string Id;
        public string Trophy;
        public StandLever Lever;
    }
}

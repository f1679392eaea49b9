/*
 * Works out socket effect values from catalog effect definitions through ValueMath, scaled by
 * ForgeRules.Current.EffectStrength, and collects the uniqueness keys an item already uses. An
 * effect with no definition or no Max gives null or false.
 */
using System.Collections.Generic;
using ForgeOfEnchantment.Core.Catalogs;

namespace ForgeOfEnchantment.Core
{
    public static class SocketEffects
    {
        /// <summary>A forged socket's effect value: the effect's ceiling at the trophy's rarity,
        /// bent by the socket's own roll.</summary>
        public static double? Value(EffectPick pick, int rarity, float roll, ForgeCatalog catalog)
        {
            EffectDefinition definition = catalog.FindEffect(pick.EffectId);
            if (definition == null || definition.Max == null) return null;
            // Example: Max 10, rarity at RarityRoll.Highest, roll 0.5 and strength 1 give a
            // minimum of 5 and a value of 5 + 5 x 0.5 = 7.5.
            return ValueMath.Value((double)definition.Max, rarity, roll, ForgeRules.Current.EffectStrength);
        }

        public static bool TryRange(EffectPick pick, int rarity, ForgeCatalog catalog,
            out double min, out double max)
        {
            min = max = 0;
            EffectDefinition definition = catalog.FindEffect(pick.EffectId);
            if (definition == null || definition.Max == null) return false;
            double strength = ForgeRules.Current.EffectStrength;
            // These bounds equal Value at roll 0 and roll 1, because Top is twice Min.
            min = ValueMath.Min((double)definition.Max, rarity) * strength;
            max = ValueMath.Top((double)definition.Max, rarity) * strength;
            return true;
        }

        /// <summary>A socket's effect value. Pending sockets have none yet.</summary>
        public static double? Value(TrophySocket socket, ForgeCatalog catalog)
        {
            return socket.IsPending || socket.Effect == null
                ? null
                : Value(socket.Effect.Value, socket.Rarity, socket.Roll, catalog);
        }

        public static HashSet<string> TakenKeys(SocketData data, ForgeCatalog catalog)
        {
            HashSet<string> taken = new HashSet<string>();
            foreach (TrophySocket trophy in data.Filled)
            {
                // A chosen effect and every candidate of a pending socket all count as taken.
                if (trophy.Effect != null) taken.Add(Key(trophy.Effect.Value, catalog));
                foreach (EffectCandidate candidate in trophy.Candidates)
                    taken.Add(Key(candidate.Pick, catalog));
            }
            return taken;
        }

        private static string Key(EffectPick pick, ForgeCatalog catalog) =>
            EffectPick.UniquenessKey(catalog.FindEffect(pick.EffectId)?.UniquenessKey ?? pick.EffectId, pick.Skill);
    }
}

using System.Collections.Generic;
using UnityEngine;
using ForgeOfEnchantment.Core;
using ForgeOfEnchantment.Core.Catalogs;
using ForgeOfEnchantment.Effects.Hooks;

namespace ForgeOfEnchantment.Integration
{
    /// <summary>
    /// Gives every trophy a rarity when it drops. The drop context (creature, level, position,
    /// the killer's luck) is set around the drop list, trophies spawned from it roll their rarity,
    /// and the drop amounts are adjusted by the killer's luck. Ragdolls remember the creature
    /// and luck so their later drops roll the same way.
    /// </summary>
    public static class DropRarity
    {
        /// <summary>
        /// Keys in the ragdoll's ZDO. Renaming them leaves ragdolls saved earlier without their
        /// creature and luck.
        /// </summary>
        private const string RagdollCreatureKey = "foe_drop_creature";
        private const string RagdollLuckKey = "foe_drop_luck";

        /// <summary>
        /// There is one context at a time. Begin sets it and End clears it, so each drop must be
        /// bracketed by Begin and End.
        /// </summary>
        private static DropContext s_context;
        /// <summary>
        /// Non-null only between StartSpawning and StopSpawning or End. OnAwake rolls a rarity only
        /// in that window.
        /// </summary>
        private static RarityParameters s_spawning;

        /// <summary>Sets the drop context from a creature's drop component.</summary>
        public static void Begin(CharacterDrop drop)
        {
            Character character = drop.m_character;
            // Without a character, the level counts as 1 and the luck as 0.
            s_context = new DropContext
            {
                IsSet = true,
                CreaturePrefab = Utils.GetPrefabName(drop.gameObject),
                Level = character != null ? character.GetLevel() : 1,
                Position = drop.transform.position,
                Luck = KillerLuck(character),
            };
        }

        /// <summary>Sets the drop context from what a ragdoll remembered.</summary>
        public static void Begin(Ragdoll ragdoll, Vector3 center)
        {
            ZDO zdo = ZdoValues.Of(ragdoll.m_nview);
            // Without a ZDO, this Begin sets nothing.
            if (zdo == null) return;
            // Missing keys read as level 1 and luck 0.
            s_context = new DropContext
            {
                IsSet = true,
                CreaturePrefab = zdo.GetString(RagdollCreatureKey, ""),
                Level = zdo.GetInt(ZDOVars.s_level, 1),
                Position = center,
                Luck = zdo.GetFloat(RagdollLuckKey, 0f),
            };
        }

        /// <summary>
        /// Clears the spawning state as well, so a list still spawning ends here too.
        /// </summary>
        public static void End()
        {
            s_context = default(DropContext);
            s_spawning = null;
        }

        /// <summary>Stores on the ragdoll which creature it was and how lucky the killing blow was.</summary>
        public static void Remember(Ragdoll ragdoll, CharacterDrop drop)
        {
            ZDO zdo = ZdoValues.Of(ragdoll.m_nview);
            if (zdo == null) return;
            zdo.Set(RagdollCreatureKey, Utils.GetPrefabName(drop.gameObject));
            float luck = KillerLuck(drop.m_character);
            // Luck is stored only when positive. Begin reads a missing key as 0, so nothing is
            // lost.
            if (luck > 0f) zdo.Set(RagdollLuckKey, luck);
        }

        /// <summary>
        /// Starts spawning a drop list: trophies spawned from now on roll a rarity.
        /// The drop list is copied with the amounts adjusted by luck.
        /// </summary>
        public static List<KeyValuePair<GameObject, int>> StartSpawning(List<KeyValuePair<GameObject, int>> drops)
        {
            // Without a context, the list comes back unchanged: no rarity roll and no luck
            // adjustment.
            if (!s_context.IsSet) return drops;
            // Read once per list, so every trophy of one list rolls against the same settings.
            s_spawning = ForgeConfig.Rarity();
            // A new list, so the caller's list keeps its amounts.
            List<KeyValuePair<GameObject, int>> luckyDrops = new List<KeyValuePair<GameObject, int>>(drops.Count);
            foreach (KeyValuePair<GameObject, int> drop in drops)
                luckyDrops.Add(new KeyValuePair<GameObject, int>(drop.Key, Luck.Doubled(drop.Value, s_context.Luck)));
            return luckyDrops;
        }

        public static void StopSpawning() => s_spawning = null;

        /// <summary>In ItemDrop.Awake: a trophy spawned while a drop list is spawning gets its rarity as quality.</summary>
        public static void OnAwake(ItemDrop drop)
        {
            // Non-trophy items, and items spawned outside a drop list, keep their quality.
            if (s_spawning == null || !SocketRules.IsTrophy(drop.m_itemData)) return;
            drop.SetQuality(RollRarity(s_spawning));
        }

        // The luck of the attacker of the character's last hit.
        private static float KillerLuck(Character character)
        {
            HitData lastHit = character != null ? character.m_lastHit : null;
            return lastHit != null ? Luck.Of(lastHit.m_attacker) : 0f;
        }

        private static int RollRarity(RarityParameters parameters)
        {
            CreatureDefinition creature = ForgeCatalog.Current.FindCreature(s_context.CreaturePrefab);
            // A catalog creature's own biome and loot class win. An unknown creature uses the
            // biome under the drop and the Normal loot class.
            int biome = creature != null ? creature.Biome : BiomeAt(s_context.Position);
            LootClass lootClass = creature != null ? creature.LootClass : LootClass.Normal;
            // Random.value is passed as a function, so the roll can draw more than one number.
            return RarityRoll.Roll(biome, s_context.Level, lootClass, parameters,
                () => Random.value);
        }

        /// <summary>
        /// The world level of the biome at a position, for creatures the catalog does not know.
        /// </summary>
        private static int BiomeAt(Vector3 position)
        {
            // With no world generator, the biome counts as Meadows, which is world level 1.
            global::Heightmap.Biome biome = WorldGenerator.instance != null
                ? WorldGenerator.instance.GetBiome(position)
                : global::Heightmap.Biome.Meadows;
            // Ocean shares level 4 with Mountain. Meadows and any biome not listed give level 1.
            switch (biome)
            {
                case global::Heightmap.Biome.BlackForest:
                    return 2;
                case global::Heightmap.Biome.Swamp:
                    return 3;
                case global::Heightmap.Biome.Mountain:
                case global::Heightmap.Biome.Ocean:
                    return 4;
                case global::Heightmap.Biome.Plains:
                    return 5;
                case global::Heightmap.Biome.Mistlands:
                    return 6;
                case global::Heightmap.Biome.AshLands:
                    return 7;
                case global::Heightmap.Biome.DeepNorth:
                    return 8;
                default:
                    return 1;
            }
        }

        private struct DropContext
        {
            public bool IsSet;
            public string CreaturePrefab;
            public int Level;
            public Vector3 Position;
            public float Luck;
        }
    }
}

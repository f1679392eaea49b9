/*
 * Builds a fresh ForgeCatalog from JSON files embedded in the assembly and publishes it as
 * ForgeCatalog.Current. Each loader reads one file through ReadJson into a DTO, checks each entry,
 * and adds only valid ones; a bad entry is skipped with a warning. Enum names pass through
 * TryParse, which accepts only declared names and ignores case. Load runs the loaders in a fixed
 * order because stands, synergies and hunt-group icons check their trophies against what the
 * creature loader has put into the catalog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using ForgeOfEnchantment.Core;
using ForgeOfEnchantment.Core.Catalogs;
using Newtonsoft.Json;

namespace ForgeOfEnchantment.Integration
{
    /// <summary>Turns the embedded Data/ JSON files into the catalog. A bad entry
    /// is a logged skip.</summary>
    public static class CatalogLoader
    {
        /// <summary>
        /// Creatures must load before synergies, stands and hunt groups, whose trophy checks ask
        /// the catalog about creatures.json entries.
        /// </summary>
        public static void Load()
        {
            var catalog = new ForgeCatalog();
            LoadEffects(catalog);
            LoadCreatures(catalog);
            LoadItemStructure(catalog);
            LoadSynergies(catalog);
            LoadStands(catalog);
            LoadHuntGroups(catalog);
            // Assigned only after every loader has run, so readers of Current keep the previous
            // catalog until the new one is complete.
            ForgeCatalog.Current = catalog;
            Plugin.Log.LogInfo($"Catalog loaded: {catalog.Effects.Count} effects, {catalog.Creatures.Count} creatures, "
                + $"{catalog.Slots.Count} slots, {catalog.Synergies.Count} synergies, {catalog.Stands.Count} forge stands, "
                + $"{catalog.HuntGroupThresholds.Count} hunt group stages.");
        }

        // DTOs for the JSON files. Everything is validated after parsing: the
        // deserializer checks types, the catalog checks meaning.
        sealed class EffectCatalogDto { public List<EffectEntryDto> effects { get; set; } }
        /// <summary>
        /// Absent JSON fields keep their defaults (null, 0, false); the checks in LoadEffects then
        /// judge those values.
        /// </summary>
        sealed class EffectEntryDto
        {
            public string id { get; set; }
            public string name { get; set; }
            public string unit { get; set; }
            public List<string> slots { get; set; }
            public Dictionary<string, List<string>> restrictions { get; set; }
            public float? max { get; set; }
            public int minRarity { get; set; }
            public string home { get; set; }
            public string exclusiveGroup { get; set; }
            public bool enabled { get; set; }
            public string category { get; set; }
            public string nameKey { get; set; }
            public bool lowers { get; set; }
        }

        sealed class StandDto { public string id { get; set; } public string trophy { get; set; } public string lever { get; set; } }

        sealed class HuntGroupsDto
        {
            /// <summary>
            /// Keyed by hunt-group name; LoadHuntGroups requires each list to hold
            /// SynergyRules.MaxStage strictly rising values.
            /// </summary>
            public Dictionary<string, List<int>> thresholds { get; set; }
            /// <summary>
            /// Maps a hunt-group name to one trophy name that must belong to that same group.
            /// </summary>
            public Dictionary<string, string> icons { get; set; }
        }
        sealed class CreatureCatalogDto { public List<CreatureDto> creatures { get; set; } public List<string> unusedTrophies { get; set; } }
        /// <summary>
        /// biome must lie between 1 and RarityRoll.BiomeCount, huntGroup may be empty only for the
        /// Boss loot class, and variantOf is passed on unchecked.
        /// </summary>
        sealed class CreatureDto
        {
            public string prefab { get; set; }
            public string name { get; set; }
            public string trophy { get; set; }
            public int biome { get; set; }
            public string lootClass { get; set; }
            public string huntGroup { get; set; }
            public string variantOf { get; set; }
        }
        sealed class ItemStructureDto { public List<SlotDto> slots { get; set; } }
        /// <summary>
        /// sockets may be zero but not negative; a missing theme becomes an empty string.
        /// </summary>
        sealed class SlotDto { public string slot { get; set; } public int sockets { get; set; } public string theme { get; set; } }

        sealed class SynergyDto
        {
            public string id { get; set; }
            public string boss { get; set; }
            public string nameKey { get; set; }
            /// <summary>
            /// Maps hunt-group names to required counts, each at least 1.
            /// </summary>
            public Dictionary<string, int> recipe { get; set; }
            public string special { get; set; }
            public float specialValue { get; set; }
        }

        static void LoadEffects(ForgeCatalog catalog)
        {
            var dto = ReadJson<EffectCatalogDto>("effects.json");
            // A missing top-level list is treated as empty here and in the other loaders.
            foreach (var entry in dto.effects ?? new List<EffectEntryDto>())
            {
                var where = "effects.json: " + entry.id;
                // The first entry with a given id wins; later duplicates are skipped with a
                // warning.
                if (string.IsNullOrEmpty(entry.id) || catalog.FindEffect(entry.id) != null)
                {
                    Warn(where + ": missing or duplicate id");
                    continue;
                }
                if (!TryParse<EffectUnit>(entry.unit, out var unit)) { Warn(where + ": unknown unit '" + entry.unit + "'"); continue; }

                // At least one slot is required, and one unknown or repeated slot name rejects the
                // whole entry.
                if (!TryParseSlots(entry.slots, out var slots) || slots.Count == 0) { Warn(where + ": bad slots"); continue; }
                // Absent restrictions are allowed and give an empty map.
                if (!TryParseRestrictions(entry.restrictions, out var restrictions)) { Warn(where + ": bad restrictions"); continue; }

                HuntGroup? home = null;
                if (!string.IsNullOrEmpty(entry.home))
                {
                    if (!TryParse<HuntGroup>(entry.home, out var parsed)) { Warn(where + ": unknown hunt group '" + entry.home + "'"); continue; }
                    home = parsed;
                }

                // An absent minRarity reads as 0 and fails here whenever RarityRoll.Lowest is
                // above 0.
                if (entry.minRarity < RarityRoll.Lowest || entry.minRarity > RarityRoll.Highest) { Warn($"{where}: min rarity {entry.minRarity} out of 1..6"); continue; }
                // Comparing a null max with > yields false, so an enabled effect whose unit is not
                // Fixed is rejected when max is missing, zero or negative; disabled or Fixed
                // effects may omit it.
                if (entry.enabled && unit != EffectUnit.Fixed && !(entry.max > 0)) { Warn(where + ": enabled without a max value"); continue; }
                if (!TryParse<EffectCategory>(entry.category, out var category)) { Warn(where + ": unknown category '" + entry.category + "'"); continue; }

                // The index passed is catalog.Effects.Count at this point, and rejected entries
                // never reach AddEffect, so they take no index; the display name falls back to the
                // id.
                catalog.AddEffect(new EffectDefinition(entry.id, catalog.Effects.Count, entry.name ?? entry.id, unit,
                    slots, restrictions, entry.max, entry.minRarity, home, entry.exclusiveGroup, entry.enabled, category,
                    entry.nameKey, entry.lowers));
            }
        }

        static void LoadCreatures(ForgeCatalog catalog)
        {
            var dto = ReadJson<CreatureCatalogDto>("creatures.json");
            // Unused trophies are stored as given without checks; stands and CatalogCheck accept
            // them as known trophies.
            foreach (var unused in dto.unusedTrophies ?? new List<string>()) catalog.AddUnusedTrophy(unused);
            foreach (var entry in dto.creatures ?? new List<CreatureDto>())
            {
                var where = "creatures.json: " + entry.prefab;
                if (string.IsNullOrEmpty(entry.prefab) || string.IsNullOrEmpty(entry.trophy)) { Warn(where + ": missing prefab or trophy"); continue; }
                if (entry.biome < 1 || entry.biome > RarityRoll.BiomeCount) { Warn($"{where}: biome {entry.biome} out of 1..8"); continue; }
                if (!TryParse<LootClass>(entry.lootClass, out var lootClass)) { Warn(where + ": unknown loot class '" + entry.lootClass + "'"); continue; }

                HuntGroup? huntGroup = null;
                if (!string.IsNullOrEmpty(entry.huntGroup))
                {
                    if (!TryParse<HuntGroup>(entry.huntGroup, out var parsed)) { Warn(where + ": unknown hunt group '" + entry.huntGroup + "'"); continue; }
                    huntGroup = parsed;
                }
                // Only Boss creatures may lack a hunt group; any other loot class without one is
                // skipped.
                if (lootClass != LootClass.Boss && huntGroup == null) { Warn(where + ": no hunt group"); continue; }

                // The display name falls back to the prefab name.
                catalog.AddCreature(new CreatureDefinition(entry.prefab, entry.name ?? entry.prefab, entry.trophy, entry.biome,
                    lootClass, huntGroup, entry.variantOf));
            }
        }

        static void LoadHuntGroups(ForgeCatalog catalog)
        {
            var dto = ReadJson<HuntGroupsDto>("hunt-groups.json");
            foreach (var item in dto.thresholds ?? new Dictionary<string, List<int>>())
            {
                var where = "hunt-groups.json: " + item.Key;
                if (!TryParse<HuntGroup>(item.Key, out var group)) { Warn(where + ": unknown hunt group"); continue; }
                var values = item.Value;
                // Valid means exactly SynergyRules.MaxStage values, the first at least 1, each
                // greater than the one before; a repeat such as 10, 10 fails in the loop below.
                var ascending = values != null && values.Count == SynergyRules.MaxStage && values[0] >= 1;
                for (var i = 1; ascending && i < values.Count; i++) ascending = values[i] > values[i - 1];
                if (!ascending) { Warn($"{where}: needs 3 ascending thresholds of at least 1"); continue; }
                // Stored as a copy; two keys differing only in case parse to the same group, and
                // the later one overwrites.
                catalog.HuntGroupThresholds[group] = values.ToArray();
            }
            foreach (var item in dto.icons ?? new Dictionary<string, string>())
            {
                if (!TryParse<HuntGroup>(item.Key, out var group)) { Warn($"hunt-groups.json: icon of unknown hunt group '{item.Key}'"); continue; }
                // The icon must be a trophy the catalog maps to this same group, otherwise the
                // group keeps no icon.
                if (!catalog.TryGetHuntGroup(item.Value, out var belongs) || belongs != group)
                {
                    Warn($"hunt-groups.json: icon '{item.Value}' of {group} is no trophy of that group");
                    continue;
                }
                catalog.HuntGroupIcons[group] = item.Value;
            }
            // Groups without valid thresholds are only warned about; the load continues.
            foreach (HuntGroup group in Enum.GetValues(typeof(HuntGroup)))
                if (!catalog.HuntGroupThresholds.ContainsKey(group)) Warn($"hunt-groups.json: {group} missing (never reaches a stage)");
        }

        static void LoadStands(ForgeCatalog catalog)
        {
            var entries = ReadJson<List<StandDto>>("forge-stands.json");
            foreach (var entry in entries)
            {
                var where = "forge-stands.json: " + (entry.id ?? "(no id)");
                // Checked before the other fields because the id becomes part of a global key.
                if (!ForgeStandMath.IsValidId(entry.id)) { Warn($"{where}: the id must be a-z, 0-9 or _ (it is part of a global key)"); continue; }
                if (catalog.FindStand(entry.id) != null) { Warn(where + ": duplicate id"); continue; }
                // The trophy must be known from creatures.json, either through the hunt-group
                // lookup or the unused list.
                if (string.IsNullOrEmpty(entry.trophy)
                    || (!catalog.TryGetHuntGroup(entry.trophy, out _) && !catalog.IsUnusedTrophy(entry.trophy)))
                { Warn($"{where}: '{entry.trophy}' is no trophy in creatures.json"); continue; }
                // Each trophy gets at most one stand; the first entry in the file keeps it.
                if (catalog.FindStandByTrophy(entry.trophy) != null) { Warn($"{where}: '{entry.trophy}' already has a stand"); continue; }
                if (!TryParse<StandLever>(entry.lever, out var lever)) { Warn($"{where}: unknown lever '{entry.lever}'"); continue; }
                catalog.Stands.Add(new ForgeStandDefinition { Id = entry.id, Trophy = entry.trophy, Lever = lever });
            }
        }

        static void LoadSynergies(ForgeCatalog catalog)
        {
            // With synergies switched off in ForgeBalance, the file is not read and the catalog
            // holds none.
            if (!Balance.ForgeBalance.SynergiesEnabled) return;
            var entries = ReadJson<List<SynergyDto>>("synergies.json");
            foreach (var entry in entries)
            {
                var where = "synergies.json: " + (entry.id ?? "(no id)");
                if (string.IsNullOrEmpty(entry.id) || string.IsNullOrEmpty(entry.boss)) { Warn(where + ": needs id and boss"); continue; }
                if (!catalog.IsBossTrophy(entry.boss)) { Warn($"{where}: '{entry.boss}' is no boss trophy in creatures.json"); continue; }
                // One synergy per boss trophy; the first entry for a boss wins.
                if (catalog.FindSynergyByBoss(entry.boss) != null) { Warn($"{where}: '{entry.boss}' already has a synergy"); continue; }

                var synergy = new SynergyDefinition { Id = entry.id, BossTrophy = entry.boss, NameKey = entry.nameKey ?? entry.id,
                    Special = entry.special, SpecialValue = entry.specialValue };
                // Every recipe entry is checked even after a bad one, so each problem is logged; a
                // missing or empty recipe, or any bad entry, drops the whole synergy.
                var valid = entry.recipe != null && entry.recipe.Count > 0;
                foreach (var item in entry.recipe ?? new Dictionary<string, int>())
                {
                    if (!TryParse<HuntGroup>(item.Key, out var group) || item.Value < 1)
                    {
                        Warn($"{where}: bad recipe entry '{item.Key}: {item.Value}'");
                        valid = false;
                        continue;
                    }
                    // Keys differing only in case parse to the same group, and the later count
                    // replaces the earlier one.
                    synergy.Recipe[group] = item.Value;
                }
                if (valid) catalog.Synergies.Add(synergy); else Warn(where + ": skipped (recipe)");
            }
        }

        static void LoadItemStructure(ForgeCatalog catalog)
        {
            var dto = ReadJson<ItemStructureDto>("item-structure.json");
            foreach (var entry in dto.slots ?? new List<SlotDto>())
            {
                if (!TryParse<ItemSlot>(entry.slot, out var slot)) { Warn("item-structure.json: unknown slot '" + entry.slot + "'"); continue; }
                if (entry.sockets < 0) { Warn("item-structure.json: " + entry.slot + " has negative sockets"); continue; }
                catalog.AddSlot(new SlotDefinition(slot, entry.sockets, entry.theme ?? ""));
            }
            // Every ItemSlot should be listed; a missing one is warned about and gets no
            // SlotDefinition.
            foreach (ItemSlot slot in Enum.GetValues(typeof(ItemSlot)))
                if (!catalog.Slots.ContainsKey(slot)) Warn($"item-structure.json: slot {slot} missing (no sockets)");
        }

        // ---- parsing helpers ----

        // Enum.TryParse also accepts numbers; only defined names are accepted here.
        static bool TryParse<T>(string text, out T value) where T : struct
        {
            // Fails on null or empty text and on text starting with a digit, so "2" is refused;
            // IsDefined then refuses any parsed value that is not a declared member, such as
            // comma-joined names. Matching ignores case, and on failure value stays default.
            value = default;
            return !string.IsNullOrEmpty(text) && !char.IsDigit(text[0])
                   && Enum.TryParse(text, true, out value) && Enum.IsDefined(typeof(T), value);
        }

        static bool TryParseSlots(List<string> texts, out List<ItemSlot> slots)
        {
            // slots is set on every return; an empty input list returns true, and LoadEffects
            // rejects the empty result.
            slots = new List<ItemSlot>();
            if (texts == null) return false;
            foreach (var text in texts)
            {
                // One unknown or repeated name fails the whole list.
                if (!TryParse<ItemSlot>(text, out var slot) || slots.Contains(slot)) return false;
                slots.Add(slot);
            }
            return true;
        }

        static bool TryParseRestrictions(Dictionary<string, List<string>> dto,
            out IReadOnlyDictionary<ItemSlot, IReadOnlyList<string>> restrictions)
        {
            var result = new Dictionary<ItemSlot, IReadOnlyList<string>>();
            // Assigned before the checks so the out value is set on every return; a null input
            // means no restrictions and succeeds.
            restrictions = result;
            if (dto == null) return true;
            foreach (var item in dto)
            {
                // Each restricted slot needs a non-empty list; the strings inside are not checked,
                // and a later key parsing to the same slot replaces the earlier one.
                if (!TryParse<ItemSlot>(item.Key, out var slot) || item.Value == null || item.Value.Count == 0) return false;
                result[slot] = item.Value.ToArray();
            }
            return true;
        }

        static T ReadJson<T>(string fileName) where T : new()
        {
            // Files are looked up under the ForgeOfEnchantment.Data resource prefix, so each JSON
            // file must be embedded with that name.
            var resource = "ForgeOfEnchantment.Data." + fileName;
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource))
            {
                // A missing resource and a file whose JSON is null both give a fresh T, so loaders
                // fall back to empty collections; malformed JSON is not caught and its exception
                // leaves Load.
                if (stream == null) { Warn($"embedded resource {resource} missing"); return new T(); }
                using (var reader = new StreamReader(stream))
                {
                    var result = JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
                    return result != null ? result : new T();
                }
            }
        }

        /// <summary>
        /// Uses the same prefix as CatalogCheck, so both kinds of catalog messages group together
        /// in the log.
        /// </summary>
        static void Warn(string message) => Plugin.Log.LogWarning("[Catalog] " + message);
    }
}

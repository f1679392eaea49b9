/*
 * Checks the loaded catalog against the running game's prefab registries and logs each mismatch.
 * LogProblems pulls problems lazily from FindProblems over ForgeCatalog.Current, warns about each
 * one and then logs the total. FindProblems needs a loaded world, meaning both ZNetScene and
 * ObjectDB instances exist; without one it yields a single notice and stops. In a world it checks
 * that each catalog creature's prefab exists and drops its trophy, then reports every trophy item
 * in ObjectDB that no creature names and that is not listed as unused.
 */
using System.Collections.Generic;
using System.Linq;
using ForgeOfEnchantment.Core;
using ForgeOfEnchantment.Core.Catalogs;
using ItemDrop = global::ItemDrop;

namespace ForgeOfEnchantment.Integration
{
    /// <summary>Confronts the catalog with the running game: does each creature
    /// drop its trophy, and does every world trophy belong to a creature?</summary>
    public static class CatalogCheck
    {
        public static void LogProblems()
        {
            var found = 0;
            // The count includes the "not in a world" notice, so outside a world the summary
            // reports 1 problem.
            foreach (var problem in FindProblems(ForgeCatalog.Current))
            {
                Plugin.Log.LogWarning("[Catalog] " + problem);
                found++;
            }
            Plugin.Log.LogInfo($"[Catalog] check against the running game: {found} problem(s).");
        }

        public static IEnumerable<string> FindProblems(ForgeCatalog catalog)
        {
            if (ZNetScene.instance == null || ObjectDB.instance == null)
            {
                yield return "not in a world: game prefabs not checked";
                yield break;
            }

            foreach (var creature in catalog.Creatures.Values)
            {
                var prefab = ZNetScene.instance.GetPrefab(creature.Prefab);
                if (prefab == null)
                {
                    yield return $"{creature.Prefab}: no such prefab";
                    continue;
                }

                var drops = prefab.GetComponent<CharacterDrop>();
                // Drops are matched by prefab name against the trophy name; a prefab without a
                // CharacterDrop component counts as not dropping it.
                var dropsTrophy = drops != null && drops.m_drops.Any(
                    d => d.m_prefab != null && d.m_prefab.name == creature.Trophy);
                if (!dropsTrophy) yield return $"{creature.Prefab}: does not drop {creature.Trophy}";
            }

            // Trophy names claimed by any creature; combined with the unused list, this decides
            // which world trophies need no report.
            var covered = new HashSet<string>(catalog.Creatures.Values.Select(c => c.Trophy));
            foreach (var item in ObjectDB.instance.m_items)
            {
                if (!ItemTraits.IsAnyTrophy(item)) continue;
                var name = item.name;
                if (covered.Contains(name) || catalog.IsUnusedTrophy(name)) continue;
                yield return $"{name}: trophy without a creature (its rarity will use the biome where it drops)";
            }
        }
    }
}

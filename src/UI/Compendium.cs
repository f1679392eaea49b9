/*
 * Builds the Raven tutorials and journal pages that explain the forge, and the data for an effects
 * table that shows which gear each effect can appear on. Teach shows a topic's tutorial to the
 * local player, and Pages then turns every topic the player has already seen into a titled page
 * whose text comes from the current catalog, rules and the player's trophies. EffectTable groups
 * active catalog effects by their shown name and by category, and marks the gear kinds that
 * GearKinds collects from ObjectDB. Order and Hugin are fixed once, when the class is first used,
 * from ForgeBalance.SynergiesEnabled. Gear columns exist only once ObjectDB is loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ForgeOfEnchantment.Balance;
using ForgeOfEnchantment.Core;
using ForgeOfEnchantment.Core.Catalogs;
using ForgeOfEnchantment.Integration;
using ForgeOfEnchantment.Style;
using UnityEngine;

namespace ForgeOfEnchantment.UI
{
    // "What is what" as real Valheim guidance: Raven dialogue with its own
    // topics, shown the first time a feature exists. After dismissal the
    // dialogue sits in the Hugin & Muninn journal, which is why this text
    // appears there too.
    public static class Compendium
    {
        /// <summary>
        /// Each member's name, lowercased by Key, forms its tutorial, raven and codex localisation
        /// keys, so renaming a member changes those strings.
        /// </summary>
        public enum Topic
        {
            Trophies,
            Forge,
            Effects,
            HuntGroups,
            Scars,
            Stands,
            Synergies,
        }

        /// <summary>
        /// Copies the given topics and appends Synergies last, but only while synergies are
        /// enabled.
        /// </summary>
        private static Topic[] WithSynergies(params Topic[] topics)
        {
            var list = new List<Topic>(topics);
            if (ForgeBalance.SynergiesEnabled) list.Add(Topic.Synergies);
            return list.ToArray();
        }

        /// <summary>
        /// Sets the journal page order and the titles IsOwnPage accepts. It is read once at type
        /// initialisation, so a later change to SynergiesEnabled does not alter it.
        /// </summary>
        public static readonly Topic[] Order = WithSynergies(
            Topic.Trophies, Topic.Forge, Topic.Effects, Topic.HuntGroups, Topic.Scars, Topic.Stands);

        /// <summary>
        /// The same list without Effects, whose tutorial name is the forge's (see Unlocker).
        /// </summary>
        public static readonly Topic[] Hugin = WithSynergies(
            Topic.Trophies, Topic.Forge, Topic.HuntGroups, Topic.Scars, Topic.Stands);

        // Gear kinds in a fixed order: weapons first, skill by skill, then
        // armour and the rest by slot.
        private sealed class GearKind
        {
            public string Label;
            public string IconPrefab;
            /// <summary>
            /// Every pool item of this kind. Row compares how many of them fit an effect with this
            /// count to decide between a plain mark and a qualified one.
            /// </summary>
            public readonly List<PoolItem> Items = new();
        }

        /// <summary>
        /// Keeps ObjectDB items that are socketable, have a recipe and have a pool entry. Weapons
        /// are bucketed by skill type and everything else by slot, and the buckets come out in a
        /// stable order.
        /// </summary>
        private static List<GearKind> GearKinds()
        {
            Dictionary<string, GearKind> weapons = new();
            Dictionary<ItemSlot, GearKind> slots = new();
            // Without ObjectDB there are no items to sort, so the table gets no gear columns.
            if (ObjectDB.instance == null) return new List<GearKind>();

            foreach (GameObject prefab in ObjectDB.instance.m_items)
            {
                ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
                ItemDrop.ItemData data = drop != null ? drop.m_itemData : null;
                if (data == null || !SocketRules.IsSocketable(data)) continue;
                // Items with no recipe are skipped, so only craftable gear counts.
                if (ObjectDB.instance.GetRecipe(data) == null) continue;

                PoolItem item = ItemTraits.ForPool(data);
                // With synergies on, capes are not a kind of their own; CapeNote mentions them as
                // a sentence instead.
                if (item == null || (ForgeBalance.SynergiesEnabled && item.Slot == ItemSlot.Cape)) continue;

                GearKind kind;
                if (item.Slot == ItemSlot.Weapon)
                {
                    // A weapon with no skill type cannot be grouped by skill, so it is left out.
                    if (data.m_shared.m_skillType == Skills.SkillType.None) continue;
                    string skill = data.m_shared.m_skillType.ToString();
                    // The first prefab seen for a skill supplies the icon until WeaponKinds
                    // overrides it. For example, skill Swords gets the label key "$skill_swords".
                    if (!weapons.TryGetValue(skill, out kind))
                        weapons[skill] = kind = new GearKind { Label = TextStyle.L("$skill_" + skill.ToLowerInvariant()), IconPrefab = prefab.name };
                }
                else if (!slots.TryGetValue(item.Slot, out kind))
                {
                    // For example, ItemSlot.Helmet gets the label key "$foe_slot_helmet". The
                    // first prefab found in the slot is the fallback icon.
                    slots[item.Slot] = kind = new GearKind { Label = TextStyle.L("$foe_slot_" + item.Slot.ToString().ToLowerInvariant()), IconPrefab = prefab.name };
                }
                kind.Items.Add(item);
            }

            // Weapons first, but in a fixed order instead of the order the
            // items happen to come in: melee before ranged before magic, so
            // columns and rows never jump around between rebuilds.
            List<GearKind> ordered = new();
            // Skills listed in WeaponKinds come first, in the list's order. Each placed skill is
            // removed from the map, so AddRange then appends only the skills the list does not
            // name.
            foreach (KeyValuePair<string, string> entry in WeaponKinds)
            {
                if (!weapons.TryGetValue(entry.Key, out GearKind kind)) continue;
                kind.IconPrefab = entry.Value;
                ordered.Add(kind);
                weapons.Remove(entry.Key);
            }
            ordered.AddRange(weapons.Values);
            // Slot kinds follow in ItemSlot declaration order. A SlotIcons entry replaces the
            // icon, and unlisted slots keep their first prefab.
            foreach (ItemSlot slot in (ItemSlot[])Enum.GetValues(typeof(ItemSlot)))
            {
                if (!slots.TryGetValue(slot, out GearKind kind)) continue;
                if (SlotIcons.TryGetValue(slot, out string icon)) kind.IconPrefab = icon;
                ordered.Add(kind);
            }
            return ordered;
        }

        /// <summary>
        /// One line of the effects table. Name, description, MinRarity and Home all come from the
        /// first catalog row of the name.
        /// </summary>
        public sealed class EffectRow
        {
            public string Name;
            public string Value;
            public string Description;
            public int MinRarity;
            public List<GearMark> Gear;
            public HuntGroup? Home;
        }

        /// <summary>
        /// One gear cell. Kind and IconPrefab identify the column, and Tooltip may add a qualifier
        /// saying which items of the kind are meant.
        /// </summary>
        public sealed class GearMark
        {
            public string Kind;
            public string IconPrefab;
            public string Tooltip;
        }

        // One line per effect name, with the kinds of gear it can end up on.
        // Catalog rows that share a name are one line.
        public static List<KeyValuePair<string, List<EffectRow>>> EffectTable()
        {
            // Groups active effects by their displayed label, so catalog rows that show the same
            // name become one group. Each group keeps catalog order, and row[0] is its first
            // entry.
            List<List<EffectDefinition>> groups = ForgeCatalog.Current.Effects
                .Where(ForgeRules.IsActive)
                .GroupBy(effect => EffectNames.Label(new EffectPick(effect.Id)))
                .Select(group => group.ToList()).ToList();
            List<GearKind> kinds = GearKinds();

            List<KeyValuePair<string, List<EffectRow>>> result = new();
            // Sections follow EffectCategory declaration order, and a group's category is its
            // first row's. A category with no rows gets no section. The title key is, for example,
            // "$foe_codex_category_" plus the lowercased category name.
            foreach (EffectCategory category in (EffectCategory[])Enum.GetValues(typeof(EffectCategory)))
            {
                List<EffectRow> rows = groups
                    .Where(row => row[0].Category == category)
                    .Select(row => Row(row, kinds)).ToList();
                if (rows.Count > 0) result.Add(
                    new KeyValuePair<string, List<EffectRow>>(TextStyle.L("$foe_codex_category_" + category.ToString().ToLowerInvariant()), rows));
            }
            return result;
        }

        // Every kind the table has at least one column for, in its order, so
        // the screen can draw a header that covers the whole table width.
        public static List<GearMark> AllGear() => GearKinds().Select(
            kind => new GearMark { Kind = kind.Label, IconPrefab = kind.IconPrefab, Tooltip = kind.Label }).ToList();

        /// <summary>
        /// Titles for the gear, effect and best-value columns, in that order.
        /// </summary>
        public static string[] TableHeaders() => new[]
        {
            TextStyle.L("$foe_codex_col_gear"),
            TextStyle.L("$foe_codex_col_effect"),
            TextStyle.L("$foe_codex_col_best"),
        };

        // The cape is gone as a kind in its own right, but its extra slot still
        // needs saying once - it belongs to the table as a sentence, not as a
        // column of its own.
        public static string CapeNote() => ForgeBalance.SynergiesEnabled
            ? TextStyle.L("$foe_slot_cape") + ": " + TextStyle.L("$foe_codex_effects_cape") : null;

        /// <summary>
        /// Builds one table line from every catalog row sharing a name, checked against every gear
        /// kind in order.
        /// </summary>
        private static EffectRow Row(List<EffectDefinition> sameName, List<GearKind> kinds)
        {
            EffectDefinition effect = sameName[0];
            // The numbers are the same on every piece, so one line covers them
            // all.
            List<string> values = sameName.Select(row => SocketText.TopText(new EffectPick(row.Id)))
                .Where(value => value.Length > 0).ToList();

            // Several catalog rows can bear one name: list a gear kind once,
            // if any of them fits it.
            List<GearMark> gear = new();
            foreach (GearKind kind in kinds)
            {
                // Counts the items of this kind that at least one of the rows fits. Each item is
                // checked at RarityRoll.Highest.
                int fit = kind.Items.Count(item => sameName.Any(row => EffectPool.Fits(row, item, RarityRoll.Highest)));
                // If no item fits, the kind gets no mark in this row.
                if (fit == 0) continue;

                string name = kind.Label;
                // Only some items fit, so the tooltip says which. "Only" traits win over damage
                // needs, and if neither is present the generic "some" text is used.
                if (fit < kind.Items.Count)
                {
                    // The restrictions are the catalog's own, so the hover text
                    // cannot drift away from what the roll actually does.
                    List<string> needs = sameName.SelectMany(row => row.Restrictions.Values.SelectMany(trait => trait)).Distinct().ToList();
                    // Needs are gathered from every row of the name and every restriction list,
                    // not only from the rows that fit this kind. A need such as has_damage:X
                    // becomes the key "$foe_codex_needs_has_damage_X".
                    List<string> props = needs
                        .Where(need => need.StartsWith("has_damage:", StringComparison.Ordinal))
                        .Select(need => TextStyle.L("$foe_codex_needs_" + need.Replace(':', '_')))
                        .ToList();
                    List<string> only = needs.Where(trait => OnlyTraits.Contains(trait))
                        .Select(need => TextStyle.L("$foe_codex_needs_" + need)).ToList();
                    string how = only.Count > 0 ? TextStyle.L("$foe_codex_only", string.Join(", ", only))
                        : props.Count > 0 ? TextStyle.L("$foe_codex_with", string.Join(", ", props))
                        : TextStyle.L("$foe_codex_some");
                    // For example, a tooltip might read "Axes (only …)", while Kind stays the bare
                    // label so the mark still matches its column.
                    name += " (" + how + ")";
                }
                gear.Add(new GearMark { Kind = kind.Label, IconPrefab = kind.IconPrefab, Tooltip = name });
            }
            // Value joins the non-empty top texts of all rows with " / ". Two rows showing +5 and
            // +8 would read "+5 / +8".
            return new EffectRow
            {
                Name = EffectNames.Label(new EffectPick(effect.Id)),
                Value = string.Join(" / ", values),
                Description = TextStyle.L("$foe_effect_desc_" + effect.Id),
                MinRarity = effect.MinRarity,
                Gear = gear,
                Home = effect.Home,
            };
        }

        /// <summary>
        /// Returns a localised "from rarity" line naming the coloured rarity.
        /// </summary>
        public static string FromRarity(int rarity) => TextStyle.L("$foe_codex_from_rarity", TextStyle.L(RarityStyle.ColoredName(rarity)));

        /// <summary>
        /// One entry for each rarity from Lowest to Highest, inclusive. It gives the span of
        /// ValueMath.Min and Top on a base of 100, rounded to whole numbers, so a Min of 40 and a
        /// Top of 60 would read "40–60 %".
        /// </summary>
        public static List<KeyValuePair<int, string>> RaritySpans()
        {
            List<KeyValuePair<int, string>> spans = new List<KeyValuePair<int, string>>();
            for (int rarity = RarityRoll.Lowest; rarity <= RarityRoll.Highest; rarity++)
                spans.Add(new KeyValuePair<int, string>(rarity,
                    ValueMath.Min(100d, rarity).ToString("0") + "–" + ValueMath.Top(100d, rarity).ToString("0") + " %"));
            return spans;
        }

        /// <summary>
        /// The intro and stage numbers come first, then one heading per HuntGroup in enum order.
        /// Each heading lists base creatures only (VariantOf is null), sorted by biome and then by
        /// shown name.
        /// </summary>
        private static string HuntGroupsPage(Player player, bool showAllCreatures)
        {
            ForgeCatalog catalog = ForgeCatalog.Current;
            // Hides creatures whose trophy the player lacks, unless showAllCreatures is set.
            HashSet<string> known = new HashSet<string>(player.GetTrophies());
            StringBuilder text = new StringBuilder(TextStyle.L("$foe_codex_huntgroups_intro"));
            text.Append("\n\n").Append(HuntGroupStagesText());
            foreach (HuntGroup group in (HuntGroup[])Enum.GetValues(typeof(HuntGroup)))
            {
                text.Append("\n\n").Append(TextStyle.Colored(
                    HuntGroupStyle.ColorHex(group), TextStyle.L(HuntGroupStyle.NameKey(group))));

                List<string> names = catalog.Creatures.Values
                    .Where(creature => creature.VariantOf == null && creature.HuntGroup == group
                        && (showAllCreatures || known.Contains(creature.Trophy)))
                    .OrderBy(creature => creature.Biome).ThenBy(creature => CreatureName(creature))
                    .Select(CreatureName).ToList();
                // A group's heading is always written, but its creature line appears only when at
                // least one creature qualifies.
                if (names.Count > 0)
                    text.Append('\n').Append(TextStyle.L("$foe_codex_creatures", string.Join(", ", names)));
            }
            text.Append("\n\n").Append(TextStyle.L("$foe_codex_huntgroups_color"));
            return text.ToString();
        }

        // The page quotes the rules' own numbers, so it cannot drift away
        // from the balance.
        private static string HuntGroupStagesText()
        {
            IForgeRules rules = ForgeRules.Current;
            // Each stage value becomes a signed percent, so 0.1 and 0.2 read "+10 % / +20 %".
            string stages = string.Join(" / ", rules.HuntGroupStageValues.Select(value => "+" + Percent(value)));
            string breadth = Percent(rules.HuntGroupBreadth);
            return TextStyle.L("$foe_codex_huntgroups_stages", stages, breadth, Percent(rules.TrophyDropFloor));
        }

        /// <summary>
        /// Converts a fraction to whole percent, so 0.15 gives "15 %". Mathf.RoundToInt rounds an
        /// exact half to the even integer.
        /// </summary>
        private static string Percent(float value) => Mathf.RoundToInt(value * 100f) + " %";

        /// <summary>
        /// Prefers the game's localised creature name. It falls back to the catalog name when the
        /// scene, prefab or Character component is missing.
        /// </summary>
        private static string CreatureName(CreatureDefinition creature)
        {
            GameObject prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(creature.Prefab) : null;
            Character character = prefab != null ? prefab.GetComponent<Character>() : null;
            return character != null ? TextStyle.L(character.m_name) : creature.Name;
        }

        /// <summary>
        /// The rarities are joined with "  ·  ", and the boss sentence is appended only while
        /// synergies are enabled.
        /// </summary>
        private static string TrophiesPage()
        {
            List<string> rarities = new List<string>();
            for (int rarity = RarityRoll.Lowest; rarity <= RarityRoll.Highest; rarity++) rarities.Add(TextStyle.L(RarityStyle.ColoredName(rarity)));

            return TextStyle.L("$foe_codex_trophies_intro") + "\n\n" +
                   TextStyle.Heading("$foe_codex_rarities") + string.Join("  ·  ", rarities) + "\n\n" +
                   TextStyle.L("$foe_codex_trophies_body") + (ForgeBalance.SynergiesEnabled ? " " + TextStyle.L("$foe_codex_trophies_bosses") : "");
        }

        /// <summary>
        /// Lists only stands whose trophy the player owns, in catalog order.
        /// ForgeConfig.StandsPerPlayer chooses which intro text is used.
        /// </summary>
        private static string StandsPage(Player player)
        {
            HashSet<string> known = new HashSet<string>(player.GetTrophies());
            List<string> stands = new List<string>();
            foreach (ForgeStandDefinition stand in ForgeCatalog.Current.Stands)
                if (known.Contains(stand.Trophy))
                    stands.Add(TextStyle.Colored(TextStyle.Yellow, TextStyle.L(ItemPrefabs.SharedName(stand.Trophy))) + "\n" +
                               TextStyle.L(ForgeStands.LeverText(stand.Lever)));

            StringBuilder text = new StringBuilder(TextStyle.L(ForgeConfig.StandsPerPlayer ? "$foe_codex_stands_intro_player" : "$foe_codex_stands_intro"));
            if (stands.Count > 0) text.Append("\n\n").Append(string.Join("\n\n", stands));
            return text.ToString();
        }

        /// <summary>
        /// After the counting rules, it describes each synergy whose boss trophy the player owns,
        /// in catalog order.
        /// </summary>
        private static string SynergiesPage(Player player)
        {
            HashSet<string> known = new HashSet<string>(player.GetTrophies());
            StringBuilder text = new StringBuilder(TextStyle.L("$foe_codex_synergies_intro"));
            text.Append("\n\n").Append(TextStyle.Heading("$foe_codex_synergies_counting")).Append(TextStyle.L("$foe_codex_synergies_counting_body"));
            foreach (SynergyDefinition synergy in ForgeCatalog.Current.Synergies)
            {
                if (!known.Contains(synergy.BossTrophy)) continue;
                text.Append("\n\n").Append(SynergyText.Name(synergy))
                    .Append('\n').Append(TextStyle.L("$foe_codex_synergies_trophy", TextStyle.L(ItemPrefabs.SharedName(synergy.BossTrophy))))
                    .Append('\n').Append(SynergyText.Gift(synergy, true))
                    .Append('\n').Append(TextStyle.L("$foe_codex_synergies_needs", SynergyText.Recipe(synergy, null)));
            }
            return text.ToString();
        }

        /// <summary>
        /// Scars, and any topic without its own case, fall through to the scars text.
        /// </summary>
        private static string Body(Topic topic, Player player, bool showAllCreatures)
        {
            switch (topic)
            {
                case Topic.Trophies: return TrophiesPage();
                case Topic.Forge: return TextStyle.L("$foe_codex_forge_body");
                case Topic.Effects: return EffectsPage();
                case Topic.HuntGroups: return HuntGroupsPage(player, showAllCreatures);
                case Topic.Stands: return StandsPage(player);
                case Topic.Synergies: return SynergiesPage(player);
                default: return TextStyle.L("$foe_codex_scars_body");
            }
        }

        /// <summary>
        /// Each call adds another handler to ForgeStand.FirstLookedAt.
        /// </summary>
        public static void Register()
        {
            ForgeStand.FirstLookedAt += () => Teach(Topic.Stands);
        }

        /// <summary>
        /// Does nothing until both the local player and Tutorial exist. The tutorial shown is named
        /// by TutorialName, so Effects shows the forge's tutorial.
        /// </summary>
        public static void Teach(Topic topic)
        {
            Player player = Player.m_localPlayer;
            if (player == null || Tutorial.instance == null) return;
            player.ShowTutorial(TutorialName(topic), false);
        }

        // The effects page unlocks together with the forge.
        private static Topic Unlocker(Topic topic) => topic == Topic.Effects ? Topic.Forge : topic;

        /// <summary>
        /// For example, Effects gives "foe_tut_forge" and Stands gives "foe_tut_stands". RavenTopic
        /// and RavenText below use the topic's own key instead.
        /// </summary>
        public static string TutorialName(Topic topic) => "foe_tut_" + Key(Unlocker(topic));
        public static string RavenTopic(Topic topic) => "$foe_tut_" + Key(topic) + "_topic";
        public static string RavenText(Topic topic) => "$foe_tut_" + Key(topic);

        private static string Key(Topic topic) => topic.ToString().ToLowerInvariant();

        // The journal page for a topic, but only once the player has had it
        // from the raven - the same rule the Hugin & Muninn page follows.
        public static List<KeyValuePair<string, string>> Pages(Player player, bool showAllCreatures)
        {
            // Returns an empty list for a null player. Because of Unlocker, the Effects page
            // appears as soon as the forge tutorial has been seen.
            List<KeyValuePair<string, string>> pages = new List<KeyValuePair<string, string>>();
            if (player == null) return pages;
            foreach (Topic topic in Order)
            {
                if (!player.HaveSeenTutorial(TutorialName(topic))) continue;
                // The title is the localised "$foe_codex_" key. IsOwnPage and IsEffectsPage
                // compare against the same strings, so titles must stay distinct.
                pages.Add(new KeyValuePair<string, string>(TextStyle.L("$foe_codex_" + Key(topic)), Body(topic, player, showAllCreatures)));
            }
            return pages;
        }

        // Icon prefab per weapon skill, melee before ranged before magic.
        private static readonly KeyValuePair<string, string>[] WeaponKinds =
        {
            new KeyValuePair<string, string>("Swords", "SwordBronze"),
            new KeyValuePair<string, string>("Knives", "KnifeFlint"),
            new KeyValuePair<string, string>("Clubs", "MaceBronze"),
            new KeyValuePair<string, string>("Axes", "AxeBronze"),
            new KeyValuePair<string, string>("Polearms", "AtgeirBronze"),
            new KeyValuePair<string, string>("Spears", "SpearBronze"),
            new KeyValuePair<string, string>("Pickaxes", "PickaxeAntler"),
            new KeyValuePair<string, string>("Unarmed", "FistFenrirClaw"),
            new KeyValuePair<string, string>("Bows", "Bow"),
            new KeyValuePair<string, string>("Crossbows", "CrossbowArbalest"),
            new KeyValuePair<string, string>("ElementalMagic", "StaffFireball"),
            new KeyValuePair<string, string>("BloodMagic", "StaffSkeleton"),
        };

        /// <summary>
        /// Icons that replace the first prefab found in a slot. Slots missing here keep that first
        /// prefab.
        /// </summary>
        private static readonly Dictionary<ItemSlot, string> SlotIcons = new()
        {
            { ItemSlot.Shield, "ShieldWood" },
            { ItemSlot.Cape, "CapeDeerHide" },
            { ItemSlot.Helmet, "HelmetIron" },
            { ItemSlot.Chest, "ArmorIronChest" },
            { ItemSlot.Legs, "ArmorIronLegs" },
            { ItemSlot.Utility, "BeltStrength" },
            { ItemSlot.Trinket, "TrinketBronzeHealth" },
            { ItemSlot.Tool, "Hammer" },
        };

        // Traits that limit an effect to the items bearing them; the hover
        // text names them as "only".
        private static readonly HashSet<string> OnlyTraits = new HashSet<string> { "harpoon", "breaks_away", "repairs", "one_handed_axe", "slows" };

        /// <summary>
        /// The values text names the highest rarity in its colour.
        /// </summary>
        private static string EffectsPage() => TextStyle.L("$foe_codex_effects_intro") + "\n\n" +
                   TextStyle.Heading("$foe_codex_effects_values") +
                   TextStyle.L("$foe_codex_effects_values_body", TextStyle.L(RarityStyle.ColoredName(RarityRoll.Highest)))
                   + " " + TextStyle.L("$foe_codex_effects_values_note");

        /// <summary>
        /// Matches the localised title that Pages gives the Effects page.
        /// </summary>
        public static bool IsEffectsPage(string topic) => topic == TextStyle.L("$foe_codex_effects");

        /// <summary>
        /// Only topics in Order are recognised, so with synergies disabled a Synergies title
        /// returns false.
        /// </summary>
        public static bool IsOwnPage(string topic)
        {
            foreach (Topic known in Order) if (topic == TextStyle.L("$foe_codex_" + Key(known))) return true;
            return false;
        }
    }
}

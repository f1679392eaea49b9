using System;
using BepInEx.Configuration;
using M2Core.Config;
using UnityEngine;
using ForgeOfEnchantment.Core;
using ForgeOfEnchantment.Core.Catalogs;

namespace ForgeOfEnchantment.Integration
{
    /// <summary>The configurable odds, translated into Core's per-listing chances.</summary>
    public static class ForgeConfig
    {
        /// <summary>
        /// Always three socket entries. OddsFor clamps every socket number into them.
        /// </summary>
        private static ConfigEntry<float>[] _success;
        // The last listing's value also fills every later socket.
        private static readonly float[] DefaultSuccess = { 0.65f };

        private static ConfigEntry<float> _mergeSuccess;
        private static ConfigEntry<float> _mergeSuccessPerScar;
        private static ConfigEntry<float> _effectStrength;

        /// <summary>
        /// Every getter reads the live entry. Before Bind, the entries are null and the getters
        /// throw.
        /// </summary>
        public static bool ShowAllHuntGroupCreatures { get { return _showAllHuntGroupCreatures.Value; } }

        public static float EffectStrength { get { return _effectStrength.Value; } }

        public static int BaseReels { get { return _baseReels.Value; } }

        public static int ReelsPerStand { get { return _reelsPerStand.Value; } }

        /// <summary>The share of a socket's break chance a mounted stand turns into a fail.</summary>
        public static float SocketFailBand { get { return _socketFailBand.Value; } }

        /// <summary>The share of a merge's break chance a mounted stand turns into a fail.</summary>
        public static float MergeFailBand { get { return _mergeFailBand.Value; } }

        /// <summary>The chance a successful merge leaves no scar.</summary>
        public static float ScarlessMergeChance { get { return _scarlessMergeChance.Value; } }

        /// <summary>On: mounted trophies improve the forge only for the player who mounted them.</summary>
        public static bool StandsPerPlayer { get { return _standsPerPlayer.Value; } }

        /// <summary>The share of offered effects drawn from the trophy's hunt group.</summary>
        public static float HomeShare { get { return _homeShare.Value; } }

        /// <summary>The hunt groups' stage bonuses, in stage order.</summary>
        public static float[] HuntGroupStageValues
        {
            get
            {
                // A fresh array on each call, so callers may keep or change it.
                float[] values = new float[_huntGroupStage.Length];
                for (int i = 0; i < values.Length; i++)
                    values[i] = _huntGroupStage[i].Value;
                return values;
            }
        }

        public static float HuntGroupBreadth { get { return _huntGroupBreadth.Value; } }

        public static float TrophyDropFloor { get { return _trophyDropFloor.Value; } }

        private static ConfigEntry<bool> _showAllHuntGroupCreatures;

        // Hunt group drop bonus: three stages, plus the breadth per other group with a stage.
        private static ConfigEntry<float>[] _huntGroupStage;
        private static ConfigEntry<float> _huntGroupBreadth;

        /// <summary>Raised when a setting that changes effect values is edited.</summary>
        public static event Action EffectsChanged;

        /// <summary>
        /// Must run before any getter, Rarity, MergeOdds or OddsFor is used.
        /// </summary>
        public static void Bind(ConfigFile config, IConfigSyncSink sync)
        {
            OrderedConfig ordered = new OrderedConfig(config, sync);

            _effectStrength = ordered.Bind("Effects", "Effect strength", 1f,
                "Multiplies every trophy effect. 1 = as balanced; 2 = twice as strong, 0.5 = half. Applies to all items at once.",
                true, new AcceptableValueRange<float>(0f, 10f));
            // Only effect strength, the hunt group stages and the breadth raise EffectsChanged.
            // Other edits count wherever their value is next read.
            _effectStrength.SettingChanged += (_, __) => EffectsChanged?.Invoke();
            _homeShare = ordered.Bind("Effects", "Home group share", 0.55f,
                "Share of the offered effects that come from the effects the trophy's hunt group favors (when the item has any). The rest come from all others alike.",
                true, new AcceptableValueRange<float>(0f, 1f));

            BindRarity(ordered);
            BindStands(ordered);
            BindHuntGroups(ordered);

            _showAllHuntGroupCreatures = ordered.Bind("Compendium", "Show all hunt group creatures", false,
                "The compendium's hunt group page lists every creature of each group. Off: only creatures whose trophy you have owned, the others are counted (no spoilers).",
                true, null);

            AcceptableValueRange<float> percent = new AcceptableValueRange<float>(0f, 1f);
            // Fixed at three listings. Sockets past the third reuse the third, and with one
            // default Pick gives all three 0.65.
            _success = new ConfigEntry<float>[3];
            for (int i = 0; i < 3; i++)
            {
                int index = i + 1;
                // 1-based for the setting names, so they run from Socket 1 to Socket 3.
                _success[i] = ordered.Bind("Socket odds", "Socket " + index + " success chance", Pick(DefaultSuccess, i),
                    "Chance that opening socket " + index + " succeeds. Anything else destroys the item with all its trophies (a forge stand turns part of that into a fail).",
                    true, percent);
            }
            _mergeSuccess = ordered.Bind("Merge odds", "Merge success chance", 0.65f,
                "Chance that merging succeeds when no trophy has a scar yet.", true, percent);
            // Counted per scar of the most scarred trophy. With the defaults, 2 scars give 0.65 -
            // 0.30 = 0.35, and from 3 scars on MergeOdds holds 0.2.
            _mergeSuccessPerScar = ordered.Bind("Merge odds", "Success loss per scar", 0.15f,
                "Taken off the success chance for every scar of the most scarred trophy, down to the floor in ForgeBalance.", true, percent);
        }

        // The forge stands: how many effects a trophy offers, the bands a stand turns into
        // fails, the scarless merge, and whether mounted trophies count per player.
        private static void BindStands(OrderedConfig ordered)
        {
            _standsPerPlayer = ordered.Bind("Forge stands", "Progress per player", false,
                "Off: a mounted trophy improves the forge for everyone in the world. On: every player improves the forge for themselves alone, with their own trophies; the progress belongs to the character and goes with it into other worlds. A trophy always counts for the world and for the one who mounted it, so switching loses nothing they mounted themselves.",
                true, null);
            // Base reels range from 1 to 3, and each stand adds 0 to 2.
            _baseReels = ordered.Bind("Forge stands", "Base reels", 1,
                "How many different effects a trophy offers when it is set, before any forge stand; the player picks one. 1 = no choice, the effect is set at once.", true, new AcceptableValueRange<int>(1, ForgeStandMath.MaxReels));
            _reelsPerStand = ordered.Bind("Forge stands", "Reels per stand", 1,
                "Effects to choose from that each mounted reel stand adds (three at most in all).", true, new AcceptableValueRange<int>(0, 2));
            // A band is a share of the break chance. With 0.65 success the break chance is 0.35,
            // and a 0.1 band turns 0.035 of it into a fail.
            AcceptableValueRange<float> band = new AcceptableValueRange<float>(0f, 1f);
            _socketFailBand = ordered.Bind("Forge stands", "Socket fail band", 0.1f,
                "With its stand mounted: this much of the chance to break an item when opening a socket becomes a fail instead (the item stays, the cost is gone).", true, band);
            _mergeFailBand = ordered.Bind("Forge stands", "Merge fail band", 0.1f,
                "With its stand mounted: this much of the chance to break both items when merging becomes a fail instead (both stay, no scar, the cost is gone).", true, band);
            _scarlessMergeChance = ordered.Bind("Forge stands", "Scarless merge chance", 0.25f,
                "With its stand mounted: chance that a successful merge leaves no scar on any of its trophies (one roll for all).", true, band);
        }

        // Each stage makes a group's own trophies drop more often (stage I +15 %, stage II
        // +30 %, III +50 %), the breadth adds another step for each other group with a stage.
        private static void BindHuntGroups(OrderedConfig ordered)
        {
            float[] defaultStages = { 0.15f, 0.3f, 0.5f };
            string[] romanNumerals = { "I", "II", "III" };
            AcceptableValueRange<float> bonus = new AcceptableValueRange<float>(0f, 5f);
            _huntGroupStage = new ConfigEntry<float>[defaultStages.Length];
            for (int i = 0; i < defaultStages.Length; i++)
            {
                _huntGroupStage[i] = ordered.Bind("Hunt groups", "Stage " + romanNumerals[i] + " drop bonus", defaultStages[i],
                    "How much more often the trophies of a hunt group drop while it is at stage " + romanNumerals[i] + " (0.15 = 15 % more often). A group's stage comes from the distinct trophies of that group in the equipped gear.", true, bonus);
                _huntGroupStage[i].SettingChanged += (_, __) => EffectsChanged?.Invoke();
            }
            // For example, with three groups at a stage, each group gets its stage bonus plus 2 ×
            // 0.03 = 0.06.
            _huntGroupBreadth = ordered.Bind("Hunt groups", "Breadth bonus", 0.03f,
                "Added to the drop bonus of every hunt group with a stage, for each other group that has a stage too.", true, new AcceptableValueRange<float>(0f, 1f));
            _huntGroupBreadth.SettingChanged += (_, __) => EffectsChanged?.Invoke();
            // With a 0.3 floor, a trophy at 5 % drops at least 30 % of the time, and one at 50 %
            // keeps its 50 %.
            _trophyDropFloor = ordered.Bind("Trophy drops", "Drop chance floor", 0.3f,
                "No trophy that takes part in the mod drops less often than this (0.3 = 30 %); higher chances stay as they are. A hunt group bonus raises the chance on top. Vanilla's own roll stays untouched: a trophy it did not drop gets a second roll.", true, new AcceptableValueRange<float>(0f, 1f));
        }

        // The rarities: the start tier in the Deep North, one tier-up chance per loot class,
        // and the star shifts and bonus.
        private static ConfigEntry<float> _baseTierDeepNorth;

        /// <summary>
        /// Indexed by (int)LootClass.
        /// </summary>
        private static ConfigEntry<float>[] _tierUpChance;

        private static ConfigEntry<int> _starShiftOne;

        private static ConfigEntry<int> _starShiftTwo;

        private static ConfigEntry<float> _starTierUpBonus;

        private static ConfigEntry<int> _baseReels;
        private static ConfigEntry<int> _reelsPerStand;
        private static ConfigEntry<float> _socketFailBand;
        private static ConfigEntry<float> _mergeFailBand;
        private static ConfigEntry<float> _scarlessMergeChance;
        private static ConfigEntry<bool> _standsPerPlayer;
        private static ConfigEntry<float> _homeShare;
        private static ConfigEntry<float> _trophyDropFloor;

        /// <summary>
        /// One default per loot class, in enum order.
        /// </summary>
        private static readonly float[] DefaultTierUpChance = { 0.35f, 0.4f, 0.5f, 0.6f, 0.7f };

        /// <remarks>
        /// The base tier, one tier-up chance per loot class, the star shifts and the star bonus.
        /// </remarks>
        private static void BindRarity(OrderedConfig ordered)
        {
            // Ranges from 1 to 6. For example, 4.5 starts Deep North trophies at tier 4 with a 50
            // % chance of tier 5.
            _baseTierDeepNorth = ordered.Bind("Rarity", "Base tier Deep North", 4.5f,
                "Rarity a trophy starts at in the Deep North (1 = Normal ... 6 = Mythic). The Meadows start at Normal, the biomes between rise evenly; a fraction is the chance to start one tier higher.", true, new AcceptableValueRange<float>(RarityRoll.Lowest, RarityRoll.Highest));

            AcceptableValueRange<float> tierUp = new AcceptableValueRange<float>(0f, 0.95f);
            // Indexed by (int)lootClass, so the enum values must run 0 to n-1 with n at most five,
            // the length of DefaultTierUpChance. Otherwise Bind throws.
            LootClass[] lootClasses = (LootClass[])Enum.GetValues(typeof(LootClass));
            _tierUpChance = new ConfigEntry<float>[lootClasses.Length];
            foreach (LootClass lootClass in lootClasses)
                _tierUpChance[(int)lootClass] = ordered.Bind("Rarity", "Tier-up chance " + lootClass.ToString().ToLowerInvariant(),
                    DefaultTierUpChance[(int)lootClass], "Chance that a trophy of a " + lootClass.ToString().ToLowerInvariant() + " creature climbs one more rarity tier; rolled again after every step.", true, tierUp);

            // Chosen by star count. By default a one-star trophy starts 0 tiers up and a two-star
            // trophy 1 tier up.
            AcceptableValueRange<int> starShift = new AcceptableValueRange<int>(0, 5);
            _starShiftOne = ordered.Bind("Rarity", "Star tier shift 1 star", 0,
                "Tiers a one-star creature's trophy starts above the base tier.", true, starShift);
            _starShiftTwo = ordered.Bind("Rarity", "Star tier shift 2 stars", 1,
                "Tiers a two-star creature's trophy starts above the base tier.", true, starShift);
            _starTierUpBonus = ordered.Bind("Rarity", "Star tier-up bonus", 0.15f,
                string.Format("Added to the tier-up chance for a creature with at least one star (capped at {0:0.##}).", RarityRoll.MaxTierUpChance), true, tierUp);
        }

        /// <summary>The rarity roll's table from all rarity settings (a value edit reaches the next drop).</summary>
        public static RarityParameters Rarity()
        {
            // A new table on each call, so an edit reaches the next drop list but never one
            // already spawning.
            double[] tierUpChance = new double[_tierUpChance.Length];
            for (int i = 0; i < tierUpChance.Length; i++)
                tierUpChance[i] = _tierUpChance[i].Value;
            return new RarityParameters(_baseTierDeepNorth.Value, tierUpChance,
                _starShiftOne.Value, _starShiftTwo.Value, _starTierUpBonus.Value);
        }

        /// <summary>The merge odds, lowered per scar down to 0.2.</summary>
        public static SocketOdds MergeOdds(int scars) =>
            new SocketOdds(Mathf.Max(Balance.ForgeBalance.MergeMinSuccess, _mergeSuccess.Value - scars * _mergeSuccessPerScar.Value), 0f);

        /// <summary>The odds for the nth socket (1-based); sockets past the last listing use the last one.</summary>
        public static SocketOdds OddsFor(int socketIndex)
        {
            // For example, socket 0 or below reads socket 1, and socket 5 reads socket 3.
            int index = socketIndex - 1;
            if (index < 0)
                index = 0;
            if (index >= _success.Length)
                index = _success.Length - 1;
            return new SocketOdds(_success[index].Value, 0f);
        }

        // Beyond the defined count the last listing applies.
        private static float Pick(float[] defaults, int i)
        {
            return i < defaults.Length ? defaults[i] : defaults[defaults.Length - 1];
        }
    }
}

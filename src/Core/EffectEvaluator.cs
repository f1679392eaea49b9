namespace ForgeOfEnchantment.Core;

using ForgeOfEnchantment.Core.Catalogs;

/// <summary>
/// The standing from what is worn and held now.
/// </summary>
public static class EffectEvaluator {
    /// <summary>Effects that are not summed into the catalog totals.</summary>
    public const string DurabilityLoss = "durability";

    public const string RepairOverTime = "repair_time";

    public const string LevelExperience = "level_xp";

    /// <summary>
    /// What the equipped set adds up to: socket effects, the cape's synergy and the hunt-group track.
    /// </summary>
    public static void Evaluate(
        System.Collections.Generic.IEnumerable<ItemDrop.ItemData> equipped,
        HandItems hands,
        ForgeCatalog catalog,
        EffectState state) {

        // Sized to the catalog's effects, because Totals is indexed by each definition's Index.
        state.Reset(catalog.Effects.Count);

        // The main sum: every filled socket of every socketable item.
        foreach (ItemDrop.ItemData item in equipped) {
            if (!SocketRules.IsSocketable(item)) continue;
            SocketData sockets = ItemSockets.Read(item);
            foreach (TrophySocket socket in sockets.Filled) {
                state.Sockets.Add(socket);
                Add(catalog, item, socket, state);
            }

            // A cape's first trophy names the synergy.
            if (ItemTraits.Slot(item) == ItemSlot.Cape && sockets.Filled.Count > 0)
                state.Synergy = catalog.FindSynergyByBoss(sockets.Filled[0].TrophyPrefab);

            // Armour worn, not held, joins the hunt-group track.
            GearPlace? armor = GearPlaces.Armor(item);
            // Armour held in a hand is counted once, as held, by AddHand below.
            if (armor != null && !ReferenceEquals(item, hands.Main) && !ReferenceEquals(item, hands.Off))
                state.Gear.Pieces.Add(GearPlaces.Piece(item, sockets, armor.Value));
        }

        // The track takes the weapons in hand, held rather than worn.
        AddHand(state.Gear, hands.Main, GearPlace.MainHand);
        AddHand(state.Gear, hands.Off, GearPlace.OffHand);
        // Evaluated after both hands are added, so held weapons count.
        HuntGroups(catalog, state.Gear, state.HuntGroups);
        // A cape's synergy takes effect only when the hunt-group counts meet its recipe.
        // SynergyGift reads this flag.
        state.SynergyMet = state.Synergy != null && SynergyRules.IsMet(state.Synergy.Recipe, state.HuntGroups.Counts);
    }

    /// <summary>The hunt-group track taken from the slots: armour worn and weapons held, against the catalog's shared thresholds.</summary>
    public static void HuntGroups(ForgeCatalog catalog, HuntGroupGear gear, HuntGroupStanding into) {
        SynergyRules.Evaluate(gear, prefab => catalog.TryGetHuntGroup(prefab, out HuntGroup group) ? group : null,
            catalog.HuntGroupThresholds, ForgeRules.Current.HuntGroupStageValues, ForgeRules.Current.HuntGroupBreadth, into);
    }

    /// <summary>The same track, from the group counts a peer carried on the wire.</summary>
    public static void HuntGroupsFromCounts(ForgeCatalog catalog,
        System.Collections.Generic.IReadOnlyDictionary<HuntGroup, int> counts, HuntGroupStanding into) {
        SynergyRules.FromCounts(counts, catalog.HuntGroupThresholds, ForgeRules.Current.HuntGroupStageValues,
            ForgeRules.Current.HuntGroupBreadth, into);
    }

    /// <summary>A socketable item in hand counts toward the track; anything else takes no part.</summary>
    private static void AddHand(HuntGroupGear gear, ItemDrop.ItemData item, GearPlace hand) {
        if (SocketRules.IsSocketable(item))
            gear.Pieces.Add(GearPlaces.Piece(item, GearPlaces.Held(item, hand)));
    }

    private static void Add(ForgeCatalog catalog, ItemDrop.ItemData item, TrophySocket socket, EffectState state) {
        // Pending sockets and sockets with no effect add nothing.
        if (socket.IsPending || socket.Effect == null) return;
        EffectPick pick = (EffectPick)socket.Effect;
        EffectDefinition definition = catalog.FindEffect(pick.EffectId);
        if (definition == null) return;

        // Fixed effects count sockets: two sockets holding the effect give 2.
        if (definition.Unit == EffectUnit.Fixed) { state.Totals[definition.Index]++; return; }
        double? value = SocketEffects.Value(socket, catalog);
        if (value == null) return;
        // Flat values stay as they are, and percentages become fractions, so 15 gives 0.15.
        float amount = (float)(definition.Unit == EffectUnit.Flat ? value.Value : value.Value / 100.0);

        switch (pick.EffectId) {
            case "skill_level_active" or "skill_level_passive": AddSkill(state.SkillLevels, pick.Skill, amount); break;
            case "skill_xp": AddSkill(state.SkillExperience, pick.Skill, amount); break;
            // Durability effects go to the item that carries them, not to the shared totals.
            case DurabilityLoss: state.DurabilityOf(item).LossReduction += amount; break;
            case RepairOverTime: state.DurabilityOf(item).RepairPerMinute += amount; break;
            case LevelExperience: state.LevelExperience += amount; break;
            default: state.Totals[definition.Index] += amount; break;
        }
    }

    private static void AddSkill(float[] table, string skill, float value) {
        if (!System.Enum.TryParse(skill, out Skills.SkillType kind)) return;
        int index = (int)kind;
        // Enum.TryParse also accepts numeric strings, so this range check is what keeps the index
        // inside the table. Index 0 is never added.
        if (index > 0 && index < table.Length) table[index] += value;
    }
}

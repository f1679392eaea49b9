using System;
using System.Collections.Generic;
using ForgeOfEnchantment.Core;
using ForgeOfEnchantment.Core.Catalogs;
using M2Core.Content;
using UnityEngine;

namespace ForgeOfEnchantment.Effects
{
    /// <summary>
    /// One equipped effect, resolved on the shared evaluation.
    /// </summary>
    /// <remarks>
    /// An effect the current catalog does not have is logged once per catalog and reads as absent.
    /// </remarks>
    public sealed class EffectHandle
    {
        /// Keeps Reduction below full protection.
        private const float MaxReduction = 0.9f;
        private readonly string _id;
        /// <summary>
        /// The index is cached per catalog object, so a new catalog triggers a fresh lookup.
        /// </summary>
        private ForgeCatalog _resolvedFor;
        private int _index = -1;

        public EffectHandle(string id) { _id = id; }

        public string Id => _id;

        /// The effect's value in the local player's evaluation.
        public float Value => In(SocketEffectService.Current);
        /// <summary>
        /// There is only an upper bound: 1.2 reads as 0.9, while a negative value passes through.
        /// </summary>
        public float Reduction => Mathf.Min(Value, MaxReduction);

        /// The same effect in a state other than the equipped one.
        public float In(EffectState state) => state.Total(Index());

        private int Index()
        {
            var catalog = ForgeCatalog.Current;
            // A repeat lookup against the same catalog returns the cache, so an unknown id logs
            // only once per catalog.
            if (ReferenceEquals(_resolvedFor, catalog)) return _index;
            _resolvedFor = catalog;

            _index = catalog.FindEffect(_id)?.Index ?? -1;
            if (_index < 0) Plugin.Log.LogWarning($"[Effects] the catalog has no effect '{_id}': it stays unused.");
            return _index;
        }
    }

    /// <summary>
    /// The status effect carrying the local player's equipped sockets.
    /// </summary>
    /// <remarks>
    /// Stat fields are filled by StatFieldEffects; added damage goes through ModifyAttack,
    /// armor through ModifyArmorMods, and the skill effects through ModifySkillLevel and
    /// ModifyRaiseSkill.
    /// </remarks>
    public class SE_ForgeSockets : SE_Stats
    {
        public const string EffectName = "SE_ForgeSockets";

        /// How often durability is maintained.
        private const float DurabilityTick = 1f;

        private readonly Dictionary<ItemDrop.ItemData, float> _lastDurability = new Dictionary<ItemDrop.ItemData, float>();

        /// <summary>
        /// The same hash is used to add, find and remove the effect in SEMan.
        /// </summary>
        public static readonly int Hash = EffectName.GetStableHashCode();

        static readonly EffectHandle ArmorPercent = new EffectHandle(  "armor_pct");
        static readonly EffectHandle ArmorFlat = new EffectHandle(     "armor_flat");

        static readonly EffectHandle AddSlash = new EffectHandle(      "dmg_add_slash");
        static readonly EffectHandle AddBlunt = new EffectHandle(      "dmg_add_blunt");
        static readonly EffectHandle AddPierce = new EffectHandle(     "dmg_add_pierce");
        static readonly EffectHandle AddFire = new EffectHandle(       "dmg_add_fire");
        static readonly EffectHandle AddFrost = new EffectHandle(      "dmg_add_frost");
        static readonly EffectHandle AddLightning = new EffectHandle(  "dmg_add_lightning");
        static readonly EffectHandle AddPoison = new EffectHandle(     "dmg_add_poison");
        static readonly EffectHandle AddSpirit = new EffectHandle(     "dmg_add_spirit");

        /// <summary>
        /// Whether an effect id is handled by this status effect.
        /// </summary>
        public static bool Handles(string effectId)
        {
            // These ids are handled here rather than through StatFieldEffects rows.
            foreach (var handle in new[] { ArmorPercent, ArmorFlat, AddSlash, AddBlunt, AddPierce, AddFire, AddFrost, AddLightning, AddPoison, AddSpirit })
                if (handle.Id == effectId) return true;
            return false;
        }

        private EffectState _state;
        private float _armorFlat;
        private float _armorPercent;
        private HitData.DamageTypes _added;
        private bool _anyAdded;
        private float _durabilityTimer;

        /// <summary>
        /// Gives the effect the equipment evaluation result to read.
        /// </summary>
        /// <remarks>
        /// The armor and added damage values are read once here, as they are asked for often.
        /// </remarks>
        public void Apply(EffectState state)
        {
            _state = state;
            // StatFieldEffects resets every field first, so an effect that dropped to zero goes
            // back to neutral.
            StatFieldEffects.Apply(this, state);

            _armorFlat = ArmorFlat.In(state);
            _armorPercent = ArmorPercent.In(state);

            _added = new HitData.DamageTypes
            {
                m_slash = AddSlash.In(state),
                m_blunt = AddBlunt.In(state),
                m_pierce = AddPierce.In(state),
                m_fire = AddFire.In(state),
                m_frost = AddFrost.In(state),
                m_lightning = AddLightning.In(state),
                m_poison = AddPoison.In(state),
                m_spirit = AddSpirit.In(state),
            };
            // Lets ModifyAttack skip the per-hit sum when nothing is added.
            _anyAdded = _added.m_slash != 0f || _added.m_blunt != 0f || _added.m_pierce != 0f
                     || _added.m_fire != 0f || _added.m_frost != 0f || _added.m_lightning != 0f
                     || _added.m_poison != 0f || _added.m_spirit != 0f;

            // The durability map is pruned on every refresh.
            ForgetUnequipped();
        }

        /// <summary>
        /// Adds each added damage type as a fraction of the hit's total damage.
        /// </summary>
        public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
        {
            // Base runs first, so the basis below includes whatever it changed.
            base.ModifyAttack(skill, ref hitData);

            if (!_anyAdded) return;

            // Every type adds from the same total taken before any addition, and m_damage counts
            // toward it but is never added to. For example, a total of 100 with fire 0.1 and frost
            // 0.05 adds 10 fire and 5 frost.
            var pool = hitData.m_damage;
            float basis = pool.m_damage + pool.m_blunt + pool.m_slash + pool.m_pierce
                        + pool.m_fire + pool.m_frost + pool.m_lightning + pool.m_poison + pool.m_spirit;
            // A hit with no damage, or a negative total, gets nothing added.
            if (basis <= 0f) return;

            hitData.m_damage.m_slash += basis * _added.m_slash;
            hitData.m_damage.m_blunt += basis * _added.m_blunt;
            hitData.m_damage.m_pierce += basis * _added.m_pierce;
            hitData.m_damage.m_fire += basis * _added.m_fire;
            hitData.m_damage.m_frost += basis * _added.m_frost;
            hitData.m_damage.m_lightning += basis * _added.m_lightning;
            hitData.m_damage.m_poison += basis * _added.m_poison;
            hitData.m_damage.m_spirit += basis * _added.m_spirit;
        }

        /// <summary>
        /// Adds the flat armor and the percentage of the equipped armor pieces' base armor.
        /// </summary>
        public override void ModifyArmorMods(ref float armor)
        {
            // Flat 5 with base armor 40 and 0.25 percent adds 15. Before the first Apply only the
            // flat part counts.
            armor += _armorFlat + (_state?.BaseArmor ?? 0f) * _armorPercent;
        }

        /// <summary>
        /// Adds the sockets' skill level effect to the skill's level.
        /// </summary>
        public override void ModifySkillLevel(Skills.SkillType skill, ref float value)
        {
            int raw = (int)skill;
            // Skill 0 and ids of 128 or more are skipped, as the tables are indexed by the skill
            // id.
            if (_state != null && raw > 0 && raw < EffectState.SkillSlots)
                value += _state.SkillLevels[raw];
        }

        public override void ModifyRaiseSkill(Skills.SkillType skill, ref float value)
        {
            if (_state == null) return;
            // In this mode one value applies to every skill instead of the per-skill table.
            if (ForgeRules.Current.LevelExperienceMode) { value += _state.LevelExperience; return; }

            int raw = (int)skill;
            if (raw > 0 && raw < EffectState.SkillSlots) value += _state.SkillExperience[raw];
        }

        /// <summary>
        /// Runs once a second: repairs equipment and reduces its durability loss.
        /// </summary>
        /// <remarks>
        /// The amounts are scaled by the elapsed time since the last run.
        /// </remarks>
        public override void UpdateStatusEffect(float dt)
        {
            base.UpdateStatusEffect(dt);

            _durabilityTimer += dt;
            // dt accumulates until at least a second has passed.
            if (_durabilityTimer < DurabilityTick) return;

            float elapsed = _durabilityTimer;
            // The timer resets even when there is no state, so time without state is not made up
            // later.
            _durabilityTimer = 0f;

            if (_state == null) return;
            foreach (var effect in _state.Durability) Maintain(effect, elapsed);
        }

        private void Maintain(DurabilityEffect effect, float elapsed)
        {
            var item = effect.Item;
            if (item == null || !item.m_equipped || !item.m_shared.m_useDurability) return;

            float max = item.GetMaxDurability();
            if (max <= 0f) return;

            float durability = item.m_durability;
            // Only a drop since the last run is partly given back: 100 down to 90 with 0.5
            // reduction gives 95. An item seen for the first time has no previous value, so
            // nothing is restored.
            if (_lastDurability.TryGetValue(item, out float previous) && previous > durability)
                durability += (previous - durability) * Mathf.Clamp01(effect.LossReduction);

            // Repair is a fraction of max per minute: max 200 at 0.06 per minute over 1 second
            // adds 0.2.
            durability += max * effect.RepairPerMinute * elapsed / 60f;
            durability = Mathf.Min(durability, max);

            item.m_durability = durability;

            // Stored after the changes, so the next loss is measured from the restored value.
            _lastDurability[item] = durability;
        }

        /// <summary>
        /// Drops the entries of items no longer equipped, so the map does not grow forever.
        /// </summary>
        private void ForgetUnequipped()
        {
            // Skips allocating a list when there is nothing tracked.
            if (_lastDurability.Count == 0) return;

            // Collected first, because removing keys while enumerating them throws.
            var gone = new List<ItemDrop.ItemData>();
            foreach (var item in _lastDurability.Keys)
                if (!item.m_equipped) gone.Add(item);
            foreach (var item in gone) _lastDurability.Remove(item);
        }

        /// <summary>
        /// The asset to register with ObjectDB's status effects, with no time limit.
        /// </summary>
        public static SE_ForgeSockets CreateAsset()
        {
            var asset = ScriptableObject.CreateInstance<SE_ForgeSockets>();
            asset.name = EffectName;
            asset.m_ttl = 0f;
            return asset;
        }
    }

    /// <summary>
    /// Keeps the sockets' status effect in step with the local player's equipment: applied
    /// while any effect is active, removed when not.
    /// </summary>
    public static class SocketEffectService
    {
        /// <summary>
        /// One instance is refilled on every refresh, and the effect and handles read it by
        /// reference.
        /// </summary>
        private static readonly EffectState State = new EffectState();

        /// <summary>
        /// The local player's evaluation.
        /// </summary>
        public static EffectState Current => State;

        public static int Version { get; private set; }

        /// <summary>
        /// Fired after a refresh re-evaluated the effects.
        /// </summary>
        public static event Action Refreshed;

        public static void Register()
        {
            ObjectDbContent.AddStatusEffect(SE_ForgeSockets.CreateAsset());
            ForgeActions.SocketsChanged += OnSocketsChanged;
        }

        private static void OnSocketsChanged(Player player, ItemDrop.ItemData item)
        {
            // Only socket changes on equipped items can change the totals.
            if (item != null && item.m_equipped) Refresh(player);
        }

        public static void Refresh(Player player)
        {
            // Only the local player's effect is evaluated and applied.
            if (player == null || player != Player.m_localPlayer) return;

            var seman = player.GetSEMan();
            if (seman == null) return;

            var catalog = ForgeCatalog.Current;
            var inventory = player.GetInventory();
            var equipped = inventory.GetEquippedItems();
            EffectEvaluator.Evaluate(equipped, Hands(player), catalog, State);
            // Set before Apply, so ModifyArmorMods reads the current pieces' armor.
            State.BaseArmor = BaseArmor(player);

            if (State.IsEmpty)
            {
                if (seman.HaveStatusEffect(SE_ForgeSockets.Hash))
                    seman.RemoveStatusEffect(SE_ForgeSockets.Hash, true);
            }
            else
            {
                // An existing instance is reused; a new one is added only when absent.
                var effect = seman.GetStatusEffect(SE_ForgeSockets.Hash) as SE_ForgeSockets
                          ?? seman.AddStatusEffect(SE_ForgeSockets.Hash) as SE_ForgeSockets;
                effect?.Apply(State);
            }

            // Published even when empty, so other clients see the values cleared.
            SynergySync.Publish(player, State);
            Effects.Hooks.Luck.Publish(player);

            // Listeners run only after the state is applied and published.
            Version++;
            Refreshed?.Invoke();
        }

        /// <summary>
        /// The items in hand, falling back to a hidden item still in the inventory.
        /// </summary>
        private static HandItems Hands(Player player)
        {
            var inventory = player.GetInventory();

            ItemDrop.ItemData Surviving(ItemDrop.ItemData item, ItemDrop.ItemData hidden)
                => item ?? (hidden != null && inventory.ContainsItem(hidden) ? hidden : null);

            return new HandItems
            {
                Main = Surviving(player.m_rightItem, player.m_hiddenRightItem),
                Off = Surviving(player.m_leftItem, player.m_hiddenLeftItem),
            };
        }

        /// <summary>
        /// The armor of the equipped body armor pieces, the base an armor_pct effect multiplies.
        /// </summary>
        private static float BaseArmor(Player player)
        {
            float armor = 0f;
            // Only these four slots form the base for armor_pct.
            if (player.m_chestItem != null) armor += player.m_chestItem.GetArmor();
            if (player.m_legItem != null) armor += player.m_legItem.GetArmor();
            if (player.m_helmetItem != null) armor += player.m_helmetItem.GetArmor();
            if (player.m_shoulderItem != null) armor += player.m_shoulderItem.GetArmor();
            return armor;
        }
    }
}

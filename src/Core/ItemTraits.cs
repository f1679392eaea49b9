using System.Collections.Generic;
using ForgeOfEnchantment.Core.Catalogs;
using UnityEngine;

namespace ForgeOfEnchantment.Core
{
    /// What an item is, in the game's own vocabulary - the one place the item-type reads live, in the
    /// tested assembly. The slot and the skill a pool is filed under follow from these.
    public static class ItemTraits
    {
        public static bool IsAnyTrophy(ItemDrop.ItemData item)
            => item?.m_shared != null && item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Trophy;

        /// The trophy shape on a prefab without instantiating it - GetComponent on a prefab never fires
        /// Awake/OnEnable, unlike the same call on the instance.
        public static bool IsAnyTrophy(GameObject prefab)
        {
            ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            return drop != null && IsAnyTrophy(drop.m_itemData);
        }

        /// The catalog slot an item occupies, from the game's item types: bows and torches count as weapons,
        /// shoulder items as capes. Null for anything the catalog does not file.
        public static ItemSlot? Slot(ItemDrop.ItemData item)
        {
            // A null item or missing shared data has no slot, which also makes OwnSkill and
            // ForPool answer null.
            if (item?.m_shared == null) return null;
            switch (item.m_shared.m_itemType)
            {
                case ItemDrop.ItemData.ItemType.OneHandedWeapon:
                case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
                case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                case ItemDrop.ItemData.ItemType.Bow:
                // Torches share the Weapon slot, so they pick up the weapon traits and can state
                // an own skill.
                case ItemDrop.ItemData.ItemType.Torch:
                    return ItemSlot.Weapon;
                case ItemDrop.ItemData.ItemType.Shield:
                    return ItemSlot.Shield;
                case ItemDrop.ItemData.ItemType.Helmet:
                    return ItemSlot.Helmet;
                case ItemDrop.ItemData.ItemType.Chest:
                    return ItemSlot.Chest;
                case ItemDrop.ItemData.ItemType.Legs:
                    return ItemSlot.Legs;
                case ItemDrop.ItemData.ItemType.Shoulder:
                    return ItemSlot.Cape;
                case ItemDrop.ItemData.ItemType.Utility:
                    return ItemSlot.Utility;
                case ItemDrop.ItemData.ItemType.Trinket:
                    return ItemSlot.Trinket;
                // Tools have their own slot, so weapon traits never apply to them; they can only
                // get "repairs".
                case ItemDrop.ItemData.ItemType.Tool:
                    return ItemSlot.Tool;
                default:
                    return null;
            }
        }

        /// The skill an item levels by itself when it is a weapon - what a one-skill-per-slot loot pool is
        /// filed under.
        public static string OwnSkill(ItemDrop.ItemData item)
        {
            // Only the Weapon slot states an own skill, and Slot's null guard covers a null item
            // before m_shared is read.
            if (Slot(item) != ItemSlot.Weapon) return null;
            Skills.SkillType skill = item.m_shared.m_skillType;
            // The enum name is the skill id, and it must match the strings in SkillChoice. Skill
            // type None answers null.
            return skill == Skills.SkillType.None ? null : skill.ToString();
        }

        /// Equipment traits the catalog matches weapons and tools by, read from the item itself so a new
        /// weapon needs no code change - only a catalog entry.
        public static List<string> Of(ItemDrop.ItemData item)
        {
            List<string> traits = new List<string>();
            // A null item gets an empty list, not null.
            if (item?.m_shared == null) return traits;
            Skills.SkillType skill = item.m_shared.m_skillType;
            if (Slot(item) == ItemSlot.Weapon)
            {
                // Axes and Pickaxes are in Melee. For example, a one-handed axe yields melee, axe
                // and one_handed_axe.
                if (Melee.Contains(skill)) traits.Add("melee");
                if (skill == Skills.SkillType.Bows) traits.Add("bow");
                if (skill == Skills.SkillType.Crossbows) traits.Add("crossbow");
                if (skill == Skills.SkillType.ElementalMagic) traits.Add("staff_elemental");
                if (skill == Skills.SkillType.BloodMagic) traits.Add("staff_blood");
                if (skill == Skills.SkillType.Axes) traits.Add("axe");
                if (skill == Skills.SkillType.Axes && item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.OneHandedWeapon) traits.Add("one_handed_axe");
                if (skill == Skills.SkillType.Pickaxes) traits.Add("pickaxe");
                // A harpoon is recognised by its attack status effect type, not by its skill.
                if (item.m_shared.m_attackStatusEffect is SE_Harpooned) traits.Add("harpoon");
                // Both conditions must hold: the item uses durability and is destroyed when
                // broken.
                if (item.m_shared.m_useDurability && item.m_shared.m_destroyBroken) traits.Add("breaks_away");
            }
            if (Slot(item) == ItemSlot.Tool && Repairs(item)) traits.Add("repairs");
            // This and the damage traits below apply to every slot, armour included.
            if (item.m_shared.m_movementModifier < 0f) traits.Add("slows");
            string ownSkill = OwnSkill(item);
            if (ownSkill != null) traits.Add("own_skill");
            // This is added for every non-weapon, whose own skill is null, and for weapons whose
            // skill is not a weapon skill. A pickaxe, for example, gets both own_skill and
            // no_weapon_skill.
            if (!SkillChoice.IsWeaponSkill(ownSkill)) traits.Add("no_weapon_skill");
            HitData.DamageTypes damages = item.m_shared.m_damages;
            // Only positive amounts add a trait, for example "has_damage:slash". Zero or negative
            // damage adds nothing.
            AddDamage(traits, "slash", damages.m_slash);
            AddDamage(traits, "blunt", damages.m_blunt);
            AddDamage(traits, "pierce", damages.m_pierce);
            AddDamage(traits, "fire", damages.m_fire);
            AddDamage(traits, "frost", damages.m_frost);
            AddDamage(traits, "lightning", damages.m_lightning);
            AddDamage(traits, "poison", damages.m_poison);
            AddDamage(traits, "spirit", damages.m_spirit);
            return traits;
        }

        /// Tools carry their build menu on the item, so they can answer for themselves: a tool whose menu
        /// holds a repair piece repairs, everything else only ever builds.
        private static bool Repairs(ItemDrop.ItemData item)
        {
            PieceTable menu = item.m_shared.m_buildPieces;
            // A tool with no build menu never repairs.
            if (menu == null || menu.m_pieces == null) return false;
            foreach (GameObject prefab in menu.m_pieces)
            {
                // Null entries and entries without a Piece are skipped.
                Piece piece = prefab != null ? prefab.GetComponent<Piece>() : null;
                if (piece != null && piece.m_repairPiece) return true;
            }
            return false;
        }

        /// The offer shape the pools read an item as, one model for the tools as for the weapons - so
        /// filing and searching can never disagree about what an item is.
        public static PoolItem ForPool(ItemDrop.ItemData item)
        {
            ItemSlot? slot = Slot(item);
            // Items the catalog does not file give null, so no pool ever receives them.
            return slot.HasValue ? new PoolItem(slot.Value, Of(item), OwnSkill(item)) : null;
        }

        private static void AddDamage(List<string> traits, string type, float amount)
        {
            if (amount > 0f) traits.Add("has_damage:" + type);
        }

        /// <summary>
        /// Unarmed and Pickaxes count as melee; bows, crossbows and staffs do not.
        /// </summary>
        private static readonly HashSet<Skills.SkillType> Melee = new HashSet<Skills.SkillType>
        {
            Skills.SkillType.Swords,
            Skills.SkillType.Knives,
            Skills.SkillType.Clubs,
            Skills.SkillType.Polearms,
            Skills.SkillType.Spears,
            Skills.SkillType.Axes,
            Skills.SkillType.Unarmed,
            Skills.SkillType.Pickaxes,
        };
    }
}

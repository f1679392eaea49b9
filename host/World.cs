// The game world's stand-in: the prefabs the plug-in and its data name, the registries, the server
// and the local player.
using System;
using System.Collections.Generic;
using UnityEngine;
using ItemType = ItemDrop.ItemData.ItemType;
using Object = UnityEngine.Object;

namespace ForgeHost;

/// <summary>
/// Builds the prefabs that are looked up by name and keeps them under one inactive holder. Build
/// fills All, Items and Recipes. Create then passes those lists to ZNetScene and ObjectDB, so Build
/// must be complete first.
/// </summary>
public static class World
{
    /// <summary>Prefabs live under an inactive holder, so they never wake; copies do.</summary>
    public static readonly GameObject Prefabs = Inactive("_prefabs");
    /// <summary>
    /// All gets every prefab that New makes, items included. Items gets only those made by Item.
    /// Lookups by name use List.Find, so if a name repeats, the first one made wins.
    /// </summary>
    public static readonly List<GameObject> Items = new(), All = new();
    /// <summary>
    /// Filled by Recipe and handed to ObjectDB in Create.
    /// </summary>
    public static readonly List<Recipe> Recipes = new();

    /// <summary>
    /// The holder is deactivated right after it is made, so it and everything placed under it are
    /// inactive in the hierarchy. Unity delays Awake and OnEnable for components added to such
    /// objects until they become active.
    /// </summary>
    static GameObject Inactive(string name) { var go = new GameObject(name); go.SetActive(false); return go; }

    /// <summary>
    /// The parent is set before the components are added. Under the inactive holder their Awake
    /// does not run, so a CraftingStation is not entered in m_allStations and a WearNTear is not in
    /// its instance list. Names are not checked for repeats.
    /// </summary>
    public static GameObject New(string name, params Type[] components)
    {
        var go = new GameObject(name);
        go.transform.SetParent(Prefabs.transform);
        foreach (Type type in components) go.AddComponent(type);
        All.Add(go);
        return go;
    }

    /// <summary>The one mesh and material every item's model wears, held and dropped.</summary>
    static readonly Mesh Blade = BladeMesh();
    static readonly Material ItemMaterial = Material("item_mat");

    /// <summary>
    /// One triangle, 0.2 wide at the base and 1 tall, shared by every item.
    /// </summary>
    static Mesh BladeMesh()
    {
        var mesh = new Mesh { name = "blade", vertices = new[] { new Vector3(-0.1f, 0f, 0f), new Vector3(0.1f, 0f, 0f), new Vector3(0f, 1f, 0f) }, triangles = new[] { 0, 1, 2 } };
        mesh.RecalculateBounds();
        return mesh;
    }

    /// <summary>
    /// Each item gets its own icon, named after the item's prefab.
    /// </summary>
    static Sprite Icon(string name) { var s = Sprite.Create(null, default, default); s.name = name; return s; }

    /// <summary>
    /// Builds an item prefab with two children: "model", the rendered blade, and "attach", which
    /// holds a copy of it; ItemStand and VisEquipment show the "attach" part. Defaults are set
    /// first and then setup runs, so setup can override any of them. Durability is filled last so
    /// it sees setup's maximum.
    /// </summary>
    public static ItemDrop Item(string name, ItemType type, string display, Action<ItemDrop.ItemData.SharedData> setup = null)
    {
        GameObject go = New(name, typeof(ZNetView), typeof(ItemDrop));
        GameObject attach = Child(go, "attach");
        GameObject model = Child(go, "model", typeof(MeshFilter), typeof(MeshRenderer));
        model.GetComponent<MeshFilter>().sharedMesh = Blade;
        model.GetComponent<MeshRenderer>().sharedMaterial = ItemMaterial;
        // Instantiate names the copy "model(Clone)"; renaming keeps it "model" under attach.
        Object.Instantiate(model, attach.transform).name = "model";
        ItemDrop drop = go.GetComponent<ItemDrop>();
        var shared = drop.m_itemData.m_shared;
        shared.m_name = display;
        shared.m_itemType = type;
        shared.m_icons = new[] { Icon(name) };
        // Material and Consumable items stack to 50 and everything else to 1, with trophies raised
        // to 20 two lines down. So Wood gives 50, SwordIron 1 and TrophyBoar 20.
        shared.m_maxStackSize = type is ItemType.Material or ItemType.Consumable ? 50 : 1;
        // Durability is off only for Material, Trophy and Consumable. Utility and Trinket items
        // such as BeltStrength turn it off again in their setup.
        shared.m_useDurability = type is not (ItemType.Material or ItemType.Trophy or ItemType.Consumable);
        if (type == ItemType.Trophy) shared.m_maxStackSize = 20;
        setup?.Invoke(shared);
        // Starts the item at full durability. A weapon built through Weapon gets 100; an item
        // whose setup sets no m_maxDurability copies whatever maximum the shared data already
        // held.
        drop.m_itemData.m_durability = shared.m_maxDurability;
        Items.Add(go);
        return drop;
    }

    /// <summary>
    /// Resources are found by prefab name in Items, so every named resource must already be built;
    /// otherwise Find gives null and GetComponent throws. The per-level amount is half the crafting
    /// amount, rounded down by integer division: Bronze 20 gives 10, Wood 3 gives 1, and an amount
    /// of 1 would give 0.
    /// </summary>
    static void Recipe(ItemDrop item, string station, params (string item, int amount)[] resources)
    {
        Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
        recipe.name = "Recipe_" + item.name;
        recipe.m_item = item;
        // Station returns null when no prefab of that name exists, so stations are built before
        // any recipe. The same station also repairs the item.
        recipe.m_craftingStation = Station(station);
        recipe.m_repairStation = recipe.m_craftingStation;
        recipe.m_resources = Array.ConvertAll(resources, r => new Piece.Requirement
        {
            m_resItem = Items.Find(i => i.name == r.item).GetComponent<ItemDrop>(), m_amount = r.amount, m_amountPerLevel = r.amount / 2
        });
        Recipes.Add(recipe);
    }

    /// <summary>
    /// includeInactive must be true. Every prefab sits under the inactive holder, and without the
    /// flag GetComponentInChildren skips inactive objects and returns null. Unknown names also give
    /// null.
    /// </summary>
    public static CraftingStation Station(string name) => All.Find(g => g.name == name)?.GetComponentInChildren<CraftingStation>(true);

    /// <summary>
    /// Adds a "model" child with a MeshRenderer. Build later finds it with GetComponentInChildren
    /// to give the upgrade station its material.
    /// </summary>
    static GameObject StationPrefab(string name, string display)
    {
        GameObject go = New(name, typeof(ZNetView), typeof(Piece), typeof(CraftingStation), typeof(WearNTear));
        go.GetComponent<CraftingStation>().m_name = display;
        new GameObject("model", typeof(MeshRenderer)).transform.SetParent(go.transform);
        return go;
    }

    /// <summary>
    /// Replaces the item's whole damage set, so any type not named ends at zero. AxeBronze gets
    /// slash 30 and chop 40, and every other type 0.
    /// </summary>
    static void Damage(ItemDrop item, float slash = 0, float blunt = 0, float pierce = 0, float fire = 0, float frost = 0,
        float lightning = 0, float poison = 0, float spirit = 0, float chop = 0, float pickaxe = 0)
        => item.m_itemData.m_shared.m_damages = new HitData.DamageTypes
        {
            m_slash = slash, m_blunt = blunt, m_pierce = pierce, m_fire = fire, m_frost = frost,
            m_lightning = lightning, m_poison = poison, m_spirit = spirit, m_chop = chop, m_pickaxe = pickaxe
        };

    /// <summary>Every prefab: materials, gear, trophies, creatures with their drops, stations and the ruin.</summary>
    public static void Build()
    {
        // Stations come first, since Station, the workbench extension and the recipes all look
        // them up by name.
        StationPrefab("piece_workbench", "$piece_workbench");
        GameObject upgrader = StationPrefab("UpgradeStation", "$piece_artisanstation");
        // Only this station is flagged as the upgrader. It also gets its own material, which
        // StationPrefab does not set.
        upgrader.GetComponent<CraftingStation>().m_upgrader = true;
        Material stationMat = Material("UpgradeStation_mat");
        stationMat.SetColor("_EmissionColor", Color.black); // the Standard shader's, keyword off
        upgrader.GetComponentInChildren<MeshRenderer>(true).sharedMaterial = stationMat;
        Child(upgrader, "floor_2x2_snow");
        // The "_enabled" child groups the station's light and flare under one object.
        GameObject lit = Child(upgrader, "_enabled");
        Child(lit, "Point light", typeof(Light));
        Child(lit, "flare", typeof(ParticleSystem));
        // The extension points at the workbench's CraftingStation. StationExtension.Start attaches
        // it to a station with that m_name within m_maxStationDistance.
        New("piece_workbench_ext1", typeof(ZNetView), typeof(Piece), typeof(StationExtension)).GetComponent<StationExtension>().m_craftingStation = Station("piece_workbench");
        New("itemstand", typeof(ZNetView), typeof(Piece), typeof(ItemStand));
        GameObject armorStand = New("ArmorStand", typeof(ZNetView), typeof(Piece), typeof(VisEquipment), typeof(ArmorStand));
        // The armour stand shows its items on its own VisEquipment.
        armorStand.GetComponent<ArmorStand>().m_visEquipment = armorStand.GetComponent<VisEquipment>();
        // ArmorStand keys its ZDO by slot index, so this order fixes the keys: HandRight is
        // "0_item", HandLeft "1_item", Helmet "2_item", Chest "3_item" and Legs "4_item".
        foreach (VisSlot slot in new[] { VisSlot.HandRight, VisSlot.HandLeft, VisSlot.Helmet, VisSlot.Chest, VisSlot.Legs })
            armorStand.GetComponent<ArmorStand>().m_slots.Add(new ArmorStand.ArmorStandSlot { m_slot = slot });
        // Materials come before gear, recipes and drop tables, which find them by name in Items.
        Item("Wood", ItemType.Material, "Wood");
        Item("Bronze", ItemType.Material, "Bronze");
        Item("MushroomYellow", ItemType.Material, "Yellow mushroom");
        Item("Thunderstone", ItemType.Material, "Thunder stone");
        Item("CookedMeat", ItemType.Consumable, "Cooked meat", s => { s.m_food = 30; s.m_foodStamina = 10; s.m_foodBurnTime = 1200; });

        // Every weapon gets its skill, 4 qualities and 100 durability through setup, so Item
        // copies that 100 into m_durability. The more callback then runs on the finished ItemDrop
        // and changes only what it names.
        void Weapon(string name, ItemType type, string display, Skills.SkillType skill, Action<ItemDrop> more)
        {
            ItemDrop item = Item(name, type, display, s => { s.m_skillType = skill; s.m_maxQuality = 4; s.m_maxDurability = 100; });
            more(item);
        }
        Weapon("SwordIron", ItemType.OneHandedWeapon, "Iron sword", Skills.SkillType.Swords, i => Damage(i, slash: 55));
        Weapon("AxeBronze", ItemType.OneHandedWeapon, "Bronze axe", Skills.SkillType.Axes, i => Damage(i, slash: 30, chop: 40));
        Weapon("MaceSilver", ItemType.OneHandedWeapon, "Frostner", Skills.SkillType.Clubs, i => Damage(i, blunt: 60, frost: 20, spirit: 20));
        Weapon("KnifeBlackMetal", ItemType.OneHandedWeapon, "Black metal knife", Skills.SkillType.Knives, i => Damage(i, slash: 30, pierce: 30, poison: 10));
        Weapon("PickaxeIron", ItemType.TwoHandedWeapon, "Iron pickaxe", Skills.SkillType.Pickaxes, i => Damage(i, pierce: 10, pickaxe: 40));
        GameObject spear = New("flintspear_projectile", typeof(ZNetView), typeof(Projectile)), arrow = New("bow_projectile", typeof(ZNetView), typeof(Projectile));
        Child(spear, "spear", typeof(MeshRenderer));
        // Gives a spear a secondary attack that throws the flintspear_projectile prefab at speed
        // 20; the harpoon and the flint spear share it.
        void Throws(ItemDrop i) => i.m_itemData.m_shared.m_secondaryAttack = new Attack { m_attackProjectile = spear, m_projectileVel = 20f };
        // The bow's attack is replaced outright with a drawn attack that fires bow_projectile at
        // speed 30. The crossbow and staffs below instead edit the attack the shared data already
        // holds.
        Weapon("Bow", ItemType.Bow, "Crude bow", Skills.SkillType.Bows, i =>
        { Damage(i, pierce: 20); i.m_itemData.m_shared.m_attack = new Attack { m_drawDurationMin = 2f, m_bowDraw = true, m_attackProjectile = arrow, m_projectileVel = 30f }; });
        // Edits the existing attack in place, adding the reload flag and a 3-second reload, with
        // pierce damage 120.
        Weapon("CrossbowArbalest", ItemType.Bow, "Arbalest", Skills.SkillType.Crossbows, i =>
        { Damage(i, pierce: 120); i.m_itemData.m_shared.m_attack.m_requiresReload = true; i.m_itemData.m_shared.m_attack.m_reloadTime = 3f; });
        Weapon("StaffFireball", ItemType.TwoHandedWeapon, "Staff of embers", Skills.SkillType.ElementalMagic, i =>
        { Damage(i, blunt: 10, fire: 80, lightning: 10); i.m_itemData.m_shared.m_attack.m_attackEitr = 35f; });
        // There is no Damage call, so this staff keeps the shared data's damages; its attack costs
        // 20 health.
        Weapon("StaffSkeleton", ItemType.TwoHandedWeapon, "Dead raiser", Skills.SkillType.BloodMagic, i => i.m_itemData.m_shared.m_attack.m_attackHealth = 20f);
        // Sets m_attackStatusEffect to a new SE_Harpooned instance, as well as giving the throw.
        Weapon("SpearChitin", ItemType.OneHandedWeapon, "Abyssal harpoon", Skills.SkillType.Spears, i =>
        { Damage(i, pierce: 25); i.m_itemData.m_shared.m_attackStatusEffect = ScriptableObject.CreateInstance<SE_Harpooned>(); Throws(i); });
        Weapon("SpearFlint", ItemType.OneHandedWeapon, "Flint spear", Skills.SkillType.Spears, i => { Damage(i, pierce: 20); Throws(i); });
        // The torch wears down with m_durabilityDrain at 1.
        Weapon("Torch", ItemType.Torch, "Torch", Skills.SkillType.Clubs, i => { Damage(i, blunt: 5, fire: 15); i.m_itemData.m_shared.m_durabilityDrain = 1f; });
        // Adds a DraugrFangBow object with a particle system under the item's "attach" child,
        // which Item created. The part a stand or hand shows therefore carries it.
        Weapon("BowDraugrFang", ItemType.Bow, "Draugr fang", Skills.SkillType.Bows, i =>
        {
            Damage(i, pierce: 50, poison: 20);
            var bow = new GameObject("DraugrFangBow"); bow.transform.SetParent(i.transform.Find("attach"));
            new GameObject("Particle System", typeof(ParticleSystem)).transform.SetParent(bow.transform);
        });
        Item("ShieldWood", ItemType.Shield, "Wood shield", s => { s.m_blockPower = 10; s.m_maxQuality = 3; });
        Item("HelmetBronze", ItemType.Helmet, "Bronze helmet", s => { s.m_armor = 4; s.m_maxQuality = 4; });
        Item("ArmorBronzeChest", ItemType.Chest, "Bronze plate cuirass", s => { s.m_armor = 8; s.m_maxQuality = 4; });
        Item("ArmorIronLegs", ItemType.Legs, "Iron greaves", s => { s.m_armor = 20; s.m_movementModifier = -0.05f; s.m_maxQuality = 4; });
        Item("CapeDeerHide", ItemType.Shoulder, "Deer hide cape", s => { s.m_armor = 1; s.m_maxQuality = 4; });
        // Utility items use durability by default. The belt turns it off in setup, and Item then
        // reads the change.
        Item("BeltStrength", ItemType.Utility, "Megingjord", s => s.m_useDurability = false);
        Item("TrinketBronzeHealth", ItemType.Trinket, "Bronze trinket", s => s.m_useDurability = false);

        // The hammer's piece table holds one repair piece; both are prefabs made by New.
        GameObject repair = New("piece_repair", typeof(Piece));
        repair.GetComponent<Piece>().m_repairPiece = true;
        PieceTable hammerPieces = New("_HammerPieceTable", typeof(PieceTable)).GetComponent<PieceTable>();
        hammerPieces.m_pieces = new List<GameObject> { repair };
        Item("Hammer", ItemType.Tool, "Hammer", s => { s.m_buildPieces = hammerPieces; s.m_attack.m_attackStamina = 5f; });

        // Each recipe's item and resources must already be in Items and its station in All; all of
        // these use the workbench.
        foreach (var (item, station, res) in new (string, string, (string, int)[])[]
        {
            ("SwordIron", "piece_workbench", new[] { ("Wood", 2), ("Bronze", 20) }),
            ("AxeBronze", "piece_workbench", new[] { ("Wood", 4), ("Bronze", 8) }),
            ("HelmetBronze", "piece_workbench", new[] { ("Bronze", 5) }),
            ("ArmorBronzeChest", "piece_workbench", new[] { ("Bronze", 5) }),
            ("ArmorIronLegs", "piece_workbench", new[] { ("Bronze", 20) }),
            ("CapeDeerHide", "piece_workbench", new[] { ("Wood", 4) }),
            ("ShieldWood", "piece_workbench", new[] { ("Wood", 10) }),
            ("Bow", "piece_workbench", new[] { ("Wood", 10) }),
            ("Hammer", "piece_workbench", new[] { ("Wood", 3) }),
        })
            Recipe(Items.Find(i => i.name == item).GetComponent<ItemDrop>(), station, res);

        // One shared ragdoll prefab, with m_dropItems on, is the death effect of every creature
        // flagged true in Creatures.
        GameObject ragdoll = New("creature_ragdoll", typeof(ZNetView), typeof(Ragdoll));
        ragdoll.GetComponent<Ragdoll>().m_dropItems = true;
        // For each creature, reuses a trophy item already built under that name or makes one. It
        // then gives the creature 50 health and a 10% chance to drop the trophy.
        foreach (var (creature, trophy, ragdolls) in Creatures)
        {
            // Display names drop the word Trophy: TrophyBoar gives "Boar trophy" and
            // TrophyGoblinBruteBrosBrute gives "GoblinBruteBrosBrute trophy".
            ItemDrop drop = Items.Find(i => i.name == trophy)?.GetComponent<ItemDrop>()
                ?? Item(trophy, ItemType.Trophy, trophy.Replace("Trophy", "") + " trophy");
            GameObject go = New(creature, typeof(ZNetView), typeof(Character), typeof(CharacterDrop));
            go.GetComponent<Character>().m_name = creature;
            go.GetComponent<Character>().m_health = 50f;
            go.GetComponent<CharacterDrop>().m_drops.Add(new CharacterDrop.Drop { m_prefab = drop.gameObject, m_chance = 0.1f });
            // Only creatures flagged true die through the ragdoll; the rest keep their default
            // death effects.
            if (ragdolls) go.GetComponent<Character>().m_deathEffects.m_effectPrefabs = new[] { new EffectList.EffectData { m_prefab = ragdoll } };
        }
        // A trophy item that no creature drops.
        Item("TrophyFrostTroll", ItemType.Trophy, "Frost troll trophy");
        // A creature the catalog does not know, dropping a trophy it knows.
        New("GoblinArcher", typeof(ZNetView), typeof(Character), typeof(CharacterDrop)).GetComponent<CharacterDrop>().m_drops
            .Add(new CharacterDrop.Drop { m_prefab = Items.Find(i => i.name == "TrophyGoblin") });

        // Drop tables with fixed stacks: the copper rock yields exactly 2 Bronze and the beech
        // exactly 3 Wood.
        GameObject rock = New("rock4_copper", typeof(ZNetView), typeof(MineRock));
        rock.GetComponent<MineRock>().m_dropItems.m_drops.Add(new DropTable.DropData { m_item = Items.Find(i => i.name == "Bronze"), m_stackMin = 2, m_stackMax = 2 });
        GameObject tree = New("Beech1", typeof(ZNetView), typeof(TreeBase));
        tree.GetComponent<TreeBase>().m_dropWhenDestroyed.m_drops.Add(new DropTable.DropData { m_item = Items.Find(i => i.name == "Wood"), m_stackMin = 3, m_stackMax = 3 });
        // Builds a new entry on each call, so the three prefabs below do not share one DropData;
        // each yields exactly 2 Wood.
        DropTable.DropData Wood() => new DropTable.DropData { m_item = Items.Find(i => i.name == "Wood"), m_stackMin = 2, m_stackMax = 2 };
        New("MineRock_Copper", typeof(ZNetView), typeof(MineRock5)).GetComponent<MineRock5>().m_dropItems.m_drops.Add(Wood());
        New("Beech_log", typeof(ZNetView), typeof(TreeLog)).GetComponent<TreeLog>().m_dropWhenDestroyed.m_drops.Add(Wood());
        New("Beech_Stub", typeof(ZNetView), typeof(Destructible)).GetComponent<Destructible>().m_dropWhenDestroyed.m_drops.Add(Wood());
        New("wood_wall", typeof(ZNetView), typeof(Piece), typeof(WearNTear));

        // Prefabs that only carry one component or setting: a line effect, an audio source sent to
        // a mixer group named SFX, a Rested object with a ZNetView, and a one-sample fire clip.
        New("vfx_Harpooned", typeof(LineConnect));
        New("Pickable_GlowWorm", typeof(AudioSource)).GetComponent<AudioSource>().outputAudioMixerGroup = new UnityEngine.Audio.AudioMixerGroup { name = "SFX" };
        New("Rested", typeof(ZNetView));
        New("fire", typeof(AudioSource)).GetComponent<AudioSource>().clip = AudioClip.Create("fire", 1, 1, 44100, false);
        // The troll skin material has its noise glow texture set and _NoiseGlowEnabled at 1.
        Material skin = new Material(Shader.Find("Custom/Creature")) { name = "TrollSkin_mat" };
        skin.SetTexture("_NoiseGlowTex", new Texture2D(4, 4));
        skin.SetFloat("_NoiseGlowEnabled", 1f);
        // Finds the Troll prefab made in the creature loop above, so this must run after that
        // loop, or Find gives null.
        Child(All.Find(g => g.name == "Troll"), "body", typeof(MeshRenderer)).GetComponent<MeshRenderer>().sharedMaterial = skin;
        GameObject statue = New("HunterStatue", typeof(MeshRenderer));
        statue.GetComponent<MeshRenderer>().sharedMaterial = Material("HunterStatue_mat");
        Item("Upgrader0Weapon", ItemType.Material, "Upgrade idol");
        // The rune stone carries a Standard material with no moss texture and a moss transition of
        // 0.3. Its Model child has an empty mesh with two submeshes and the BossStone_metal
        // material.
        GameObject stone = New("BossStone_Eikthyr", typeof(RuneStone), typeof(MeshRenderer));
        Material moss = Material("RuneStone_mat");
        moss.SetTexture("_MossTex", null);
        moss.SetFloat("_MossTransition", 0.3f);
        stone.GetComponent<MeshRenderer>().sharedMaterial = moss;
        GameObject column = Child(stone, "Model", typeof(MeshFilter), typeof(MeshRenderer));
        column.GetComponent<MeshFilter>().sharedMesh = new Mesh { name = "BossStone", subMeshCount = 2 };
        column.GetComponent<MeshRenderer>().sharedMaterial = Material("BossStone_metal");
        // This stand's Awake runs at once, since Child adds components before parenting.
        Child(stone, "itemstand", typeof(ZNetView), typeof(ItemStand));

        // The ruin gathers copies of the upgrade station, statue and rune stone. Instantiate adds
        // "(Clone)" to names, so each copy gets its prefab's name back. The copies are not put in
        // All, so name lookups there still find the originals.
        GameObject ruin = New("AncientUpgradeStation", typeof(Location));
        foreach (string part in new[] { "UpgradeStation", "HunterStatue", "BossStone_Eikthyr" })
        {
            GameObject copy = Object.Instantiate(All.Find(g => g.name == part), ruin.transform);
            copy.name = part;
        }
        // New puts this holder in All and under the inactive prefab holder. It is deactivated and
        // moved to the scene root so LocationList is added while asleep; SetActive(true) then
        // wakes it with its location list already filled, in the Black Forest with quantity 20.
        GameObject lists = New("_LocationLists");
        lists.SetActive(false);
        lists.transform.SetParent(null);
        lists.AddComponent<LocationList>().m_locations.Add(new ZoneSystem.ZoneLocation
        {
            m_name = "AncientUpgradeStation", m_prefab = new SoftReferenceableAssets.SoftReference<GameObject>(ruin),
            m_biome = Heightmap.Biome.BlackForest, m_quantity = 20
        });
        lists.SetActive(true);
    }

    /// <summary>
    /// Unlike New, the components are added while the object is still an active root, so their
    /// Awake runs at once, before it moves under its parent.
    /// </summary>
    static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.SetParent(parent.transform);
        return go;
    }

    /// <summary>
    /// Every material made here uses the Standard shader, found by name.
    /// </summary>
    static Material Material(string name) => new Material(Shader.Find("Standard")) { name = name };

    /// <summary>Creatures: prefab, trophy, whether its death goes through a ragdoll.</summary>
    static readonly (string, string, bool)[] Creatures =
    {
        ("Boar", "TrophyBoar", false), ("Neck", "TrophyNeck", false), ("Deer", "TrophyDeer", true), ("Wolf", "TrophyWolf", true),
        ("Hatchling", "TrophyHatchling", false), ("Lox", "TrophyLox", true), ("Troll", "TrophyForestTroll", true),
        ("Abomination", "TrophyAbomination", false), ("StoneGolem", "TrophySGolem", false), ("GoblinBrute", "TrophyGoblinBrute", true),
        ("GoblinBrute_Hildir", "TrophyGoblinBruteBrosBrute", true), ("Greydwarf", "TrophyGreydwarf", true), ("Skeleton", "TrophySkeleton", false),
        ("Draugr", "TrophyDraugr", true), ("Goblin", "TrophyGoblin", true), ("Dverger", "TrophyDvergr", true),
        ("Skeleton_Hildir", "TrophySkeletonHildir", false), ("Greydwarf_Shaman", "TrophyGreydwarfShaman", true),
        ("Fenring_Cultist", "TrophyCultist", true), ("GoblinShaman", "TrophyGoblinShaman", true), ("Seeker", "TrophySeeker", true),
        ("Fenring_Cultist_Hildir", "TrophyCultist_Hildir", true), ("GoblinShaman_Hildir", "TrophyGoblinBruteBrosShaman", true),
        ("Blob", "TrophyBlob", false), ("Leech", "TrophyLeech", false), ("Deathsquito", "TrophyDeathsquito", false),
        ("BlobTar", "TrophyGrowth", false), ("Tick", "TrophyTick", false), ("Eikthyr", "TrophyEikthyr", true),
        ("gd_king", "TrophyTheElder", true), ("Bonemass", "TrophyBonemass", true), ("Dragon", "TrophyDragonQueen", true),
        ("GoblinKing", "TrophyGoblinKing", true), ("SeekerQueen", "TrophySeekerQueen", true), ("Fader", "TrophyFader", true),
    };

    /// <summary>The registries (ZNetScene, ObjectDB with the rested effect), the clock's objects and the local player.</summary>
    /// <summary>The game's own English words that the plug-in's texts show.</summary>
    static readonly string[] Words =
    {
        "KEY_Use", "E", "inventory_activeeffects", "Active effects", "inventory_craftbutton", "Craft", "inventory_pickup", "Pick up",
        "inventory_upgradebutton", "Upgrade", "inventory_upgradeitem", "Upgrade", "item_armor", "Armor", "item_blockarmor", "Block armor",
        "item_durability", "Durability", "item_movement_modifier", "Movement", "item_quality", "Quality", "item_repairlevel", "Repair level",
        "item_total", "Total", "msg_broke", "Broke", "msg_harpoon_targettoofar", "Target too far", "msg_missingrequirement", "Missing requirements",
        "msg_removed", "Removed", "msg_repaired", "Repaired", "piece_artisanstation", "Artisan table", "piece_itemstand_attach", "Attach",
        "piece_itemstand_cantattach", "Can't attach", "piece_itemstand_missingitem", "Missing item", "piece_workbench", "Workbench",
    };

    /// <summary>
    /// Sets up global state in order: localized words, then the prefabs, then ZNetScene and
    /// ObjectDB, then the world generator and the local player. ZNetScene and ObjectDB are each
    /// filled while their holder is inactive, so their Awake sees full lists. The player's
    /// components wake at once, since the player is created active.
    /// </summary>
    public static Player Create()
    {
        // Words holds key and text in pairs, so the loop steps by two and needs an even length:
        // "KEY_Use" maps to "E".
        for (int i = 0; i < Words.Length; i += 2) Localization.instance.AddWord(Words[i], Words[i + 1]);
        // Every skill gets a word from its enum name: Swords gives the key "skill_swords" with the
        // text "Swords".
        foreach (Skills.SkillType skill in Enum.GetValues(typeof(Skills.SkillType)))
            Localization.instance.AddWord("skill_" + skill.ToString().ToLowerInvariant(), skill.ToString());
        Build();
        GameObject scene = Inactive("_ZNetScene");
        // ZNetScene takes All, so every prefab New made, items and stations alike, is registered
        // with it.
        scene.AddComponent<ZNetScene>().m_prefabs.AddRange(All);
        scene.SetActive(true);
        GameObject db = Inactive("_ObjectDB");
        ObjectDB objectDb = db.AddComponent<ObjectDB>();
        objectDb.m_items.AddRange(Items);
        objectDb.m_recipes.AddRange(Recipes);
        SE_Rested rested = ScriptableObject.CreateInstance<SE_Rested>();
        rested.name = "Rested";
        // The status effect is named "Rested", the same name as the Rested prefab that Build
        // makes.
        objectDb.m_StatusEffects.Add(rested);
        db.SetActive(true);
        // The world reports Black Forest, the biome the ruin location is placed in.
        WorldGenerator.instance = new WorldGenerator { m_biome = Heightmap.Biome.BlackForest };
        GameObject player = new GameObject("Player", typeof(ZNetView), typeof(Rigidbody), typeof(VisEquipment), typeof(Player));
        // CraftingStation.Interact compares its user against this player.
        Player.m_localPlayer = player.GetComponent<Player>();
        return Player.m_localPlayer;
    }
}

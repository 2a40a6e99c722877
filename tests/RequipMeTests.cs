/*
 * Drives the RequipMe plug-in through xUnit facts and theories. Start writes the test's config
 * text to the plug-in's config file, sends Console output (where Debug.Log writes) into a
 * StringWriter, creates the plug-in, whose Awake runs at once, and makes the fixture's player
 * local, while Dispose destroys the plug-in and restores Console. Each test then buries or carries
 * items, takes the tombstone or sends Update with the shortcut held, and asserts on the worn
 * items, the inventory, Interact's result or the log. Parallel runs are off because the config
 * file, Console, Input.HeldKeys and Player.m_localPlayer are shared between tests.
 */
using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using soldavex.ModSdk;
using soldavex.ValheimMods;
using UnityEngine;
using Xunit;
using static ItemDrop.ItemData;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class RequipMeTests : IDisposable
{
    /// <summary>
    /// Matches the path BaseUnityPlugin builds from the plug-in's GUID, the same id whose Harmony
    /// patches the first test checks.
    /// </summary>
    const string ConfigPath = "BepInEx/config/soldavex.valheim_mod.requipme.cfg";
    readonly StringWriter log = new StringWriter();
    readonly TextWriter console = Console.Out;
    RequipMe plugin;
    readonly Player player = new GameObject().AddComponent<Player>();
    readonly TombStone tombstone = new GameObject().AddComponent<TombStone>();

    /// <summary>
    /// The file is written before the plug-in exists because its ConfigFile reads the file only
    /// when constructed, and an empty text also clears whatever an earlier test left, so defaults
    /// apply.
    /// </summary>
    void Start(string config = "")
    {
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
        File.WriteAllText(ConfigPath, config);
        Console.SetOut(log);
        plugin = new GameObject().AddComponent<RequipMe>();
        Player.m_localPlayer = player;
    }

    public void Dispose()
    {
        UnityEngine.Object.Destroy(plugin);
        Console.SetOut(console);
    }

    /// <summary>
    /// Armor doubles as block power, armor per level is always 2, and the skill defaults to Swords
    /// rather than Unarmed.
    /// </summary>
    static ItemDrop.ItemData Item(string name, ItemType type, float armor = 0, float damage = 0,
        Skills.SkillType skill = Skills.SkillType.Swords, int quality = 1, float weight = 1) =>
        new ItemDrop.ItemData
        {
            m_quality = quality,
            m_shared = { m_name = name, m_itemType = type, m_armor = armor, m_armorPerLevel = 2, m_blockPower = armor,
                m_damages = { m_slash = damage }, m_skillType = skill, m_weight = weight }
        };

    void Carry(params ItemDrop.ItemData[] items) => items.ToList().ForEach(player.GetInventory().AddItem);
    void Bury(params ItemDrop.ItemData[] items) => items.ToList().ForEach(tombstone.m_container.GetInventory().AddItem);
    /// <summary>
    /// Names come in inventory order, so expected arrays follow the order items were buried or
    /// carried, not the order they were equipped.
    /// </summary>
    string[] Equipped(Player who = null) => (who ?? player).GetInventory().GetEquippedItems().Select(i => i.m_shared.m_name).ToArray();

    /// <summary>
    /// Holds the default shortcut for one Update of the given player only, then clears the keys so
    /// no later Update sees them.
    /// </summary>
    void PressEquipShortcut(Player who)
    {
        Input.HeldKeys.UnionWith(new[] { KeyCode.Z, KeyCode.LeftAlt });
        who.SendMessage("Update");
        Input.HeldKeys.Clear();
    }

    [Fact]
    public void StartBindsSettingsAppliesPatchesAndDestroyRemovesThem()
    {
        Start("[General]\nWeaponPriority = Bow");
        Assert.Same(plugin, RequipMe.GetInstance());
        Assert.Contains("RequipMe Awake", log.ToString());
        // Bind gives back the plug-in's own entry when the plug-in already bound this key, and
        // otherwise parses the file's text, so either way the file's Bow is read.
        Assert.Equal("Bow", plugin.Config.Bind("General", "WeaponPriority", "", "").Value);
        // Every Bind saves the file, so the shortcut's default shows there as its text.
        Assert.Contains("EquipShortcut = Z + LeftAlt", File.ReadAllText(ConfigPath));
        Assert.True(Harmony.HasAnyPatches("soldavex.valheim_mod.requipme"));
        UnityEngine.Object.Destroy(plugin);
        Assert.False(Harmony.HasAnyPatches("soldavex.valheim_mod.requipme"));
        plugin = null;
    }

    [Fact]
    public void TakingTheTombstoneEquipsTheBestItemsOnTheSecondUpdate()
    {
        Start();
        // The leather helmet, lower in base armor, wins only through its quality of 3. Fire arrows
        // beat wood ones, 30 against 22 damage, and the bronze shield beats the wooden one, 20
        // against 10 block power.
        Bury(Item("$item_helmet_bronze", ItemType.Helmet, armor: 4), Item("$item_helmet_leather", ItemType.Helmet, armor: 2, quality: 3),
            Item("$item_cape_deerhide", ItemType.Shoulder, armor: 1), Item("$item_chest_leather", ItemType.Chest, armor: 2),
            Item("$item_legs_leather", ItemType.Legs, armor: 2), Item("$item_arrow_wood", ItemType.Ammo, damage: 22),
            Item("$item_arrow_fire", ItemType.Ammo, damage: 30), Item("$item_sword_bronze", ItemType.OneHandedWeapon, damage: 35),
            Item("$item_bow", ItemType.Bow, damage: 40, skill: Skills.SkillType.Bows), Item("$item_shield_wood", ItemType.Shield, armor: 10),
            Item("$item_shield_bronze", ItemType.Shield, armor: 20), Item("$item_beltstrength", ItemType.Utility), Item("$item_wood", ItemType.Material));

        Assert.True(tombstone.Interact(player));
        player.SendMessage("Update");
        Assert.Empty(Equipped());
        player.SendMessage("Update");
        // The sword and shield are worn although the bow deals 40 against the sword's 35, so with
        // default settings damage alone does not pick the weapon type. The wood, a material, stays
        // unworn.
        Assert.Equal(new[] { "$item_helmet_leather", "$item_cape_deerhide", "$item_chest_leather", "$item_legs_leather", "$item_arrow_fire",
            "$item_sword_bronze", "$item_shield_bronze", "$item_beltstrength" }, Equipped());
    }

    [Theory]
    [InlineData("$bv_backpack")]
    [InlineData("$item_explorer")]
    [InlineData("$item_backpack_sunken")]
    public void EachKindOfBackpackIsEquipped(string backpack)
    {
        Start();
        Carry(Item(backpack, ItemType.Utility));
        PressEquipShortcut(player);
        Assert.Equal(new[] { backpack }, Equipped());
    }

    [Fact]
    public void EquipShortcutEquipsForTheLocalPlayerOnly()
    {
        Start();
        Carry(Item("$item_helmet_leather", ItemType.Helmet, armor: 2));
        var other = new GameObject().AddComponent<Player>();
        // other is not Player.m_localPlayer, so the shortcut through its Update equips nothing for
        // anyone.
        PressEquipShortcut(other);
        Assert.Empty(Equipped());
        PressEquipShortcut(player);
        Assert.Equal(new[] { "$item_helmet_leather" }, Equipped());
    }

    [Theory]
    [InlineData("Bow,OneHanded", "$item_bow")]
    [InlineData("Axe,,OneHanded,Bow", "$item_sword_bronze", "$item_shield_wood")]
    [InlineData("TwoHanded,OneHanded", "$item_sword_bronze", "$item_shield_wood")]
    public void WeaponPriorityDecidesTheWeaponTypeAndAShieldGoesBesideAOneHandedWeapon(string priority, params string[] expected)
    {
        // No item matches Axe or TwoHanded, and the empty entry between commas picks nothing, so
        // the list falls through to OneHanded. The shield then goes beside the sword, but never
        // beside the bow.
        Start("[General]\nWeaponPriority = " + priority);
        Carry(Item("$item_sword_bronze", ItemType.OneHandedWeapon, damage: 35), Item("$item_bow", ItemType.Bow, damage: 40),
            Item("$item_shield_wood", ItemType.Shield, armor: 10));
        PressEquipShortcut(player);
        Assert.Equal(expected, Equipped());
    }

    [Fact]
    public void ExcludedWeaponsAreNeverChosenAndSkillWeighsDamage()
    {
        Start();
        Carry(Item("$item_knife_butcher", ItemType.OneHandedWeapon, damage: 100), Item("$item_spear_chitin", ItemType.OneHandedWeapon, damage: 100),
            Item("$item_fishingrod", ItemType.OneHandedWeapon, damage: 100), Item("$item_stone", ItemType.OneHandedWeapon, damage: 100),
            Item("$item_fist", ItemType.OneHandedWeapon, damage: 100, skill: Skills.SkillType.Unarmed),
            Item("$item_club", ItemType.OneHandedWeapon, damage: 40, skill: Skills.SkillType.Clubs), Item("$item_sword_bronze", ItemType.OneHandedWeapon, damage: 30));
        // With Swords at 100 the range is 75-100%, and Clubs at 0 gives 25-50%, so the sword deals
        // 22.5 to 30 against the club's 10 to 20. The knife, spear, rod and stone use Swords at
        // 100 damage, and the fist also has 100 damage, so only their exclusion keeps them off.
        player.GetSkills().m_levels[Skills.SkillType.Swords] = 100;
        PressEquipShortcut(player);
        Assert.Equal(new[] { "$item_sword_bronze" }, Equipped());
    }

    [Theory]
    [InlineData(false, true)]
    [InlineData(true, true)]
    [InlineData(true, false)]
    public void DropInventoryToFitDropsTheLocalPlayersWholeInventoryWhenSlotsAreShort(bool dropSetting, bool local)
    {
        Start("[General]\nDropInventoryToFit = " + dropSetting);
        if (!local) Player.m_localPlayer = new GameObject().AddComponent<Player>();
        bool drop = dropSetting && local;
        var worn = Item("$item_helmet_leather", ItemType.Helmet);
        Carry(worn, Item("$item_wood", ItemType.Material));
        player.EquipItem(worn);
        // With four slots and two items carried, 2 are free for 3 buried items, so the fit check
        // fails unless the whole inventory, the worn helmet included, is dropped first; after that
        // the inventory holds just the tombstone's items.
        player.GetInventory().m_slots = 4;
        Bury(Item("$item_sword_bronze", ItemType.OneHandedWeapon), Item("$item_bow", ItemType.Bow), Item("$item_stone", ItemType.Material));
        Assert.Equal(drop, tombstone.Interact(player));
        Assert.Equal(drop ? new[] { "$item_sword_bronze", "$item_bow", "$item_stone" } : new[] { "$item_helmet_leather", "$item_wood" },
            player.GetInventory().GetAllItems().Select(i => i.m_shared.m_name));
        Assert.Equal(!drop, worn.m_equipped);
    }

    [Theory]
    [InlineData("", 400, "", false)]
    [InlineData("AllowEncumbered = true", 400, "", true)]
    [InlineData("", 440, "tombstone", true)]
    [InlineData("", 440, "carried", true)]
    [InlineData("", 460, "tombstone", false)]
    public void AnOverweightTombstoneIsTakenWhenAllowedOrWithinMegingjordsCarryWeight(string setting, float weight, string megingjord, bool taken)
    {
        Start("[General]\n" + setting);
        // The belt weighs 10 and the chest the weight minus 10, so the total equals the weight
        // argument against a 300 carry limit. A Utility item named wood stands for having no belt,
        // and the cases put the limit with the Megingjord between 440 and 460.
        var belt = Item(megingjord == "" ? "$item_wood" : "$item_beltstrength", ItemType.Utility, weight: 10);
        Bury(Item("$item_chest_iron", ItemType.Chest, weight: weight - 10));
        if (megingjord == "tombstone") Bury(belt);
        else Carry(belt);
        Assert.Equal(taken, tombstone.Interact(player));
    }

    [Fact]
    public void LogLevelFiltersTheLogAndTakesEffectWhenChanged()
    {
        Start("[Utility]\nLogLevel = Warning");
        // Setting Value raises SettingChanged on the plug-in's own LogLevel entry, which Bind
        // returns here, and the asserts show that each new level applies at once.
        var level = plugin.Config.Bind("Utility", "LogLevel", Logging.LogLevels.Info, "");
        Bury(Item("$item_sword_bronze", ItemType.OneHandedWeapon));
        tombstone.Interact(player);
        // At Warning even the Awake message seen in the first test is kept out.
        Assert.Equal("", log.ToString());
        level.Value = Logging.LogLevels.Debug;
        Bury(Item("$item_bow", ItemType.Bow));
        tombstone.Interact(player);
        // Debug shows the fit check's Postfix line but not the per-item Tombstone lines, which
        // appear only at Trace.
        Assert.Contains("RequipMe EasyFitInInventory Postfix", log.ToString());
        Assert.DoesNotContain("Tombstone $item_bow", log.ToString());
        level.Value = Logging.LogLevels.Trace;
        Bury(Item("$item_shield_wood", ItemType.Shield));
        tombstone.Interact(player);
        Assert.Contains("RequipMe Tombstone $item_shield_wood Shield", log.ToString());
    }
}

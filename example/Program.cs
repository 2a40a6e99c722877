// The host's part: what BepInEx and Valheim do around the plug-in, and no more.
using System;
using System.Linq;
using soldavex.ValheimMods;
using UnityEngine;
using static ItemDrop.ItemData;

// Sets only slash damage, so an item's blockable damage is the damage argument, and the skill
// defaults to Unarmed.
ItemDrop.ItemData Item(string name, ItemType type, float armor = 0, float damage = 0, Skills.SkillType skill = Skills.SkillType.Unarmed) =>
    new ItemDrop.ItemData { m_shared = { m_name = name, m_itemType = type, m_armor = armor, m_damages = { m_slash = damage }, m_skillType = skill } };

void ShowEquipped(string when, Player player) =>
    Console.WriteLine(when + ": " + string.Join(", ", player.GetInventory().GetEquippedItems().Select(i => i.m_shared.m_name)));

// AddComponent sends Awake at once, so the plug-in has bound its settings and applied its patches
// before the player and tombstone exist.
var plugin = new GameObject().AddComponent<RequipMe>();
var player = new GameObject().AddComponent<Player>();
Player.m_localPlayer = player;
player.GetInventory().AddItem(Item("$item_wood", ItemType.Material));

var tombstone = new GameObject().AddComponent<TombStone>();
foreach (var item in new[] {
    Item("$item_helmet_leather", ItemType.Helmet, armor: 2), Item("$item_helmet_bronze", ItemType.Helmet, armor: 4),
    Item("$item_chest_leather", ItemType.Chest, armor: 2), Item("$item_legs_leather", ItemType.Legs, armor: 2),
    Item("$item_sword_bronze", ItemType.OneHandedWeapon, damage: 35, skill: Skills.SkillType.Swords),
    Item("$item_knife_butcher", ItemType.OneHandedWeapon, damage: 60, skill: Skills.SkillType.Knives),
    Item("$item_bow", ItemType.Bow, damage: 22, skill: Skills.SkillType.Bows),
    Item("$item_shield_wood", ItemType.Shield), Item("$item_arrow_wood", ItemType.Ammo, damage: 22),
    Item("$item_beltstrength", ItemType.Utility), Item("$item_resin", ItemType.Material) })
    tombstone.m_container.GetInventory().AddItem(item);

// Eleven buried items weighing 12 in all, against one carried item, 31 free slots and a 300 carry
// limit, so the fit check passes.
Console.WriteLine("Tombstone taken: " + tombstone.Interact(player));
// The tests expect the tombstone's items to be equipped on the second Update after it is taken, so
// frame 1 shows nothing worn.
for (int frame = 1; frame <= 3; frame++)
{
    player.SendMessage("Update");
    ShowEquipped("Frame " + frame, player);
}

player.UnequipAllItems();
ShowEquipped("Unequipped", player);
// Z with LeftAlt is the default EquipShortcut, and holding the keys for one Update, then clearing
// them, makes a single press.
Input.HeldKeys.UnionWith(new[] { KeyCode.Z, KeyCode.LeftAlt });
player.SendMessage("Update");
Input.HeldKeys.Clear();
ShowEquipped("After the equip shortcut", player);

UnityEngine.Object.Destroy(plugin);

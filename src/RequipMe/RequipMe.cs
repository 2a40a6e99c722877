/*
 * Re-equips the local player after a tombstone is emptied and on a hotkey. A postfix on
 * TombStone.EasyFitInInventory can turn a failed fit into success by dropping the whole inventory,
 * ignoring weight, or counting the carry bonus of a Megingjord that will be equipped. A postfix on
 * OnTakeAllSuccess only sets the shared waitFrames counter; a prefix on Player.Update counts it
 * down and calls Equip. Equip picks a backpack, the belt, the best ammo, the best piece for each
 * armor slot, and the first weapon type in the configured priority that has a usable item, plus a
 * shield for one-handed weapons.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using soldavex.ModSdk;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using static soldavex.ValheimMods.Cfg;

namespace soldavex.ValheimMods
{
    /// <summary>
    /// Loads in both the client and the dedicated server executables.
    /// </summary>
    [BepInPlugin(PLUGIN_GUID, PLUGIN_NAME, PLUGIN_VERSION)]
    [BepInProcess("valheim.exe")]
    [BepInProcess("valheim_server.exe")]
    public class RequipMe : BaseUnityPlugin
    {
        internal const string PLUGIN_NAME = "RequipMe";
        internal const string PLUGIN_VERSION = "1.0.1";
        internal const string PLUGIN_GUID = "soldavex.valheim_mod.requipme";
        public static Logging Log;

        static Harmony harmony;

        static RequipMe _modInstance;

        /// <summary>
        /// Item name token of the Megingjord belt, used both for the carry-weight bonus and for
        /// equipping it.
        /// </summary>
        const string megingjord = "$item_beltstrength";

        public static RequipMe GetInstance()
        {
            return _modInstance;
        }

        /// <summary>
        /// Patches are applied before configuration, but priority is filled here too, so it is
        /// non-null before any Update can call Equip; a null priority would throw in Equip's loop.
        /// </summary>
        void Awake()
        {
            _modInstance = this;
            Log = Logging.Initialize(Logging.LogLevels.Info, PLUGIN_NAME);
            harmony = new Harmony(Info.Metadata.GUID);
            harmony.PatchAll(Assembly.GetExecutingAssembly());
            ConfigureMod(PLUGIN_NAME);
            Log.Info("Awake");
        }
        void ConfigureMod(string modName)
        {
            Cfg.BepInExConfig(_modInstance);
            priority = GetPriorities(prioritizeWeapon.Value);
        }
        void OnDestroy()
        {
            harmony.UnpatchSelf();
        }
        static List<string> priority = null;
        /// <summary>
        /// Keys are lowercase to match GetPriorities output; a priority entry with no key here is
        /// skipped.
        /// </summary>
        static Dictionary<string, ItemDrop.ItemData.ItemType> weaponTypes = new Dictionary<string, ItemDrop.ItemData.ItemType>()
        {
            { "bow", ItemDrop.ItemData.ItemType.Bow },
            { "twohanded", ItemDrop.ItemData.ItemType.TwoHandedWeapon },
            { "onehanded", ItemDrop.ItemData.ItemType.OneHandedWeapon }
        }; 
        /// <summary>
        /// Items with these names are never picked as weapons, even when they score highest.
        /// </summary>
        static List<string> equipExclude = new List<string>
        {
            "$item_knife_butcher", "$item_spear_chitin", "$item_fishingrod", "$item_stone"
        };
        /// <summary>
        /// One item is chosen per slot listed here; other equipable kinds such as capes are not
        /// considered in the armor pass.
        /// </summary>
        static List<ItemDrop.ItemData.ItemType> armorTypes = new List<ItemDrop.ItemData.ItemType>() {
            ItemDrop.ItemData.ItemType.Helmet,
            ItemDrop.ItemData.ItemType.Shoulder,
            ItemDrop.ItemData.ItemType.Chest,
            ItemDrop.ItemData.ItemType.Legs
        };
        /// <summary>
        /// Example: "OneHanded,TwoHanded,Bow" becomes ["onehanded","twohanded","bow"]; empty pieces
        /// from doubled commas are dropped, and pieces are used without trimming.
        /// </summary>
        static List<string> GetPriorities(string delimitedPriority)
        {
            return delimitedPriority.ToLower().Split(new[] { "," }, System.StringSplitOptions.RemoveEmptyEntries).ToList();
        }
        /// <summary>
        /// Example: armor 10, per-level 2, quality 3 gives 10 + 2 × 2 = 14; the Max keeps quality 0
        /// or 1 from subtracting.
        /// </summary>
        static float ArmorValue(ItemDrop.ItemData item)
        {
            return item.m_shared.m_armor + (Mathf.Max(0, item.m_quality - 1) * item.m_shared.m_armorPerLevel);
        }
        /// <summary>
        /// Ammo is ranked by total blockable damage only, with no quality bonus.
        /// </summary>
        static float AmmoValue(ItemDrop.ItemData item)
        {
            return item.m_shared.m_damages.GetTotalBlockableDamage();
        }
        static float ShieldValue(ItemDrop.ItemData item)
        {
            return item.m_shared.m_blockPower + (Mathf.Max(0, item.m_quality - 1) * item.m_shared.m_blockPowerPerLevel);
        }
        /// <summary>
        /// Scales base-plus-quality damage by the upper bound of the player's random skill range
        /// for the weapon's skill. Example: damage 20, per-level 6, quality 2, max 0.5 gives (20 +
        /// 6) × 0.5 = 13. It needs Player.m_localPlayer to be set.
        /// </summary>
        static float WeaponValue(ItemDrop.ItemData item)
        {
            Player.m_localPlayer.GetSkills().GetRandomSkillRange(out float min, out float max, item.m_shared.m_skillType);
            return (item.m_shared.m_damages.GetTotalBlockableDamage()  
                + Mathf.Max(0, item.m_quality - 1) * item.m_shared.m_damagesPerLevel.GetTotalBlockableDamage()) 
                * max;
        }
        /// <summary>
        /// Tries two exact names first, then any item whose name contains "backpack"; the first
        /// match found is the one returned.
        /// </summary>
        static bool TryGetBackpack(Inventory inventory, out ItemDrop.ItemData item)
        {
            item = inventory.GetItem("$bv_backpack");
            if(item != null)
                Log.Debug("Found BetrValheim backpack");
            if (item == null)
                item = inventory.GetItem("$item_explorer");
            if (item != null)
                Log.Debug("Found Backpacks backpack");
            if(item == null)
                item = inventory.GetAllItems().Find(i => i.m_shared.m_name.Contains("backpack"));
            if (item != null)
                Log.Debug("Found Adventure Backpacks backpack");
            return item != null;
        }
        /// <summary>
        /// -1 means idle; a positive value counts down once per local Player.Update; 0 runs Equip
        /// on the next update and resets to -1. Set to 1, Equip runs on the second update after the
        /// take.
        /// </summary>
        static int waitFrames = -1;

        [HarmonyPatch(typeof(TombStone), "OnTakeAllSuccess")]
        static class OnTakeAllSuccess_Patch
        {
            static void Postfix(TombStone __instance)
            {
                Log.Debug("OnTakeAllSuccess Postfix");
                // Equip is deferred to Player.Update instead of being run inside this postfix.
                waitFrames = 1;
            }
        }
        [HarmonyPatch(typeof(TombStone), "EasyFitInInventory")]
        static class EasyFitInInventory_Patch
        {
            /// <summary>
            /// Acts only for the local player and only when the game's own check returned false;
            /// otherwise the result is left as computed.
            /// </summary>
            static void Postfix(TombStone __instance, Player player, ref bool __result)
            {
                Log.Debug("EasyFitInInventory Postfix");
                if (Log.Testing())
                {
                    foreach (var item in __instance.m_container.m_inventory.m_inventory)
                    {
                        Log.Debug($"Tombstone {item.m_shared.m_name} {item.m_shared.m_itemType}");
                    }
                }
                if (player == Player.m_localPlayer && !__result)
                {
                    Log.Debug("EasyFit failed");

                    var emptySlots = player.GetInventory().GetEmptySlots();
                    var container = __instance.m_container;
                    
                    // More tombstone items than empty slots: either drop everything, or return
                    // with the result still false.
                    if (container.GetInventory().NrOfItems() > emptySlots)
                    {
                        Log.Debug($"Container Inventory {container.GetInventory().NrOfItems()} exceeds available slots {emptySlots}");
                        if (dropInventory.Value)
                        {
                            Log.Debug("Unequipping all items.");
                            // Unequips first, and DropAllItems then clears the whole inventory, so
                            // the player starts empty before taking the tombstone.
                            player.UnequipAllItems();
                            Log.Debug("Dropping all items.");
                            DropAllItems(player);
                        }
                        else
                        {
                            Log.Debug($"Not dropping inventory. Returning {__result}.");
                            return;
                        }
                    }
                    // Reached only when the slots suffice, either already or after dropping; it
                    // skips the weight test entirely.
                    if (allowEncumbered.Value)
                    {
                        __result = true;
                        Log.Debug($"Allowing encumbered equip. Returning {__result}");
                        return;
                    }
                    Log.Debug("Checking allowed carry weight");
                    // A belt in the tombstone, or carried but unequipped, adds 150 because Equip
                    // will put it on. Example: max 300, carried 200, tombstone 220 gives 420 and
                    // fails, but with an unequipped belt the limit is 450 and it passes.
                    var adjustedMaxCarry = player.GetMaxCarryWeight();
                    var containerMegingjord = container.GetInventory().GetItem(megingjord);
                    var playerMegingjord = player.GetInventory().GetItem(megingjord);
                    if(containerMegingjord != null ||
                        (playerMegingjord != null && !player.GetInventory().GetEquippedItems().Contains(playerMegingjord)))
                    {
                        Log.Debug("Recalculating max player carry weight including Megingjord");
                        adjustedMaxCarry += 150;
                    }
                    // If the combined weight is still over the limit, __result stays false.
                    if (player.GetInventory().GetTotalWeight() + container.GetInventory().GetTotalWeight() <= adjustedMaxCarry)
                    {
                        __result = true;
                        Log.Debug($"Inventory within adjusted carry weight. Returning {__result}");
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Builds its candidate pool from the equipable items in grid order, sorts each category by
        /// descending value, and takes index 0. List.Sort is not stable, so ties are not guaranteed
        /// to follow grid order.
        /// </summary>
        static void Equip()
        {
            Log.Debug("Equip");
            Player player = Player.m_localPlayer;
            Inventory inventory = player.GetInventory();
            List<ItemDrop.ItemData> all = inventory.GetAllItemsInGridOrder().FindAll(i => i.IsEquipable());
            List<ItemDrop.ItemData> equip = new List<ItemDrop.ItemData>();
            List<ItemDrop.ItemData> equipables = null;

            // The backpack and the belt are added whenever present, with no comparison.
            if (TryGetBackpack(inventory, out ItemDrop.ItemData backpack))
                equip.Add(backpack);
            var megingjordItem = player.GetInventory().GetItem(megingjord);
            if (megingjordItem != null)
            {
                equip.Add(megingjordItem);
            }
            equipables = all.FindAll(x => x.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Ammo);
            if (equipables.Count > 0)
            {
                if (equipables.Count > 1)
                {
                    equipables.Sort((x1, x2) => AmmoValue(x2).CompareTo(AmmoValue(x1)));
                }
                equip.Add(equipables[0]);
            }
            foreach (ItemDrop.ItemData.ItemType iType in armorTypes)
            {
                equipables = all.FindAll(x => x.m_shared.m_itemType == iType);
                if (equipables.Count > 0)
                {
                    if (equipables.Count > 1)
                    {
                        equipables.Sort((x1, x2) => ArmorValue(x2).CompareTo(ArmorValue(x1)));
                    }
                    equip.Add(equipables[0]);
                }
            }
            // The first type in priority order that has any eligible item wins, and the break
            // stops the search; unarmed-skill items are also removed. A shield is added only when
            // that type is one-handed.
            foreach (var wType in priority)
            {
                if (weaponTypes.TryGetValue(wType, out ItemDrop.ItemData.ItemType iType))
                {
                    equipables = all.FindAll(x => x.m_shared.m_itemType == iType);
                    equipables.RemoveAll(x => equipExclude.Contains(x.m_shared.m_name) ||
                    x.m_shared.m_skillType == Skills.SkillType.Unarmed);

                    if (equipables.Count > 0)
                    {
                        if (equipables.Count > 1)
                        {
                            equipables.Sort((x1, x2) => WeaponValue(x2).CompareTo(WeaponValue(x1)));
                        }
                        equip.Add(equipables[0]);
                        if (wType.Equals("onehanded"))
                        {
                            equipables = all.FindAll(x => x.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Shield);
                            if (equipables.Count > 0)
                            {
                                if (equipables.Count > 1)
                                {
                                    equipables.Sort((x1, x2) => ShieldValue(x2).CompareTo(ShieldValue(x1)));
                                }
                                equip.Add(equipables[0]);
                            }
                        }
                        break;
                    }
                }
            }
            // Items are equipped in collection order: backpack, belt, ammo, armor, weapon, then
            // shield.
            equip.ForEach(x => player.EquipItem(x, false));
            if(Log.LogLevel >= Logging.LogLevels.Debug)
                equip.ForEach(x => Log.Debug("Equipping " + x.m_shared.m_name));
        }
        static void DropAllItems(Player player)
        {
            Inventory playerInventory = player.GetInventory();
            foreach (ItemDrop.ItemData item in playerInventory.GetAllItemsInGridOrder())
            {
                // Each stack lands half a unit above the player, jittered within 0.3, with a
                // random yaw.
                Vector3 position = player.transform.position + Vector3.up * 0.5f + UnityEngine.Random.insideUnitSphere * 0.3f;
                Quaternion rotation = Quaternion.Euler(0f, UnityEngine.Random.Range(0, 360), 0f);
                ItemDrop.DropItem(item, 0, position, rotation);
            }
            playerInventory.RemoveAll();  // Clear the inventory after dropping
        }
        [HarmonyPatch(typeof(Player), "Update")]
        public static class Player_Update_Patch
        {
            /// <summary>
            /// Runs every frame for every Player, so the countdown and hotkey check apply only to
            /// the local one; both can trigger Equip in the same frame.
            /// </summary>
            private static void Prefix(Player __instance)
            {
                if (__instance == Player.m_localPlayer)
                {
                    if (waitFrames == 0)
                    {
                        Equip();
                        waitFrames = -1;
                    }
                    else if (waitFrames > 0)
                    {
                        waitFrames--;
                    }
                    if (equipKey.IsKeyPressed()) 
                    {
                        Log.Debug("Player triggered Equip");
                        Equip();
                    }
                }
            }
        }
    }
}

/*
 * Holds the mod's settings as static fields that other code reads directly. BepInExConfig binds
 * each entry to the plugin's BepInEx config file, and it must run before any entry's Value is
 * read, since every entry stays null until then. It also takes the shared Logging instance and
 * applies the configured log level at once. The overload taking a mod name ignores that name and
 * forwards to the single-argument version.
 */
using BepInEx.Configuration;
using soldavex.ModSdk;
using UnityEngine;
using static soldavex.ModSdk.Logging;

namespace soldavex.ValheimMods
{
    class Cfg
    {
        internal static Logging Log;

        /// <summary>
        /// A plain ConfigEntry rather than a delegated one; the plugin parses it into its priority
        /// list once, when configuring.
        /// </summary>
        internal static ConfigEntry<string> prioritizeWeapon = null;
        /// <summary>
        /// Modifier keys for the default shortcut, so the default equip shortcut is Left Alt held
        /// with Z.
        /// </summary>
        internal static KeyCode[] modifiers = new KeyCode[] { KeyCode.LeftAlt };
        internal static DelegatedConfigEntry<bool> dropInventory = null;
        internal static DelegatedConfigEntry<bool> allowEncumbered = null;
        internal static DelegatedConfigEntry<KeyboardShortcut> equipKey = null;
        internal static KeyboardShortcut equipKeyDefault = new KeyboardShortcut(KeyCode.Z, modifiers);
        internal static DelegatedConfigEntry<LogLevels> debugLevel = null;
        internal static DelegatedConfigEntry<bool> useSkill = null;

        public static void BepInExConfig(BepInEx.BaseUnityPlugin plugin, string modName)
        {
            BepInExConfig(plugin);
        }
        public static void BepInExConfig(BepInEx.BaseUnityPlugin _instance)
        {
            Log = Logging.Instance;

            ServerConfiguration.Instance.Setup(_instance.Config, _instance);
            // ChangeLogging is handed to this entry; the other delegated entries are created
            // without one.
            debugLevel = new DelegatedConfigEntry<LogLevels>(ChangeLogging);
            debugLevel.ConfigEntry = _instance.Config.Bind(
                "Utility", "LogLevel", Logging.LogLevels.Info, "Controls the level of information contained in the log");
            // Pushes the stored level into the logger immediately, so logging matches the config
            // file from startup.
            Log.LogLevel = debugLevel.Value;

            // Expected as comma-separated type names; the plugin lowercases and splits this value
            // and ignores names it does not recognise.
            prioritizeWeapon = _instance.Config.Bind<string>("General", "WeaponPriority", "OneHanded,TwoHanded,Bow", "Priority of weapon types to equip, separated by commas. Will equip the 'best' weapon found in the order specified, e.g., If Bow is first in the list, will equip the best Bow (if one or more bows are found), otherwise will equip the best of the second type, then the third.");

            equipKey = new DelegatedConfigEntry<KeyboardShortcut>();
            equipKey.ConfigEntry = _instance.Config.Bind<KeyboardShortcut>("General", "EquipShortcut", equipKeyDefault, "Keyboard shortcut to trigger an equip manually.");

            dropInventory=new DelegatedConfigEntry<bool>();
            dropInventory.ConfigEntry = _instance.Config.Bind<bool>("General", "DropInventoryToFit", false, "If the tombstone content won't fit in your inventory, drop your current inventory so you can take the full tombstone content and re-equip.");

            allowEncumbered=new DelegatedConfigEntry<bool>();
            // Checked only after the slot-count test has passed or the inventory has been dropped,
            // so it lifts the weight limit but not the slot limit.
            allowEncumbered.ConfigEntry = _instance.Config.Bind<bool>("General", "AllowEncumbered", false, "Take the content of the tombstone even if it would encumber you and re-equip.");
            
        }
    }
}

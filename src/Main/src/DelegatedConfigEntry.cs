/*
 * Holds a BepInEx config entry and, when built with a callback, subscribes that callback to the
 * entry's SettingChanged as soon as the entry is assigned, so each change passes on the new value.
 * Value and IsKeyPressed read the entry, so it must be assigned first.
 */
using BepInEx.Configuration;
using System;

namespace soldavex.ModSdk
{
    public class DelegatedConfigEntry<T>
    {
        readonly Action<T> onChange;
        ConfigEntry<T> entry;

        public DelegatedConfigEntry()
        {
        }

        public DelegatedConfigEntry(Action<T> onChange)
        {
            this.onChange = onChange;
        }

        public ConfigEntry<T> ConfigEntry
        {
            get { return entry; }
            set
            {
                entry = value;
                if (onChange != null)
                    entry.SettingChanged += (sender, args) => onChange(entry.Value);
            }
        }

        public T Value
        {
            get { return entry.Value; }
        }

        public bool IsKeyPressed()
        {
            return entry.Value is KeyboardShortcut shortcut && shortcut.IsDown();
        }
    }
}

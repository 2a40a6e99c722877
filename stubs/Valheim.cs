// Stand-in for the Valheim game's classes that RequipMe patches and calls, with plain rules of their own.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HitData
{
    public struct DamageTypes
    {
        public float m_blunt, m_slash, m_pierce;
        public float GetTotalBlockableDamage() => m_blunt + m_slash + m_pierce;
    }
}

public class Skills
{
    public enum SkillType { Unarmed, Swords, Knives, Clubs, Polearms, Spears, Blocking, Axes, Bows, Fishing }

    public readonly Dictionary<SkillType, float> m_levels = new Dictionary<SkillType, float>();

    // A skill at level 0 to 100 widens the damage range from 25-50% to 75-100%.
    public void GetRandomSkillRange(out float min, out float max, SkillType skillType)
    {
        m_levels.TryGetValue(skillType, out float level);
        min = 0.25f + level / 200f;
        max = min + 0.25f;
    }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData;

    /// <summary>
    /// Amount and rotation are ignored in this stub, unlike Valheim, which uses them for the
    /// dropped stack and its placement.
    /// </summary>
    public static ItemDrop DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        var drop = new GameObject().AddComponent<ItemDrop>();
        drop.m_itemData = item;
        drop.transform.position = position;
        return drop;
    }

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public int m_quality = 1;
        public bool m_equipped;

        public bool IsEquipable() => m_shared.m_itemType != ItemType.Material && m_shared.m_itemType != ItemType.Consumable;

        public enum ItemType { Material, Consumable, OneHandedWeapon, Bow, Shield, Helmet, Chest, Ammo, Legs, TwoHandedWeapon, Shoulder, Utility }

        public class SharedData
        {
            public string m_name = "";
            public ItemType m_itemType;
            public float m_weight = 1f;
            public float m_armor, m_armorPerLevel, m_blockPower, m_blockPowerPerLevel;
            public HitData.DamageTypes m_damages, m_damagesPerLevel;
            public Skills.SkillType m_skillType;
        }
    }
}

public class Inventory
{
    public readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    public int m_slots = 32;

    /// <summary>
    /// AddItem here appends without stacking or slot and space checks and returns nothing, unlike
    /// Valheim's, which returns whether the item was added.
    /// </summary>
    public void AddItem(ItemDrop.ItemData item) => m_inventory.Add(item);
    public ItemDrop.ItemData GetItem(string name) => m_inventory.Find(i => i.m_shared.m_name == name);
    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public List<ItemDrop.ItemData> GetAllItemsInGridOrder() => new List<ItemDrop.ItemData>(m_inventory);
    public List<ItemDrop.ItemData> GetEquippedItems() => m_inventory.FindAll(i => i.m_equipped);
    public int NrOfItems() => m_inventory.Count;
    public int GetEmptySlots() => m_slots - m_inventory.Count;
    public float GetTotalWeight() => m_inventory.Sum(i => i.m_shared.m_weight);
    public void RemoveAll() => m_inventory.Clear();
}

public class Container : MonoBehaviour
{
    public Inventory m_inventory = new Inventory();
    public Inventory GetInventory() => m_inventory;
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    readonly Inventory m_inventory = new Inventory();
    readonly Skills m_skills = new Skills();

    public Inventory GetInventory() => m_inventory;
    public Skills GetSkills() => m_skills;
    public float GetMaxCarryWeight() => 300f;

    // Each item type has one slot: equipping an item takes it from the item of its type worn before.
    public void EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        // Only items of the same type replace each other here, unlike Valheim, where hand items of
        // different types also free each other's slots, such as a bow taking off a one-handed
        // weapon.
        foreach (var worn in m_inventory.GetEquippedItems().FindAll(i => i.m_shared.m_itemType == item.m_shared.m_itemType))
            worn.m_equipped = false;
        item.m_equipped = true;
    }

    public void UnequipAllItems() => m_inventory.GetEquippedItems().ForEach(i => i.m_equipped = false);

    // Called by the host each frame.
    void Update() { }
}

public class TombStone : MonoBehaviour
{
    public Container m_container;

    void Awake() => m_container = gameObject.AddComponent<Container>();

    // The game's part of taking a tombstone: all its items move to the player when they fit.
    public bool Interact(Player player)
    {
        if (!EasyFitInInventory(player))
            return false;
        m_container.GetInventory().GetAllItems().ForEach(player.GetInventory().AddItem);
        m_container.GetInventory().RemoveAll();
        OnTakeAllSuccess();
        return true;
    }

    bool EasyFitInInventory(Player player)
    {
        var inventory = m_container.GetInventory();
        return inventory.NrOfItems() <= player.GetInventory().GetEmptySlots()
            && player.GetInventory().GetTotalWeight() + inventory.GetTotalWeight() <= player.GetMaxCarryWeight();
    }

    void OnTakeAllSuccess() { }
}

// Stand-in for the game: items, their shared data and the player's inventory.
using System.Collections.Generic;
using UnityEngine;

/// <summary>An item lying in the world; its m_itemData describes the item.</summary>
public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public float m_durability;
        /// <summary>Set on items spawned by a cheat.</summary>
        public bool m_cheated;

        /// <summary>What all items of one kind have in common.</summary>
        public class SharedData
        {
            public string m_name = "";
            public bool m_useDurability;
            public float m_useDurabilityDrain = 1f;
            public Attack m_attack = new Attack();
        }
    }
}

/// <summary>A tool's or weapon's use; for a building tool, the stamina of one placement.</summary>
public class Attack
{
    public float m_attackStamina;
}

public class Inventory
{
    public readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public void AddItem(ItemDrop.ItemData item)
    {
        m_inventory.Add(item);
    }

    /// <summary>Items have no quality or world level here, so only the name counts.</summary>
    public int CountItems(string name, int quality = -1, bool matchWorldLevel = true)
    {
        int count = 0;
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            if (item.m_shared.m_name == name)
            {
                count += item.m_stack;
            }
        }
        return count;
    }

    /// <summary>Takes amount items of the name from the stacks, dropping stacks that run empty.</summary>
    public void RemoveItem(string name, int amount)
    {
        for (int i = m_inventory.Count - 1; i >= 0 && amount > 0; i--)
        {
            ItemDrop.ItemData item = m_inventory[i];
            if (item.m_shared.m_name != name)
            {
                continue;
            }
            int taken = Mathf.Min(amount, item.m_stack);
            item.m_stack -= taken;
            amount -= taken;
            if (item.m_stack <= 0)
            {
                m_inventory.RemoveAt(i);
            }
        }
    }

    /// <summary>Whether any item the requirements ask for came from a cheat.</summary>
    public bool ItemCheated(Piece.Requirement[] requirements, int qualityLevel, bool matchWorldLevel)
    {
        foreach (Piece.Requirement req in requirements)
        {
            if (req.m_resItem == null)
            {
                continue;
            }
            foreach (ItemDrop.ItemData item in m_inventory)
            {
                if (item.m_cheated && item.m_shared.m_name == req.m_resItem.m_itemData.m_shared.m_name)
                {
                    return true;
                }
            }
        }
        return false;
    }
}

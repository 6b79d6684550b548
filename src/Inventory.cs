using UnityEngine;

/// <summary>
/// A fixed number of item slots. Every stored Item carries its Slot (this GameObject and its index),
/// empty slots included: an empty slot is an Item with count 0.
/// </summary>
public class Inventory : MonoBehaviour
{
    public new string name; // title shown by the UI, the GameObject keeps its own name
    public int size;
    public Item[] inventory;
    public GameObject owner;
    public ContainerUI containerUI;

    private bool initialized = false;

    public void InitializeInventory(int size, string name, GameObject owner)
    {
        this.size = size;
        this.name = name;
        this.owner = owner;

        inventory = new Item[size];
        for (int i = 0; i < size; i++)
        {
            inventory[i] = new Item(new Slot(gameObject, i));
        }

        initialized = true;
        Debug.Log("(Inventory) Initialized " + name + " with " + size + " slots");
    }

    public bool Initialized()
    {
        return initialized;
    }

    // Adds amount (-1: all) of the item, first onto stacks of the same kind, then into empty slots.
    // Returns how many were taken; those are removed from the item's own slot if it has one.
    public int AddItem(Item item, int amount = -1)
    {
        if (item.IsNull())
        {
            return 0;
        }

        amount = (amount == -1 || amount > item.instanceData.count) ? item.instanceData.count : amount;
        int maxStackSize = item.internalData.maxStackSize;
        int left = amount;

        // Fill stacks of the same kind
        for (int i = 0; i < size && left > 0; i++)
        {
            if (!IsSlotOf(item, i) && !inventory[i].IsNull() && inventory[i].CanStack(item))
            {
                int moved = Mathf.Min(left, maxStackSize - inventory[i].instanceData.count);
                if (moved > 0)
                {
                    inventory[i].instanceData.count += moved;
                    left -= moved;
                }
            }
        }

        // Then empty slots
        for (int i = 0; i < size && left > 0; i++)
        {
            if (inventory[i].IsNull() && !IsSlotOf(item, i))
            {
                int moved = Mathf.Min(left, maxStackSize);
                SetItem(i, item, moved);
                left -= moved;
            }
        }

        int taken = amount - left;
        if (taken > 0 && item.HasSlot())
        {
            item.GetInventory().RemoveItem(item.slot.index, taken);
        }

        UpdateInventoryUI();
        return taken;
    }

    // Moves amount (-1: all) of the item from its slot into index: into an empty slot or onto the same
    // kind up to the max stack size; a different item is swapped with it when swap is true. What does
    // not fit stays where it was.
    public void AddItemAtIndex(Item item, int index, int amount, bool swap)
    {
        if (item.IsNull() || IsSlotOf(item, index))
        {
            return;
        }

        amount = (amount == -1 || amount > item.instanceData.count) ? item.instanceData.count : amount;
        Item destination = inventory[index];

        if (destination.IsNull())
        {
            SetItem(index, item, amount);
        }
        else if (destination.CanStack(item))
        {
            amount = Mathf.Min(amount, item.internalData.maxStackSize - destination.instanceData.count);
            if (amount <= 0)
            {
                return;
            }
            inventory[index].instanceData.count += amount;
        }
        else
        {
            if (!swap || !item.HasSlot())
            {
                return;
            }

            // Swap whole stacks, each slot keeps its own Slot
            Inventory source = item.GetInventory();
            int sourceIndex = item.slot.index;
            SetItem(index, item, item.instanceData.count);
            source.SetItem(sourceIndex, destination, destination.instanceData.count);

            Debug.Log("(Inventory) Swapped " + source.name + "[" + sourceIndex + "] with " + name + "[" + index + "]");
            source.UpdateInventoryUI();
            UpdateInventoryUI();
            return;
        }

        if (item.HasSlot())
        {
            item.GetInventory().RemoveItem(item.slot.index, amount);
        }

        UpdateInventoryUI();
    }

    // Removes count (-1: all) items from the slot
    public void RemoveItem(int index, int count = -1)
    {
        if (count == -1 || count >= inventory[index].instanceData.count)
        {
            inventory[index] = new Item(new Slot(gameObject, index));
        }
        else
        {
            inventory[index].instanceData.count -= count;
        }

        UpdateInventoryUI();
    }

    public Item GetItem(int index)
    {
        return inventory[index];
    }

    public bool HasItem(int index)
    {
        return !inventory[index].IsNull();
    }

    // Drops count (-1: all) items of the slot into the world at dropLocation, or at the owner when null
    public void DropItem(int index, int count, Transform dropLocation)
    {
        Item item = inventory[index];
        if (item.IsNull())
        {
            return;
        }

        count = (count == -1 || count > item.instanceData.count) ? item.instanceData.count : count;

        // A slotless copy: the manager would empty the whole slot of an item that has one
        Item droppedItem = new Item(item, false);
        droppedItem.instanceData.count = count;

        Vector3 position = dropLocation != null ? dropLocation.position : owner.transform.position;
        GameObject.Find("Game").GetComponent<ItemObjectManager>().DropItem(droppedItem, position);
        Debug.Log("(Inventory) Dropped " + count + " " + item.internalData.name + " from " + name);

        RemoveItem(index, count);
    }

    // Refreshes the container view when it is shown and shows this inventory
    public void UpdateInventoryUI()
    {
        if (containerUI != null && containerUI.inventory == this && containerUI.gameObject.activeInHierarchy)
        {
            containerUI.UpdateUI();
        }
    }

    // Stores count of the item at index, with this slot
    private void SetItem(int index, Item item, int count)
    {
        item.slot = new Slot(gameObject, index);
        item.instanceData.count = count;
        inventory[index] = item;
    }

    private bool IsSlotOf(Item item, int index)
    {
        return item.slot.parentObject == gameObject && item.slot.index == index;
    }
}

using UnityEngine;


public struct Item
{
    public ItemInternalData internalData;
    public ItemInstanceData instanceData;
    public Slot slot; // this may act to point to another ItemData if the itemData is from an inventory

    public Item(ItemInternalData internalData, ItemInstanceData instanceData=default(ItemInstanceData))
    {
        this.internalData = internalData;
        this.instanceData = instanceData;

        int count = this.instanceData.count;
        int maxStackSize = this.internalData.maxStackSize;
        // Count is capped at the stack limit. For example, count 8 with maxStackSize 5 becomes 5.
        this.instanceData.count = (maxStackSize == -1 || count > maxStackSize) ? maxStackSize : count;

        this.slot = default(Slot); // default
    }

    // this is to generate placeholders
    public Item(Item itemData, bool placeholder=false)
    {
        // This copies every field, then clears slot so the placeholder does not refer back to the
        // source slot.
        this = itemData;
        this.instanceData.placeholder = placeholder;
        this.slot = default(Slot);
    }

    // this is for creating items from scratch
    public Item(int id, int count=1, string displayName="", bool placeholder=false)
    {
        this.internalData = ItemDB.GetItem(id);
        // ItemDB.GetItem throws for an unknown id. The count is raised to at least 1.
        this.instanceData = new ItemInstanceData(count, displayName, placeholder);

        this.slot = default(Slot);
    }

    // this is for creating an item from scratch, but with an ItemInstanceData to specify things different than default
    public Item(int id, ItemInstanceData instanceData)
    {
        this.internalData = ItemDB.GetItem(id);
        this.instanceData = instanceData;

        this.slot = default(Slot);
    }

    // this is for item destinations (item wont take data from slot)
    public Item(Slot slot)
    {
        // Only the slot is set. Count stays 0, so IsNull reports this item as empty.
        this.slot = slot;
        this.instanceData = default(ItemInstanceData);
        this.internalData = default(ItemInternalData);
    }

    public bool CanStack(Item itemData)
    {
        // Stacking needs the same internal data and display name, and neither item may be a
        // placeholder.
        if (internalData.Equals(itemData.internalData) && instanceData.displayName == itemData.instanceData.displayName &&
            !instanceData.placeholder && !itemData.instanceData.placeholder) // not placeholders
        {
            return true;
        }
        return false;
    }

    public bool IsNull()
    {
        if (!instanceData.placeholder) { // placeholders represent items that "exist", but arent actually there (for moving items)
            // An item is empty if it is all default, if its id is -1 or if its count is 0.
            return Equals(default(Item)) || internalData.id == -1 || instanceData.count == 0;
        }
        // Placeholders are never empty, even with a count of 0.
        return false;
    }

    public bool HasSlot()
    {
        // A negative index means no slot, even with a parent.
        return (slot.parentObject != null && slot.index >= 0);
    }

    public GameObject GetParentInventory()
    {
        return slot.parentObject;
    }

    public Inventory GetInventory()
    {
        if (slot.parentObject != null) {
            return slot.parentObject.GetComponent<Inventory>();
        }
        return null;
    }

    public void Drop(int count=-1, Transform dropLocation=null)
    {
        // Dropping only happens for a non-empty item that sits in a slot.
        if (IsNull() == false && HasSlot()) {
            GetInventory().DropItem(slot.index, count, dropLocation);
        }
    }
}

public struct ItemInternalData
{
    public static readonly int defaultMaxStackSize = 5;

    public readonly int id;
    public readonly string name;
    public readonly string spritePath;
    public readonly int maxStackSize; // -1 signifies default

    public ItemInternalData(int id, string name, string spritePath, int maxStackSize=-1)
    {
        this.id = id;
        this.name = name;
        this.spritePath = spritePath;
        // Any negative argument, including -1, is stored as 5, so the stored limit is never
        // negative.
        this.maxStackSize = (maxStackSize < 0) ? defaultMaxStackSize : maxStackSize;
    }
}

public struct ItemInstanceData
{
    /* Contains instance-specific item data, from which item instances can be created by adapting an
     * ItemInternalData to the ItemInstanceData specification implicitly or explicitly. Allows for different
     * items to look different. If InstanceData is default, the ItemInternalData which represents the item
     * ID should be used by default as a sensible starting point/archetype
     */

    public int count;
    public string displayName;
    public bool placeholder;

    public ItemInstanceData(int count, string displayName="", bool placeholder=false)
    {
        // Counts below 1 become 1, so 0 becomes 1. A default ItemInstanceData still holds 0.
        this.count = (count < 1) ? 1 : count;
        this.displayName = displayName;
        this.placeholder = placeholder;
    }
}

public struct Slot
{
    public int index;
    public GameObject parentObject;

    public Slot(GameObject parentObject, int index)
    {
        this.index = index;
        this.parentObject = parentObject;
    }

    public Inventory GetInventory()
    {
        if (parentObject != null) {
            return parentObject.GetComponent<Inventory>();
        }
        return null;
    }

    public bool HasItem()
    {
        // An index of -1 counts as no slot before the inventory is asked.
        return (parentObject != null && index != -1 && GetInventory().HasItem(index));
    }

    public Item GetItem()
    {
        if (parentObject != null) {
            return GetInventory().GetItem(index);
        }
        // Without a parent this returns the default Item, which IsNull treats as empty.
        return default(Item);
    }
}

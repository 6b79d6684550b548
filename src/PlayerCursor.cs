using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Drag-and-drop cursor. It holds one item in a one-slot Inventory, and keeps a "placeholder" item
/// that remembers the source slot, so the item can be returned or the dimmed source slot cleared.
/// </summary>
public class PlayerCursor : MonoBehaviour
{
    public GameObject player;
    public Image icon;
    public Text itemCountText;

    private Color itemCountColor = Color.white;
    private Color itemCountColorFull = Color.yellow;

    public Inventory container;

    public Item placeholder = new Item();

    private Vector3 mousePosition;
    private bool mouseIsOnUI;
    private GameObject hoveredObject;

    void Start()
    {
        container = GetComponent<Inventory>();
    }

    /// <summary>
    /// Must run after player is set, and only once. Start must already have fetched container.
    /// </summary>
    public void InitializeContainer()
    {
        if (player == null)
        {
            Debug.LogError("(Cursor) Failed to initialize cursor item container. Player hasn't been set yet.");
            return;
        }

        if (container.Initialized())
        {
            Debug.LogError("(Cursor) Tried to initialize cursor item container that was already initialized.");
            return;
        }

        container.InitializeInventory(1, "Cursor", player.gameObject);
    }

    void Update()
    {
        // The cursor is a screen-space UI element placed at the mouse each frame.
        transform.position = Input.mousePosition;
    }

    /// <summary>
    /// Dropping is done in LateUpdate, after the UI hover callbacks have updated hoveredObject this
    /// frame. Layer 5 is Unity's built-in UI layer.
    /// </summary>
    void LateUpdate()
    {
        // Player is currently holding something
        if (container.Initialized() && IsHoldingItem())
        {
            if (Input.GetMouseButtonDown(0))
            {
                // Left click outside UI
                if (hoveredObject == null || hoveredObject.layer != 5) // drop object
                {
                    Debug.Log($"(Cursor) Attempting to drop item");
                    GetItem().Drop(-1, player.transform);
                    // After dropping, the cursor slot is refreshed from whatever the held item's
                    // slot now reports, so a partial drop leaves the remainder held.
                    container.inventory[0] = GetItem().slot.GetItem();

                    UpdateUI();
                    return;
                }
            }

            if (Input.GetMouseButtonDown(1))
            {
                // Right click outside of UI
                if (hoveredObject == null || hoveredObject.layer != 5) // drop object
                {
                    Debug.Log($"(Cursor) Attempting to drop one item");
                    GetItem().Drop(1, player.transform);
                    container.inventory[0] = GetItem().slot.GetItem();

                    UpdateUI();
                }
            }
        }
    }

    public void OnHoverItem(GameObject obj)
    {
        if (hoveredObject != obj)
        {
            // object is item OR player is close enough to it
            if (obj.layer == 5 || Vector3.Distance(player.transform.position, obj.transform.position) <= PlayerData.interactRange)
            {
                Debug.Log($"(Cursor) Hovering on: {obj.name}");
                hoveredObject = obj;
            }
        }
    }

    public void OnUnHoverItem(GameObject obj)
    {
        if (hoveredObject == obj)
        {
            hoveredObject = null;
        }
    }

    public void OnLeftClick(InventorySlot inventorySlot)
    {
        if (IsHoldingItem())
        {
            Debug.Log($"(Cursor) Slot: {inventorySlot.item.slot.parentObject}");
            PlaceItem(inventorySlot.item.slot);
        }
        else if (inventorySlot.HasItem())
        {
            PickupItem(inventorySlot.item);
        }
        else
        {
            Debug.Log("(Cursor) Not holding item and item not in destination slot");
        }
    }
    public void OnLeftClick(Interactable interactable)
    {
        PlaceItem(interactable.GetComponent<Inventory>());
    }

    public void OnRightClick(InventorySlot inventorySlot)
    {
        if (IsHoldingItem())
        {
            PlaceItem(inventorySlot.item.slot, 1);
        }
        else if (inventorySlot.HasItem())
        {
            PickUpHalf(inventorySlot);
        }
    }

    public void PickUpHalf(InventorySlot inventorySlot)
    {
        if(IsHoldingItem())
        {
            return;
        }

        // Takes the larger half. For example, 7 gives 3 + 1 = 4 picked up, leaving 3 in the slot.
        int pickupAmount = inventorySlot.item.instanceData.count / 2 + inventorySlot.item.instanceData.count % 2;

        PickupItem(inventorySlot.item, pickupAmount);

        if(IsHoldingItem())
        {
            placeholder = inventorySlot.item;
        }
        
        UpdateUI();
    }

    // |-Functions below are all Inventory function wrappers requiring only 1 item-|
    // item null check
    public bool IsHoldingItem()
    {
        return !GetItem().IsNull();
    }

    // get item in first cursor inventory slot
    public Item GetItem()
    {
        return container.inventory[0];
    }

    // add item to cursor - moves item from its slot into the cursor slot
    public void PickupItem(Item itemToPickup, int amount = -1)
    {
        if (itemToPickup.IsNull())
        {
            Debug.LogWarning("(Cursor) Tried to pick up null item");
            return;
        }

        if (!itemToPickup.HasSlot())
        {
            Debug.LogError("(Cursor) Tried to pick up item without parent inventory");
            return;
        }

        // Must add descriptor to itemToPickup!
        Slot placeholderSlot = itemToPickup.slot;

        container.AddItemAtIndex(itemToPickup, 0, amount, true);

        if (!IsHoldingItem())
        {
            Debug.LogError("(Cursor) Error adding item to cursor slot");
            return;
        }

        // Set placeholder to placeholder slot - placeholder is updated to slot with count reduced if only moving a portion
        itemToPickup = placeholderSlot.GetItem();
        placeholder = itemToPickup;

        // Create new placeholder object if this was the last item in the slot
        if (itemToPickup.IsNull())
        {
            Debug.Log($"(Cursor) Creating placeholder at slot: {placeholderSlot.index} - {placeholderSlot.parentObject.name}");
            placeholder = GetItem();
            placeholder.instanceData.placeholder = true;
            placeholder.slot = placeholderSlot;
        }
        
        placeholderSlot.GetInventory().UpdateInventoryUI();
        
        UpdateUI();
    }

    // place item in other slot in the cursor or the destination inventory
    public void PlaceItem(Slot destinationSlot, int amount = -1)
    {
        if(!IsHoldingItem())
        {
            return;
        }

        amount = amount == -1 ? GetItem().instanceData.count : amount;
        destinationSlot.GetInventory().AddItemAtIndex(GetItem(), destinationSlot.index, amount, true);

        if (IsHoldingItem()) 
        {
            Debug.Log("(Cursor) Placed item from cursor. Holding a new item?");

            // Update placeholder item if not null
            if (!placeholder.IsNull() && placeholder.instanceData.placeholder)
            {
                UpdatePlaceholder();
            }
        } else // otherwise we didn't add the instance to any existing placeholder, create new placeholder - maybe we just added ALL of the items? so we need to update the inventory
        {
            Slot slot = placeholder.slot;
            placeholder = new Item();
            slot.GetInventory().UpdateInventoryUI();
        }
        
        UpdateUI();
    }

    public void PlaceItem(Inventory inventory, int amount = -1)
    {
        if (!IsHoldingItem() || inventory == null)
        {
            return;
        }

        // The inventory takes what fits; UpdateUI clears the placeholder once nothing is held
        inventory.AddItem(GetItem(), amount);
        UpdateUI();
    }

    // Put item back in placeholder slot, or in original slot if for some reason no placeholder is found
    public void PutItemBack()
    {
        if (IsHoldingItem())
        {
            if (!placeholder.HasSlot())
            {
                Debug.LogError("(Cursor) Tried to place item back in original destination without a placeholder item");
                return;
            }

            if (!placeholder.IsNull())
            {
                // Delete placeholder if its still in the inventory we're returning it to
                if(placeholder.instanceData.placeholder)
                {
                    if (placeholder.slot.GetItem().IsNull())
                    {
                        placeholder.GetInventory().RemoveItem(placeholder.slot.index);
                    }
                }
                
                // inventory's AddItemAtIndex will also delete the item from the cursor slot (inventory[0]), so no need to call the cursor removeItem
                placeholder.GetInventory().AddItemAtIndex(GetItem(), placeholder.slot.index, -1, false);
            }
            else
            {
                Debug.LogError($"(Cursor) Missing placeholder?");
                return;
            }

            if(IsHoldingItem())
            { // Drop item if holding more than placed
                GetItem().Drop();
            }

            RemovePlaceholder();

            UpdateUI();
        }
    }

    // Update icon and text
    public void UpdateUI()
    {
        if (IsHoldingItem())
        {
            icon.enabled = true;
            itemCountText.enabled = true;
            icon.sprite = Resources.Load(GetItem().internalData.spritePath, typeof(Sprite)) as Sprite;
            itemCountText.text = GetItem().instanceData.count.ToString();
            // The count turns yellow once the stack reaches maxStackSize.
            itemCountText.color = GetItem().instanceData.count < GetItem().internalData.maxStackSize ? itemCountColor : itemCountColorFull;
        }
        else
        {
            icon.sprite = null;
            icon.enabled = false;
            itemCountText.enabled = false;
            
            if(!placeholder.IsNull() && placeholder.instanceData.placeholder)
            {
                placeholder.slot.GetInventory().RemoveItem(placeholder.slot.index);
            }

            placeholder = new Item();
        }
    }

    // Update cursor item placeholder
    private void UpdatePlaceholder()
    {
        // Skip if not holding or there's no placeholder
        if (!IsHoldingItem() || placeholder.IsNull())
        {
            return;
        }

        // Change placeholder item sprite
        if (!placeholder.IsNull() && placeholder.instanceData.placeholder)
        {
            placeholder.internalData = GetItem().internalData;
        }

        placeholder.GetInventory().UpdateInventoryUI();
    }

    // Remove placeholder from original handle
    public void RemovePlaceholder()
    {
        Inventory inventory = placeholder.GetInventory();

        placeholder = new Item();

        inventory.UpdateInventoryUI();
    }

    // Sets placeholder as permanent and disables dimming
    public void SetPlaceholderSlotFilled()
    {
        if(!placeholder.IsNull())
        {
            placeholder.instanceData.placeholder = false;
        }
    }

    // Sets placeholder as transient and enables dimming
    public void SetPlaceholderSlotNotFilled()
    {
        if (!placeholder.IsNull())
        {
            placeholder.instanceData.placeholder = true;
        }
    }
}

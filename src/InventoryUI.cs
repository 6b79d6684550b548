/*
 * Displays one Inventory as a grid of slot widgets sized to fit it. OpenUI binds an inventory,
 * sets the title, matches the slot count to the inventory's size, then copies each item into its
 * slot. ResizeInventory reuses, re-enables or instantiates slots from the prefab, and disables
 * surplus ones instead of destroying them. ResizeInventoryUI then sizes the panel from the current
 * size, so it must run after ResizeInventory.
 */
using UnityEngine;
using UnityEngine.UI;


[System.Serializable]
public class InventoryUI : ContainerUI
{
    private int startSize = 20;

    public Game game;
    public GameObject itemSlotPrefab;
    private int size;

    public GridLayoutGroup grid;

    void Awake()
    {
        Vector2 spacing = new Vector2(spacingX, spacingY);
        Debug.Log("(InventoryUI) Grid spacing: " + spacing);
        grid.spacing = spacing;
    }

    void Start()
    {
        // Start builds a default grid of startSize slots only when no inventory is bound yet, for
        // example when OpenUI has not already run.
        if (inventory != null) {
            return;
        }
        SetTitle(title);
        ResizeInventory(startSize);
        ResizeInventoryUI();
    }

    public override void OpenUI(Inventory inventoryToDisplay)
    {
        if (inventoryToDisplay == null) {
            return;
        }

        // A different inventory triggers a rebuild, while reopening the same one only refreshes
        // the items.
        if (inventory != inventoryToDisplay) {
            inventory = inventoryToDisplay;
            inventory.containerUI = this;
            SetTitle(inventory.name);
            ResizeInventory(inventory.size);
            ResizeInventoryUI();
        }

        UpdateUI();

        gameObject.SetActive(true);
    }

    public override void UpdateUI()
    {
        // The loop expects both the inventory and inventorySlots to hold at least size entries.
        for (int i = 0; i < size; i++) {
            Item item = inventory.GetItem(i);
            inventorySlots[i].AddItem(item);
        }
    }

    public void ResizeInventory(int newSize)
    {
        if (size == newSize) {
            return;
        }

        if (newSize > size) {
            for (int i = size; i < newSize; i++) {
                // Slots past the old size but still in the list were disabled by an earlier
                // shrink, so they are re-enabled. Shrinking 20 to 10 disables slots 10-19, and
                // growing to 25 re-enables those and creates 20-24.
                if (i < inventorySlots.Count) {
                    inventorySlots[i].Enable();
                } else {
                    InventorySlot newInventorySlot = Instantiate(itemSlotPrefab).GetComponent<InventorySlot>();
                    newInventorySlot.cursor = cursor;
                    newInventorySlot.game = game;
                    // Passing false keeps the prefab's local layout under the grid instead of
                    // preserving its world position.
                    newInventorySlot.transform.SetParent(itemSlotContainer.transform, false);
                    inventorySlots.Add(newInventorySlot);
                }
            }
        } else if (newSize < size) {
            Debug.Log("Decreasing size to: " + newSize + " from: " + size);
            for (int i = newSize; i < size; i++) {
                inventorySlots[i].Disable();
            }
        }

        size = newSize;

        Debug.Log("(InventoryUI) New inventory size: " + size);
    }

    public void ResizeInventoryUI()
    {
        int numItemsX, numItemsY;
        numItemsX = numItemsPerRow;
        // This is ceiling division: 20 slots at 8 per row give 19/8+1 = 3 rows. A size of 0 still
        // yields 1 row, because -1/8 truncates to 0.
        numItemsY = ((size - 1) / numItemsPerRow) + 1;

        Debug.Log("(InventoryUI) numItemsX: " + numItemsX + " numItemsY: " + numItemsY);

        RectTransform rectTransform = GetComponent<RectTransform>();

        // The width is the padding plus every item plus the gaps between items.
        int width = paddingLeft + paddingRight + numItemsX * itemSpriteSize + (numItemsX - 1) * spacingX;
        int height = paddingTop + paddingBottom + numItemsY * itemSpriteSize + (numItemsY - 1) * spacingY;
        rectTransform.sizeDelta = new Vector2(width, height);
    }
}

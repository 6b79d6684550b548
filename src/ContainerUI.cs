using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base of the views that show an Inventory as a grid of InventorySlots.
/// </summary>
public abstract class ContainerUI : MonoBehaviour
{
    public Inventory inventory;

    public string title;
    public Text titleText;

    public List<InventorySlot> inventorySlots = new List<InventorySlot>();
    public PlayerCursor cursor;
    public GameObject itemSlotContainer; // parent of the slots

    // Layout, in pixels
    public int numItemsPerRow = 5;
    public int itemSpriteSize = 50;
    public int spacingX = 5;
    public int spacingY = 5;
    public int paddingLeft = 10;
    public int paddingRight = 10;
    public int paddingTop = 10;
    public int paddingBottom = 10;

    public abstract void OpenUI(Inventory inventoryToDisplay);

    public abstract void UpdateUI();

    public void CloseUI()
    {
        gameObject.SetActive(false);
    }

    public void SetTitle(string title)
    {
        this.title = title;
        titleText.text = title;
    }

    public float GetUIWidth()
    {
        return GetComponent<RectTransform>().sizeDelta.x;
    }
}

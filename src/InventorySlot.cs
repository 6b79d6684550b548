/*
 * Shows one inventory slot and passes pointer input on to the cursor. AddItem stores the item even
 * when it is empty: an item whose IsNull is true hides the icon and clears and hides the count
 * text, while any other item loads its sprite from Resources by its sprite path and shows its
 * instance count. Clicks go to the cursor's left or right click handler with this slot, and hover
 * passes the slot's GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// One slot of a ContainerUI. Shows its item's sprite and count, and hands clicks and hover to the
/// cursor.
/// </summary>
public class InventorySlot : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    public PlayerCursor cursor;
    public Game game;

    public Item item; // carries its Slot, even when empty

    public Image icon;
    public Text itemCountText;

    public void AddItem(Item newItem)
    {
        item = newItem;

        if (item.IsNull())
        {
            icon.sprite = null;
            icon.enabled = false;
            itemCountText.text = "";
            itemCountText.enabled = false;
            return;
        }

        icon.sprite = Resources.Load(item.internalData.spritePath, typeof(Sprite)) as Sprite;
        icon.enabled = true;
        itemCountText.text = item.instanceData.count.ToString();
        itemCountText.enabled = true;
    }

    public bool HasItem()
    {
        return !item.IsNull();
    }

    public void Enable()
    {
        gameObject.SetActive(true);
    }

    public void Disable()
    {
        gameObject.SetActive(false);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // A middle click matches neither branch, so it is ignored.
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            cursor.OnLeftClick(this);
        }
        else if (eventData.button == PointerEventData.InputButton.Right)
        {
            cursor.OnRightClick(this);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        cursor.OnHoverItem(gameObject);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        cursor.OnUnHoverItem(gameObject);
    }
}

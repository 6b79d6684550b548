/*
 * Arranges three UIPane panels in a row. The middle pane always shows the player's inventory, and
 * the right pane an optional second one. After each open or close, every pane is resized to its
 * content and repositioned so the row stays centred. The left pane is closed here but never
 * opened.
 */
using UnityEngine;

public class InventoryUIManager : MonoBehaviour
{
    public Game game;

    public UIPane paneLeft, paneMiddle, paneRight;
    public PlayerCursor cursor;

    public static float padding = 5f;

    void Start()
    {
    }
    
    void Update()
    {
    }

    public void OpenInventory(Inventory inventory = null)
    {
        paneMiddle.OpenInventory(game.player.inventory);
        
        // The player's own inventory is never shown a second time in the right pane.
        if (inventory != null && inventory != game.player.inventory) {
            paneRight.OpenInventory(inventory);
        }
        ResizeInventoryUI();
    }

    public void CloseInventory(Inventory inventory = null)
    {
        // With a target inventory and the right pane open, only that pane closes and the player's
        // inventory stays up. Otherwise every pane closes.
        if (inventory != null && paneRight.IsEnabled()) {
            paneRight.CloseInventory();
        } else {
            paneRight.CloseInventory();
            paneLeft.CloseInventory();
            paneMiddle.CloseInventory();
        }

        ResizeInventoryUI();
    }

    public void OpenCloseInventory(Inventory inventory = null)
    {
        // This toggles. It opens when nothing is open, or when a target is given while the right
        // pane is closed, such as interacting with a container while the player's inventory is
        // already showing.
        if (!InventoryOpen() || ((inventory != null) && !paneRight.IsEnabled()))
            OpenInventory(inventory);
        else
            CloseInventory(inventory);
    }

    private void ResizeInventoryUI()
    {
        float leftWidth = paneLeft.GetUIWidth(),
            middleWidth = paneMiddle.GetUIWidth(),
            rightWidth = paneRight.GetUIWidth();

        RectTransform rectTest = paneLeft.GetComponent<RectTransform>();
        rectTest.sizeDelta = new Vector2(leftWidth, rectTest.sizeDelta.y);
        rectTest = paneMiddle.GetComponent<RectTransform>();
        rectTest.sizeDelta = new Vector2(middleWidth, rectTest.sizeDelta.y);
        rectTest = paneRight.GetComponent<RectTransform>();
        rectTest.sizeDelta = new Vector2(rightWidth, rectTest.sizeDelta.y);

        // Padding is added only to visible panes, so zero-width panes take no space.
        leftWidth += leftWidth > 0 ? padding : 0;
        middleWidth += middleWidth > 0 ? padding : 0;
        rightWidth += rightWidth > 0 ? padding : 0;

        RectTransform rect = paneLeft.GetComponent<RectTransform>();
        // Each centre is placed so the row stays centred. With padded widths 105, 205 and 0, left
        // sits at -102.5, middle at 52.5 and right at 155, so the row spans -155 to 155.
        rect.localPosition = new Vector3((-rightWidth - middleWidth)/2, rect.localPosition.y, rect.localPosition.z);
        rect = paneMiddle.GetComponent<RectTransform>();
        rect.localPosition = new Vector3((leftWidth - rightWidth)/2, rect.localPosition.y, rect.localPosition.z);
        rect = paneRight.GetComponent<RectTransform>();
        rect.localPosition = new Vector3((leftWidth + middleWidth)/2, rect.localPosition.y, rect.localPosition.z);
    }

    public bool InventoryOpen()
    {
        return paneLeft.IsEnabled() || paneMiddle.IsEnabled() || paneRight.IsEnabled();
    }
}

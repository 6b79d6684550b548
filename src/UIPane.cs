/*
 * Shows or hides the pane's GameObject and passes inventory opening and closing on to its
 * container UI. The pane reports the container's width only while it is active.
 */
using UnityEngine;

public class UIPane : MonoBehaviour
{
    public InventoryUIManager inventoryUIManager;
	public ContainerUI containerUI;

    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    public float GetUIWidth()
    {
        return IsEnabled() ? containerUI.GetUIWidth() : 0;
    }

    public void Enable()
    {
        gameObject.SetActive(true);
    }

    public void Disable() {
        gameObject.SetActive(false);
    }

    public bool IsEnabled() {
        // Reads activeSelf, so a pane under an inactive parent still counts as enabled.
        return gameObject != null ? gameObject.activeSelf : false;
    }

    public void OpenInventory(Inventory inventory)
    {
        Enable();
		containerUI.OpenUI(inventory);
    }

    public void CloseInventory()
    {
        Disable();
        containerUI.CloseUI();
    }
}

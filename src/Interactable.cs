using UnityEngine;
using Mirror;

/// <summary>
/// Base of every object the player can hover and click. Objects with an inventorySize above 0 get an
/// Inventory of that size on the same GameObject.
/// </summary>
public abstract class Interactable : NetworkBehaviour
{
    public Game game;
    public Outline outlineScript;

    public int inventorySize = 0;
    protected Inventory inventory;

    protected virtual void Awake()
    {
        game = GameObject.Find("Game").GetComponent<Game>();

        if (inventorySize > 0)
        {
            inventory = GetComponent<Inventory>();
            if (inventory == null)
            {
                inventory = gameObject.AddComponent<Inventory>();
            }
            inventory.InitializeInventory(inventorySize, name, gameObject);
        }
    }

    protected virtual void Start()
    {
    }

    protected virtual void Update()
    {
    }

    public abstract void OnLeftClick();

    public abstract void OnRightClick();

    public virtual void OnMouseHover()
    {
        HighlightObject();
        game.inventoryUIManager.cursor.OnHoverItem(gameObject);
    }

    public virtual void OnMouseUnHover()
    {
        UnHighlightObject();
        game.inventoryUIManager.cursor.OnUnHoverItem(gameObject);
    }

    protected virtual void HighlightObject()
    {
        outlineScript.enabled = true;
    }

    protected virtual void UnHighlightObject()
    {
        outlineScript.enabled = false;
    }

    // Opens this object's inventory beside the player's, or closes it
    public void OpenInventory()
    {
        game.inventoryUIManager.OpenCloseInventory(inventory);
    }

    // Moves the item (or amount of it) out of its slot into this object's inventory
    public void AddItemToInventory(Item item, int amount = -1)
    {
        if (inventory == null)
        {
            Debug.Log("(Interactable) " + name + " has no inventory to add items to");
            return;
        }

        int added = inventory.AddItem(item, amount);
        Debug.Log("(Interactable) Added " + added + " items to " + name);
    }
}

/*
 * Represents an item lying in the world, holding a synced Item. A click sends a pickup request to
 * the server, directly when this instance is the server and otherwise through a command. The
 * server adds as much as fits into the destination's Inventory, subtracts the taken amount, and
 * removes the object once its count reaches zero. While the object is highlighted, a floating name
 * box follows it and faces the camera.
 */
using UnityEngine;
using UnityEngine.UI;
using Mirror;


public class ItemObject : Interactable
{
    private float nameHeightOffset = 1f;
    /// <summary>
    /// The hook updates the name label on clients when the server changes the item.
    /// </summary>
    [SyncVar (hook="OnSyncItem")] public Item item; // contains reference to item data
    public GameObject itemNameBox;
    public Text itemNameText;

    private bool claimed;
    
    protected override void Start()
    {
        base.Start();

        if (itemNameBox != null) {
            // Copying the camera's rotation makes the label face the viewer.
            itemNameBox.transform.rotation = game.cameraScript.transform.rotation;

            itemNameText.text = item.internalData.name;
            // The label stays hidden until the object is highlighted.
            itemNameBox.SetActive(false);
        }
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
    }

    protected override void Update()
    {
        base.Update();

        if (itemNameBox != null && itemNameBox.activeSelf) {
            itemNameBox.transform.position = transform.position + new Vector3(0, nameHeightOffset, 0);
            itemNameBox.transform.rotation = game.cameraScript.transform.rotation;
        }
    }

    private void OnSyncItem(Item oldItem, Item newItem)
    {
        if (itemNameText != null) {
            itemNameText.text = newItem.internalData.name;
        }
    }

    public override void OnLeftClick()
    {
        PickUp(game.player.gameObject);
    }

    public override void OnRightClick()
    {
        OnLeftClick();
    }

    // "destination" is reference to player body gameObject, not inventory (gameObject because networking yucky)
    private void PickUp(GameObject destination)
    {
        // A host runs the server logic directly. A pure client must send a command so that it
        // executes on the server.
        if (isServer) {
            ServerPickUp(destination);
        } else {
            CmdPickUp(destination);
        }
    }

    // to overcome Networking scripting limitations, play a hot-potato of sorts, where intermediary functions handle different parts
    [Command (ignoreAuthority=true)]
    void CmdPickUp(GameObject destination)
    {
        // ignoreAuthority lets clients that don't own this object send the command.
        ServerPickUp(destination);
    }

    [Server]
    private void ServerPickUp(GameObject destination)
    {
        // An id outside the catalogue means no usable item is attached.
        if (!ItemDB.HasItem(item.internalData.id)) {
            Debug.Log("(ItemObject) Tried to pick up item object with no item attached");
            return;
        }

        Inventory inventory = destination.GetComponent<Inventory>();
        if (inventory == null) {
            Debug.LogError("(ItemObject) Tried to pickup item into null inventory");
            return;
        }

        // AddItem reports how many it took, and the remainder stays in the world. With a count of
        // 5 and 3 taken, 2 remain and the object survives.
        int takenAmount = inventory.AddItem(item);

        item.instanceData.count -= takenAmount;
        Debug.Log("(ItemObject) Picked up " + takenAmount + " items. New count: " + item.instanceData.count);

        // Only a count of exactly zero removes the object from the server and from clients.
        if (item.instanceData.count == 0) {
            claimed = true;
            Destroy(gameObject);
            NetworkServer.UnSpawn(gameObject);
        }
    }


    protected override void HighlightObject()
    {
        base.HighlightObject();
        // The box is shown only when there is a name to display.
        if (itemNameBox != null && itemNameText.text != "") {
            itemNameBox.SetActive(true);
        }
    }

    protected override void UnHighlightObject()
    {
        base.UnHighlightObject();
        if (itemNameBox != null) {
            itemNameBox.SetActive(false);
        }
    }
}

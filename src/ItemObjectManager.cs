/*
 * Drops an item into the world as a networked pickup object. DropItem runs on the server directly
 * or through a command. The server spawns the prefab at the given position, attaches the item, and
 * then removes it from its inventory slot if it has one.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;

public class ItemObjectManager : NetworkBehaviour
{

    private List<ItemObject> itemObject = new List<ItemObject>();
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void DropItem(Item item, Vector3 position) {
        if (isServer) {
            ServerDropItem(item, position);
        } else {
            CmdDropItem(item, position);
        }
    }

    [Command(ignoreAuthority = true)]
    private void CmdDropItem(Item item, Vector3 position)
    {
        ServerDropItem(item, position);
    }

    [Server]
    private void ServerDropItem(Item item, Vector3 position) {
        Debug.Log("(ItemObjectManager) Trying to drop object");
        GameObject obj = GameObject.Instantiate(Resources.Load("ItemObjectPrefab", typeof(GameObject)) as GameObject);
        ItemObject itemObject = obj.GetComponent<ItemObject>();
        obj.transform.position = position;
        NetworkServer.Spawn(obj);
        itemObject.item = item;
        if (item.HasSlot()) {
            // The slot index is read from the item itself, so the item must still reference its
            // old slot at this point.
            item.GetInventory().RemoveItem(item.slot.index, -1);
        }
    }



}

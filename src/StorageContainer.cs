/*
 * An Interactable that passes left clicks to the inventory cursor with itself as target and opens
 * its inventory on right click.
 */
using UnityEngine;

public class StorageContainer : Interactable
{    
    protected override void Start()
    {
        base.Start();
    }

    // Update is called once per frame
    protected override void Update()
    {
        base.Update();
    }

    public override void OnLeftClick()
    {
        game.inventoryUIManager.cursor.OnLeftClick(this);
    }

    public override void OnRightClick()
    {
        OpenInventory();
    }
}

/*
 * Lets a player collect a networked world object with a left click. PickUp runs the pickup on the
 * server, either directly or through a command, then gives the item to the player and removes the
 * object.
 */
using UnityEngine;
using Mirror;

public class CanPickUp : Interactable
{
    public Item itemToPickUp;

    protected override void Start() {
        base.Start();
    }

    protected override void Update() {
        base.Update();
    }


    public void PickUp(Player player) {
        if (isServer) {
            ServerPickUp(player);
        } else {
            CmdPickUp(player);
        }
    }
    
    /// <summary>
    /// ignoreAuthority lets any client send this, even for an object it does not own.
    /// </summary>
    [Command(ignoreAuthority = true)]
    private void CmdPickUp(Player player) 
    {
        ServerPickUp(player);
    }

    [Server]
    private void ServerPickUp(Player player) 
    {
        player.PickUp(itemToPickUp);
        Destroy(gameObject);
        NetworkServer.UnSpawn(gameObject);
    }

    public override void OnLeftClick() {
        PickUp(game.player);
    }

    public override void OnRightClick() {
    }
}

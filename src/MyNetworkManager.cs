/*
 * On the server, spawns one shared world when the first player joins, then a player object for
 * each connection.
 */
using UnityEngine;
using Cinemachine;
using Mirror;


public class MyNetworkManager : NetworkManager
{
    public GameObject gameObj;
    private Game game;
    public GameObject worldPrefab;
    private GameObject worldObject;
    private World world;
   
    public override void Start()
    {
        base.Start();
        game = gameObj.GetComponent<Game>();
    }

    public override void OnServerAddPlayer(NetworkConnection conn)
    {
        Debug.Log("NetworkManager: Adding player to server. Num players: " + (numPlayers+1));

        // numPlayers counts players before this one is added, so 0 means this is the first.
        if (numPlayers == 0) {
            Debug.Log("NetworkManager: Creating world");
            CreateWorld();
        }

        // Later joins reuse the worldObject stored by the first join's CreateWorld.
        worldObject.name = "World";
        CreatePlayer(conn);
    }

    private void CreateWorld()
    {
        Debug.Log("(NetworkManager) Creating world");

        worldObject = Instantiate(worldPrefab);
        world = worldObject.GetComponent<World>();

        NetworkServer.Spawn(worldObject);
    }

    private void CreatePlayer(NetworkConnection conn)
    {
        Debug.Log("(NetworkManager) Creating player");
        GameObject playerObject = Instantiate(playerPrefab);
        Player player = playerObject.GetComponent<Player>();

        // This spawns the object on clients and makes it the connection's player.
        NetworkServer.AddPlayerForConnection(conn, playerObject);
    }
}

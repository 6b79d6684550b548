/*
 * Keeps Mirror client authority over a networked object moving between connections, and re-parents
 * moving objects under the chunk they occupy. On enable, the server side with hostPriority set
 * claims authority for the host connection. Every other case sends a request that the server
 * grants to the host, or to any requester while the server's copy is inactive and unowned. When
 * the owner disables its copy, the server strips authority and broadcasts an RPC so each client
 * with an active copy requests it again. Objects in enableWithAuthority are switched on only where
 * the local side holds authority.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class AuthorityManager : NetworkBehaviour
{
    private Game game;
    private NetworkIdentity networkId;

    /// <summary>
    /// Starts true, so an OnEnable that runs before Start still requests authority; Start then sets
    /// it false for objects tagged Player.
    /// </summary>
    private bool canChangeAuth = true;
    public bool hostPriority = true;
    public bool canBeAssignedToChunk = true;
    public List<GameObject> enableWithAuthority = new List<GameObject>();
    /// <summary>
    /// Chunk last applied by RpcMoveChunks; holds the default value until the first move.
    /// </summary>
    ChunkCoord coord;
    private bool positionIsStatic = true;

    private void Awake()
    {
        game = GameObject.Find("Game").GetComponent<Game>();
        networkId = GetComponent<NetworkIdentity>();
        // Objects without a Rigidbody are treated as not moving and never send chunk updates.
        positionIsStatic = GetComponent<Rigidbody>() == null;
    }

    private void Start()
    {
        canChangeAuth = gameObject.tag != "Player";
        
        EnableDisableObject();
    }

    private void Update()
    {
        // Only the owning client reports chunk changes, so the server gets one command per move
        // instead of one from every client.
        if (!positionIsStatic && hasAuthority && canChangeAuth && canBeAssignedToChunk)
        {
            ChunkCoord newCoord = game.world.GetChunkCoordFromVector3(transform.position);

            // The parent check resends even when the coordinate is unchanged, covering a first
            // chunk that matches the default coord.
            if (!newCoord.Equals(coord) || transform.parent == null)
            {
                CmdMoveChunks(newCoord);
            }
        }
    }

    private void OnEnable()
    {
        EnableDisableObject();

        if (game == null || !canChangeAuth)
            return;

        if (isServer && hostPriority)
        {
            // connections[0] is taken as the host connection; CmdSetAuth refuses any other.
            CmdSetAuth(NetworkServer.connections[0]);
        }
        else
        {
            CmdRequestAuth();
        }
    }

    private void OnDisable()
    {
        if (!canChangeAuth)
            return;

        // If enemy disabled, immediately request removing auth instead of auth being reassigned automatically
        // Auth will be automatically assigned when player object is enabled
        if (hasAuthority)
        { 
            CmdAssignNewAuthority();
        }
    }

    // Mirror fills connection with the sender's connection on the server
    [Command(ignoreAuthority = true)]
    private void CmdRequestAuth(NetworkConnectionToClient connection = null)
    {
        Debug.Log("(AuthorityManager) Requesting auth from: " + connection);

        // Host connection can get auth
        if ((connection == NetworkServer.connections[0] && isActiveAndEnabled) || (!isActiveAndEnabled && networkId.connectionToClient == null))
        {
            Debug.Log("(AuthorityManager) Pre-setting auth to: " + connection);
            SetAuth(connection);
        }
    }

    [Command(ignoreAuthority = true)]
    private void CmdSetAuth(NetworkConnectionToClient connection)
    {
        // Only the host connection can be given priority auth
        if (connection == null || connection != NetworkServer.connections[0])
            return;

        SetAuth(connection);
    }

    [Server]
    private void SetAuth(NetworkConnectionToClient connection)
    {
        // The previous owner is captured before removal so it can be told it lost authority.
        NetworkConnectionToClient connectionToClient = networkId.connectionToClient;

        networkId.RemoveClientAuthority();
        networkId.AssignClientAuthority(connection);

        TargetOnChangeAuthority(connection, true);
        if (connectionToClient != null)
        {
            TargetOnChangeAuthority(connectionToClient, false);
        }

    }

    [TargetRpc]
    private void TargetOnChangeAuthority(NetworkConnection connection, bool hasAuth)
    {
        // Runs only on the targeted client, switching its local objects to match the new state.
        enableWithAuthority.ForEach(x => {
            x.SetActive(hasAuth);
        });
    }

    private void EnableDisableObject() {
        enableWithAuthority.ForEach(x => {
            x.SetActive(hasAuthority);
        });
    }

    [Command(ignoreAuthority = true)]
    private void CmdAssignNewAuthority()
    {
        // Each client's RPC handler re-requests only if its copy is active, so authority goes to a
        // client still using the object.
        networkId.RemoveClientAuthority();
        RpcForceRequestAuth();
    }

    [ClientRpc]
    private void RpcForceRequestAuth()
    {
        if (isActiveAndEnabled)
        {
            CmdRequestAuth();
        }
    }

    /// <summary>
    /// A plain Command, so only the current owner can call it.
    /// </summary>
    [Command]
    private void CmdMoveChunks(ChunkCoord newCoord)
    {
        GameObject chunkObject = game.world.GetChunkFromCoord(newCoord);
        // If no chunk is found, coord stays stale and Update resends next frame.
        if (chunkObject != null)
        {
            RpcMoveChunks(newCoord, chunkObject);
        }
    }

    [ClientRpc]
    private void RpcMoveChunks(ChunkCoord coord, GameObject chunkObject)
    {
        // Runs on every client, keeping the hierarchy and coord consistent everywhere.
        transform.SetParent(chunkObject.transform);
        this.coord = coord;
    }
}

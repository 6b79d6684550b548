/*
 * Keeps a networked object in a chunk hierarchy matched between server and clients. The server
 * copies its name, local transform and parent chunk into SyncVars. Each client checks those from
 * Start and from every Update until the parent chunk resolves, then re-parents itself and stops
 * checking. Destruction and chunk moves can start on any peer and end as server-issued RPCs that
 * also update the chunk's object list.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;

public class ChunkObject : NetworkBehaviour
{

    [SyncVar]
    public GameObject parentChunk;
    [SyncVar]
    private string objName;
    [SyncVar]
    private Vector3 position;
    [SyncVar]
    private Quaternion rotation;
    public List<GameObject> childObjects = new List<GameObject>();
    public Game game;
    public UnityEngine.UI.RawImage customSplatBrush;
    public bool isLocal;
    public string objectType = "";
    /// <summary>
    /// Stays false on a client until SyncChunkObject has applied the parent chunk, and gates the
    /// per-frame retry in Update.
    /// </summary>
    private bool isSynced = false;

    public bool spawnNormal = false;

    
    protected virtual void Awake()
    {
        game = GameObject.Find("Game").GetComponent<Game>();
        // Clients keep a placeholder name and sit at the origin until SyncChunkObject applies the
        // synced name and transform.
        if (isClientOnly)
        {
            name = "(Chunk object) Waiting to sync";
            transform.position = new Vector3(0, 0, 0);
        }
    }
    
    protected virtual void Start()
    {
        // On the server the flag becomes true here, so the retry below and in Update only happens
        // on clients.
        isSynced = isServer || isSynced;
        if (!isSynced)
        {
            SyncChunkObject();
        }
        CreateCustomSplatBrush();
    }

    protected virtual void Update()
    {
        if (!isSynced)
        {
            SyncChunkObject();
        }
    }

    public virtual void SyncChunkObject() {
        

        if (isServer)
        {
            objName = name;
            position = transform.localPosition;
            rotation = transform.localRotation;
            // The object must already have a transform parent here; that parent's GameObject
            // becomes the chunk that clients attach to.
            parentChunk = transform.parent.gameObject;
        }
        else
        {
            if (objName != null && position != null && rotation != null)
            {
                // A synced GameObject reference stays null on a client until that chunk's
                // networked object exists there, so the method retries each frame until it does.
                if (parentChunk != null) {
                    name = objName;
                    transform.SetParent(parentChunk.transform);
                    transform.localPosition = position;
                    transform.localRotation = rotation;
                    isSynced = true;
                }
            }
        }
    }

    
    [Command(ignoreAuthority = true)]
    private void CmdDestroyObject()
    {
        DestroyObject();
    }
    [ClientRpc]
    private void RpcDestroyObject() 
    {
        if (isServer)
        {
            NetworkServer.UnSpawn(gameObject);
        }
        Destroy(gameObject);
        // This runs on every client, so each copy of the chunk drops its own reference to the
        // object.
        if (parentChunk && parentChunk.GetComponent<Chunk>() != null)
        {
            parentChunk.GetComponent<Chunk>().RemoveObjectFromChunk(gameObject);
        }
    }
    public void DestroyObject()
    {
        if (isServer) {
            RpcDestroyObject();
            // A ClientRpc does not run on a dedicated server, so it removes its own copy here
            if (!isClient) {
                NetworkServer.UnSpawn(gameObject);
                Destroy(gameObject);
                if (parentChunk && parentChunk.GetComponent<Chunk>() != null)
                    parentChunk.GetComponent<Chunk>().RemoveObjectFromChunk(gameObject);
            }
        } else {
            CmdDestroyObject();
        }
    }
    private void CreateCustomSplatBrush() {
    }


     #region moving objects

    [Command]
    public void CmdMoveChunks(ChunkCoord coord)
    {
        // The chunk is looked up on the server, and the RPC then carries it to clients as a
        // networked GameObject reference.
        GameObject newChunk = game.world.GetChunkFromCoord(coord);
        if (newChunk == null)
        {
            Debug.LogError("(ChunkObject) Failed to move object. Chunk dest is null at coord: " + coord.Key);
            return;
        }
        else
        {
            Debug.Log("(ChunkObject) Successfully moved object to chunk at coord: " + coord.Key);
        }
        RpcMoveToChunk(newChunk);
    }

    [ClientRpc]
    public void RpcMoveToChunk(GameObject newChunk)
    {
        if (!newChunk)
        {
            Debug.LogError("(ChunkObject) Tried to move object to chunk that doesn't exist");
            return;
        }
        // Removing from the old chunk before adding to the new one keeps the object in one chunk
        // list, and each client updates parentChunk locally afterwards.
        if (parentChunk)
        {
            parentChunk.GetComponent<Chunk>().RemoveObjectFromChunk(gameObject);
        }
        newChunk.GetComponent<Chunk>().AddObjectToChunk(gameObject);
        parentChunk = newChunk;
    }

    #endregion  
}

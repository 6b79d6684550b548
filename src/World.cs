/*
 * Keeps a square grid of terrain chunks loaded around the local player and shares it between a
 * Mirror server and its clients. The server picks or reads a seed, sets up world generation,
 * requests every chunk within the view distance of the origin, sets the spawn point and moves the
 * player there. A client sets up generation with the synced seed and asks the server to spawn the
 * chunks it already holds; a TargetRpc then marks the client as synced. The chunks dictionary is
 * the shared state: a null value means a chunk was requested but its object has not been
 * registered by CreateChunkCallback yet. Each frame Update watches for the player crossing a chunk
 * boundary, then toggles chunks in and out of view and recentres the nav mesh.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using Mirror;

public class World : NetworkBehaviour
{   
    public Game game;
    public Light sunLight;
    public NavMeshSurface navMeshSurface;

    /// <summary>
    /// Written only by the server in SetSpawn; Mirror copies the value to clients.
    /// </summary>
    [SyncVar]
    public Vector3 defaultSpawnPoint;

    public GameObject chunkPrefab;
    /// <summary>
    /// Compared each frame with playerLastChunkCoord to tell when the player has moved into another
    /// chunk.
    /// </summary>
    private ChunkCoord playerChunkCoord;
    private ChunkCoord playerLastChunkCoord;
    /// <summary>
    /// Gates Update and CheckViewDistance. The server sets it after building its first chunks, and
    /// a client sets it when TargetNotifyClientSync arrives.
    /// </summary>
    private bool isSynced = false;
    public bool isReady = false;

    /// <summary>
    /// Minus one asks the server to pick a random seed in Start.
    /// </summary>
    [SyncVar]
    public int seed = -1;

    /// <summary>
    /// Radius of the loaded square in chunks: with 2 the square is 5 by 5, or 25 chunks.
    /// </summary>
    public int viewDistanceInChunks = 2;
    public Dictionary<ChunkCoord, GameObject> chunks = new Dictionary<ChunkCoord, GameObject>();
    /// <summary>
    /// Chunks currently switched on. GetHeightAtPos only answers for coordinates in this list.
    /// </summary>
    public List<ChunkCoord> activeChunks = new List<ChunkCoord>();

    [SyncVar]
    public float temperature = -20f;

    [SyncVar]
	public int temperatureOffset;

    [SyncVar]
    public int weatherOffset;

    public bool passTime = true;

    void Awake()
    {   
        // Awake runs before Start copies the view distance from Game, so the nav mesh box is sized
        // with this component's own value. With chunkWidth 32 and a view distance of 2 the box is
        // 160 wide. It is centred at y (80+21)/2 = 50.5 and is 2*(50.5-21) = 59 tall, so it spans
        // y 21 to 80.
        navMeshSurface.transform.position = new Vector3(0, 0, 0);

        navMeshSurface.center = new Vector3(WorldData.chunkWidth/2, (WorldData.maxHeight + WorldData.waterDepth)/2, WorldData.chunkWidth/2);
        navMeshSurface.size = new Vector3(WorldData.chunkWidth*(2*viewDistanceInChunks+1), 2*(navMeshSurface.center.y - WorldData.waterDepth), WorldData.chunkWidth*(2*viewDistanceInChunks+1));
    }

    void Start()
    {   
        game = GameObject.Find("Game").GetComponent<Game>();
        viewDistanceInChunks = game.viewDistanceInChunks;
        game.SetWorld(gameObject);

        sunLight = GameObject.Find("SunLight").GetComponent<Light>();

        gameObject.name = "World";
        if (isServer)
        {   
            Debug.Log("(Server) Initializing world");
            seed = game.seed;
            // Seeds Unity's generator from the current millisecond, so unseeded worlds differ
            // between runs. The temperature and weather offsets below draw from the same
            // generator.
            if (seed == -1)
            {
                UnityEngine.Random.InitState(System.DateTime.Now.Millisecond);
                seed = UnityEngine.Random.Range(0, int.MaxValue);
            }
            Debug.Log("(Server) Creating world with seed: " + seed);
            // Generation must be set up before any chunk is created.
            WorldGeneration.InitializeWorldGeneration(seed, game.objectPrefabs);
            CreateFirstChunks();
            Debug.Log("(Server) Finished creating first chunks");
            // SetSpawn reads the height of chunk (0,0), so it has to follow CreateFirstChunks.
            SetSpawn();
            SpawnPlayer();
            isSynced = true;
            Debug.Log("Player is now synced");
            temperatureOffset = UnityEngine.Random.Range(0, 10000000);
            weatherOffset = UnityEngine.Random.Range(0, 10000000);
        }
        else
        {   
            // Uses the seed value the client holds through its SyncVar at this point.
            WorldGeneration.InitializeWorldGeneration(seed, game.objectPrefabs);
            CmdRequestSyncChunks();
        }
        isReady = true;

        // Bakes the nav mesh once. UpdateNavMesh later updates the same navMeshData.
        navMeshSurface.BuildNavMesh();
    }

    void Update()
    {   
        if (game.player == null)
        {
            Debug.Log("Player is null!");
        }
        // Until the world is synced, Update only logs and returns. This holds back chunk requests
        // on a client that has not yet received the server's chunks.
        if (!isSynced)
        {
            Debug.Log("Player is not synced!");
        }
        if (!isSynced)
        {
            return;
        }

        if (game.player != null)
        {
            playerChunkCoord = GetChunkCoordFromVector3(game.player.transform.position);
            if(!playerChunkCoord.Equals(playerLastChunkCoord)) 
            {
                CheckViewDistance();
                UpdateNavMesh(playerChunkCoord);
            }
            // The coordinate is recomputed after the update instead of reusing playerChunkCoord,
            // so the next frame compares against the player's latest position.
            playerLastChunkCoord = GetChunkCoordFromVector3(game.player.transform.position);
        }
    }

    public void TickUpdate()
    {
    }

    /// <summary>
    /// Walks every coordinate in the square around the player's chunk. Unknown coordinates get a
    /// null placeholder before their creation command, so later calls do not request them again.
    /// Known but inactive chunks are switched back on. Every coordinate inside the square is struck
    /// from a copy of the active list, and whatever is left is switched off. For example, when the
    /// player moves from chunk (0,0) to (1,0) with distance 2, column x=-2 is left over and its 5
    /// chunks are hidden, while column x=3 is requested.
    /// </summary>
    void CheckViewDistance()
    {   
        if (!isSynced || game.player == null)
        {
            return;
        }
        ChunkCoord coord = GetChunkCoordFromVector3(game.player.transform.position);
        List<ChunkCoord> previouslyActiveChunks = new List<ChunkCoord>(activeChunks);

        for (int zOffset = coord.z - viewDistanceInChunks; zOffset <= coord.z + viewDistanceInChunks; ++zOffset)
        {
            for (int xOffset = coord.x - viewDistanceInChunks; xOffset <= coord.x + viewDistanceInChunks; ++xOffset)
            {
                ChunkCoord neighborCoord = new ChunkCoord(xOffset, zOffset);
                if (!chunks.ContainsKey(neighborCoord))
                {   
                    chunks.Add(neighborCoord, null);
                    CmdCreateNewChunk(neighborCoord);
                }
                else if (chunks[neighborCoord] != null && !chunks[neighborCoord].activeSelf)
                {
                    chunks[neighborCoord].SetActive(true);
                    activeChunks.Add(neighborCoord);
                }
                for (int i = 0; i < previouslyActiveChunks.Count; ++i)
                {
                    if (previouslyActiveChunks[i].Equals(neighborCoord))
                    {
                        previouslyActiveChunks.RemoveAt(i);
                    }
                }
            }
        }

        foreach (ChunkCoord chunkCoord in previouslyActiveChunks)
        {   
            // Placeholders still waiting for their object are skipped.
            if (chunks[chunkCoord] != null)
            {
                chunks[chunkCoord].SetActive(false);
                activeChunks.Remove(chunkCoord);
            }
        }
    }

    [Server]
    void CreateFirstChunks()
    {   
        Debug.Log("(World) Generating first chunks");

        // The origin chunk is requested first, and the double loop skips it, giving 24 more
        // requests for a view distance of 2.
        CmdCreateNewChunk(new ChunkCoord(0, 0));

        for (int zOffset = -viewDistanceInChunks; zOffset <= viewDistanceInChunks; ++zOffset)
        {
            for (int xOffset = -viewDistanceInChunks; xOffset <= viewDistanceInChunks; ++xOffset)
            {
                if (zOffset != 0 || xOffset != 0)
                {
                    ChunkCoord neighborCoord = new ChunkCoord(xOffset, zOffset);
                    CmdCreateNewChunk(neighborCoord);
                }
            }
        }
    }

    /// <summary>
    /// Runs on the server. With ignoreAuthority, any client may call it, not only the object's
    /// owner. A coordinate holding a null placeholder counts as free, so placeholders added by
    /// CheckViewDistance can be filled. The object is spawned on the network before its coordinate
    /// and world are assigned and CreateChunk is called.
    /// </summary>
    [Command(ignoreAuthority = true)]
    void CmdCreateNewChunk(ChunkCoord coord)
    {   
        if (chunks.ContainsKey(coord) && chunks[coord] != null)
        {
            Debug.LogError("(World) Chunk has already been created with key: " + coord.Key);
        }
        else
        {   
            Debug.Log("(World) Creating new chunk at: (" + coord.Key + ")");
            GameObject chunkObject = Instantiate(chunkPrefab);
            NetworkServer.Spawn(chunkObject);

            Chunk chunk = chunkObject.GetComponent<Chunk>();
            chunk.coord = coord;
            chunk.world = this;

            chunk.CreateChunk();
        }
    }

    /// <summary>
    /// Registers a finished chunk. It fills an empty slot or a placeholder, and only logs when an
    /// object already sits at that coordinate. It then reruns CheckViewDistance so a chunk arriving
    /// after the player has moved away is switched off again.
    /// </summary>
    public void CreateChunkCallback(GameObject chunkObject)
    {
        Chunk chunk = chunkObject.GetComponent<Chunk>();
        ChunkCoord chunkCoord = chunk.coord;
        Debug.Log("(World) (Chunk callback) Syncing chunk at: (" + chunkCoord.Key + ") with client.");

        activeChunks.Add(chunk.coord);

        chunkObject.SetActive(true);

        if (!chunks.ContainsKey(chunkCoord))
        {   
            chunks.Add(chunkCoord, chunkObject);
        }
        else if (chunks[chunkCoord] == null)
        {
            chunks[chunkCoord] = chunkObject;
        }
        else 
        {
            Debug.LogError("(World) Chunk already created (" + chunkCoord.Key + "). There may be duplicate objects and this may impact performance.");
        }

        CheckViewDistance();
    }

    // Mirror fills connection with the sender's connection on the server
    [Command(ignoreAuthority = true)]
    void CmdRequestSyncChunks(NetworkConnectionToClient connection = null)
    {   
        int chunksSynced = 0;
        // Spawns every stored chunk and sends its data only to the requesting connection. The
        // client is told it is synced only after the loop.
        foreach (ChunkCoord coord in chunks.Keys)
        {   
            GameObject chunkObject = chunks[coord];
            NetworkServer.Spawn(chunkObject);
            chunkObject.GetComponent<Chunk>().SyncChunkWithTarget(connection);
            chunksSynced += 1;
        }
        Debug.Log("(World) Synced " + chunksSynced.ToString() + " chunks with client");
        TargetNotifyClientSync(connection);
    }

    /// <summary>
    /// Mirror runs this on the client that owns the given connection.
    /// </summary>
    [TargetRpc]
    void TargetNotifyClientSync(NetworkConnection connection)
    {
        isSynced = true;
    }

    /// <summary>
    /// Flooring keeps negative positions in the correct cell. With a width of 32, x = -1 gives
    /// -1/32, which floors to chunk -1, and x = 40 gives chunk 1.
    /// </summary>
    public ChunkCoord GetChunkCoordFromVector3(Vector3 pos)
    {
        int xCoord = Mathf.FloorToInt(pos.x / WorldData.chunkWidth);
        int zCoord = Mathf.FloorToInt(pos.z / WorldData.chunkWidth);
        return new ChunkCoord(xCoord, zCoord);
    }

    /// <summary>
    /// Returns null both for unknown coordinates and for placeholders whose object has not arrived.
    /// </summary>
    public GameObject GetChunkFromCoord(Vector3 pos)
    {
        ChunkCoord coord = GetChunkCoordFromVector3(pos);
        if (!chunks.ContainsKey(coord))
        {
            return null;
        }
        return chunks[coord];
    }

    public GameObject GetChunkFromCoord(ChunkCoord coord)
    {   
        if (!chunks.ContainsKey(coord))
        {
            return null;
        }
        return chunks[coord];
    }

    [Server]
    void SetSpawn()
    {
        Debug.Log("(Server) Setting spawn point");
        // Puts the spawn above the middle of chunk (0,0), at (16, height + 0.2, 16). If that chunk
        // is not in the dictionary, the earlier value is kept.
        if (chunks.ContainsKey(new ChunkCoord(0, 0)))
        {
            defaultSpawnPoint = new Vector3(WorldData.chunkWidth / 2, chunks[new ChunkCoord(0, 0)].GetComponent<Chunk>().GetHeightValue(WorldData.chunkWidth / 2, WorldData.chunkWidth / 2) + 0.2f, WorldData.chunkWidth / 2);
        }   

        Debug.Log("(Server) Set default spawn point to: " + defaultSpawnPoint);

        if (game.player != null)
        {
            game.player.GetComponent<Player>().spawnPoint = this.defaultSpawnPoint;
        }
    }

    void SpawnPlayer()
    {
        if (game.player == null)
        {
            Debug.Log("Error: Tried to spawn a null player");
            return;
        }
        Debug.Log("Spawning player at " + defaultSpawnPoint);
        game.player.transform.position = this.defaultSpawnPoint;
        // Sets only the current coordinate. playerLastChunkCoord keeps its default, so Update
        // compares against that default on the first synced frame.
        playerChunkCoord = new ChunkCoord(0, 0);
    }

    // get all chunks adjacent to the center chunk
    public List<GameObject> GetAdjacentChunks(ChunkCoord centerCoord)
    {
        List<GameObject> chunks = new List<GameObject>();

        // order within output list does not matter
        List<ChunkCoord> toRetrieve = new ChunkCoord[] {
                new ChunkCoord(centerCoord.x - 1, centerCoord.z),
                new ChunkCoord(centerCoord.x + 1, centerCoord.z),
                new ChunkCoord(centerCoord.x, centerCoord.z - 1),
                new ChunkCoord(centerCoord.x, centerCoord.z + 1)
            }.ToList();

        foreach (ChunkCoord coord in toRetrieve)
        {
            if (this.chunks.ContainsKey(coord) && this.chunks[coord] != null)
            {
                chunks.Add(this.chunks[coord]);
            }
        }

        return chunks;
    }

    /// <summary>
    /// Returns the four diagonal neighbours, leaving out missing ones and placeholders.
    /// </summary>
    public List<GameObject> GetCornerNeighborChunks(ChunkCoord centerCoord)
    {
        List<GameObject> chunks = new List<GameObject>();

        // order within output list does not matter
        List<ChunkCoord> toRetrieve = new ChunkCoord[] {
                new ChunkCoord(centerCoord.x - 1, centerCoord.z - 1),
                new ChunkCoord(centerCoord.x - 1, centerCoord.z + 1),
                new ChunkCoord(centerCoord.x + 1, centerCoord.z - 1),
                new ChunkCoord(centerCoord.x + 1, centerCoord.z + 1)
            }.ToList();

        foreach (ChunkCoord coord in toRetrieve)
        {
            if (this.chunks.ContainsKey(coord) && this.chunks[coord] != null)
            {
                chunks.Add(this.chunks[coord]);
            }
        }

        return chunks;
    }

    // get all immediate neighbor chunks (includes corners)
    public List<GameObject> GetNeighborChunks(ChunkCoord centerCoord)
    {
        List<GameObject> chunks = new List<GameObject>();

        List<ChunkCoord> toRetrieve = new List<ChunkCoord>();
        
        // order within output list does not matter
        for (int x = centerCoord.x - 1; x <= centerCoord.x + 1; x++)
        {
            for (int z = centerCoord.z - 1; z <= centerCoord.z + 1; z++)
            {
                if (x != centerCoord.x || z != centerCoord.z) // ignore the center chunk
                {
                    toRetrieve.Add(new ChunkCoord(x, z));
                }
            }
        }

        foreach (ChunkCoord coord in toRetrieve)
        {
            if (this.chunks.ContainsKey(coord) && this.chunks[coord] != null)
            {
                chunks.Add(this.chunks[coord]);
            }
        }

        return chunks;
    }

    /// <summary>
    /// Returns the chunk offset by (x, z) from the centre; the result is null for unknown
    /// coordinates and for placeholders.
    /// </summary>
    public GameObject GetNeighborChunk(ChunkCoord centerChunkCoord, int x, int z)
    {   
        ChunkCoord toRetrieve = new ChunkCoord(centerChunkCoord.x + x, centerChunkCoord.z + z);
        
        if (!chunks.ContainsKey(toRetrieve)) 
        {
            return null;
        }
        return chunks[toRetrieve];
    }

    /// <summary>
    /// Searches the 3 by 3 block of chunks around pos. A maxDistance of -1 turns off the distance
    /// check, and the tag "none" accepts any tag; both are compared with exact equality.
    /// </summary>
    public List<GameObject> RequestNearbyObjects(Vector3 pos, float maxDistance=-1, string tag="none")
    {   
        ChunkCoord centerChunkCoord = GetChunkCoordFromVector3(pos);
        
        List<GameObject> requestedObjects = new List<GameObject>();
        
        // Returns an empty list early when no chunks exist.
        if (chunks == null || chunks.Count <= 0)
        {   
            return requestedObjects;
        }

        List<GameObject> adjacentChunks = this.GetNeighborChunks(centerChunkCoord);
        GameObject currChunk = this.GetChunkFromCoord(centerChunkCoord);
        if (currChunk != null)
        {
            adjacentChunks.Add(currChunk);
        }
        
        foreach (GameObject chunk in adjacentChunks)
        {   
            Chunk chunkComponent = chunk.GetComponent<Chunk>();

            foreach (GameObject obj in chunkComponent.GetObjects(tag))
            {
                // add to list if within desired distance
                if (maxDistance == -1 || Vector3.Distance(pos, obj.transform.position) <= maxDistance)
                {
                    // if a tag is provided, double check that object has the desired tag and not just the resource tag
                    if (tag == "none" || obj.tag == tag) 
                    {
                        requestedObjects.Add(obj);
                    }
                }
            }
        }   

        return requestedObjects;
    }

    /// <summary>
    /// Removes every chunk except the one whose key is "0,0". Keys are gathered in a separate list
    /// because removing entries from a Dictionary while enumerating it throws.
    /// </summary>
    public void DeleteChunks()
    {   
        List<ChunkCoord> toRemove = new List<ChunkCoord>();
        foreach (ChunkCoord coord in chunks.Keys)
        {   
            if (coord.Key != "0,0")
            {
                GameObject chunkObject = chunks[coord];
                NetworkServer.UnSpawn(chunkObject);
                Destroy(chunkObject);
                toRemove.Add(coord);
            }
        }

        foreach (ChunkCoord coord in toRemove)
        {
            if (chunks.ContainsKey(coord))
            {
                chunks.Remove(coord);
            }
        }
    }

    /// <summary>
    /// Returns -1 when the position's chunk is not active or the ray hits nothing. The ray starts
    /// at y = 100 and travels 100 units down, so it reaches y = 0.
    /// </summary>
    public float GetHeightAtPos(Vector3 pos)
    {   
        ChunkCoord coord = GetChunkCoordFromVector3(pos);
        if (!activeChunks.Contains(coord))
        {
            return -1.0f;
        }

        Vector3 rayCastPoint = new Vector3(pos.x, 100f, pos.z);
        RaycastHit hit;
        int layer_mask = 3;
        if (Physics.Raycast(new Ray(rayCastPoint, Vector3.down), out hit, 100f, layer_mask))
        {
            return hit.point.y;
        }
        return -1.0f;
    }

    /// <summary>
    /// Moves the bake box to the middle of the given chunk and keeps its height. For example, chunk
    /// (1,-1) gives a centre of (48, y, -16).
    /// </summary>
    void UpdateNavMesh(ChunkCoord coord)
    {
        navMeshSurface.center = new Vector3((coord.x * WorldData.chunkWidth) + WorldData.chunkWidth/2, navMeshSurface.center.y, (coord.z * WorldData.chunkWidth) + WorldData.chunkWidth/2);
        navMeshSurface.UpdateNavMesh(navMeshSurface.navMeshData);
    }
}

/// <summary>
/// Shared world constants; World uses chunkWidth, waterDepth and maxHeight to map positions to
/// chunks and to size the nav mesh.
/// </summary>
public static class WorldData
{   
    public static readonly int chunkWidth = 32;
    public static readonly int chunkHeight = 32;

    public static readonly float step = 0.5f;

    public static float waterDepth = 21f;
    public static float maxHeight = 80f;

    public static int snowResolution = 2048;
    public static float maxSnowHeight = 0.25f;
}

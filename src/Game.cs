using System.Collections.Generic;
using UnityEngine;
using Mirror;

public class Game : MonoBehaviour
{
    public Player player;
    public World world;
    public TimeController timeController;
    public WeatherController weatherController;
    public TemperatureController temperatureController;
    public CameraScript cameraScript;
    public InventoryUIManager inventoryUIManager;
    public ObjectPlacementManager objectPlacementManager;
    public Hotbar hotbar;
    public GameObject objectsToFollowPlayer;

    public int seed = -1;   // -1 picks a random seed
    public int viewDistanceInChunks = 2;
    public List<GameObject> objectPrefabs = new List<GameObject>();

    // Every player in the game, kept by the server
    public List<GameObject> players = new List<GameObject>();

    // Seconds per game tick: 80 ticks a minute (see PlayerData)
    private const float tickLength = 60f / 80f;
    private float tickTimer = 0f;

    private bool cursorInitialized = false;

    void Awake()
    {
        // The controllers sit on this same object
        timeController = GetComponent<TimeController>();
        weatherController = GetComponent<WeatherController>();
        temperatureController = GetComponent<TemperatureController>();
        objectPlacementManager = GetComponent<ObjectPlacementManager>();
    }

    void Update()
    {
        // The game only ticks once the world and the local player exist
        if (world == null || player == null)
        {
            return;
        }

        tickTimer += Time.deltaTime;
        while (tickTimer >= tickLength)
        {
            tickTimer -= tickLength;
            TickUpdate();
        }
    }

    void TickUpdate()
    {
        timeController.TickUpdate();
        weatherController.TickUpdate();
        temperatureController.TickUpdate();

        // The server computes the temperature; clients get it through the world's SyncVar
        if (NetworkServer.active)
        {
            world.temperature = temperatureController.temperature;
        }

        world.TickUpdate();
        player.TickUpdate();
    }

    public void SetWorld(GameObject worldObject)
    {
        Debug.Log("(Game) Setting world");
        world = worldObject.GetComponent<World>();
    }

    public void SetPlayer(GameObject playerObject)
    {
        Debug.Log("(Game) Setting local player");
        player = playerObject.GetComponent<Player>();
        cameraScript.SetPlayer(player);

        inventoryUIManager.cursor.player = playerObject;
        if (!cursorInitialized)
        {
            inventoryUIManager.cursor.InitializeContainer();
            cursorInitialized = true;
        }
    }

    public void AddPlayerToPlayerList(GameObject playerObject)
    {
        if (!players.Contains(playerObject))
        {
            Debug.Log("(Game) Adding player to player list");
            players.Add(playerObject);
        }
    }
}

/*
 * Builds in code the scene hierarchy, components and prefabs the game expects, and exposes the
 * pieces Program drives. Load resets the player loop and creates every root inactive. It wires
 * components together by assigning their fields and registers prefabs and blank assets by path in
 * Resources. Only then does it activate the roots and step one frame. Prefabs live under one
 * inactive holder, and Root, Child and Prefab differ in where they parent and when the object is
 * active.
 */
using System.Collections.Generic;
using System.Reflection;
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

/// <summary>
/// The game's scene and prefabs, built in code: what the Unity editor would load from the scene and its assets.
/// Prefabs sit under an inactive holder, so they never wake, as assets are never in the scene.
/// </summary>
public static class Scene
{
    /// <summary>
    /// Set by Load and read by Program's commands and Status.
    /// </summary>
    public static Game game;
    public static MyNetworkManagerHUD hud;
    public static UIPane paneLeft, paneMiddle, paneRight;
    public static Text chatText;

    static GameObject prefabs;
    /// <summary>
    /// Only these objects are activated at the end of Load. Children are reached through them, and
    /// the prefab holder never is.
    /// </summary>
    static readonly List<GameObject> roots = new List<GameObject>();

    public static Game Load(int seed)
    {
        // Clearing roots stops a second Load from re-activating the previous scene's roots.
        PlayerLoop.Reset();
        roots.Clear();
        prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);

        // Game object with its managers
        GameObject gameObj = Root("Game");
        // Game's Awake looks up the time, weather, temperature and placement components on its own
        // object, so they must all be added to gameObj.
        game = gameObj.AddComponent<Game>();
        TimeController timeController = gameObj.AddComponent<TimeController>();
        WeatherController weatherController = gameObj.AddComponent<WeatherController>();
        gameObj.AddComponent<TemperatureController>();
        gameObj.AddComponent<ItemDB>();
        gameObj.AddComponent<ItemObjectManager>();
        gameObj.AddComponent<ObjectPlacementManager>();
        gameObj.AddComponent<DevCommands>().game = game;
        // KonamiCodeScript's game field is not public, so it is set by reflection.
        Set(gameObj.AddComponent<KonamiCodeScript>(), "game", game);
        ChatManager chat = gameObj.AddComponent<ChatManager>();
        // Set while the root is still inactive, before Game wakes. Game treats -1 as a random
        // seed.
        game.seed = seed;

        // Lights
        GameObject lights = Root("Lights");
        GameObject sun = Child(lights, "SunLight");
        sun.AddComponent<Light>();
        sun.AddComponent<LightIntensityManager>();
        GameObject moon = Child(lights, "MoonLight");
        timeController.lightsParent = lights;
        timeController.mainSunLight = sun.GetComponent<Light>();
        // The moon's Light is added here, at wiring time, while the sun's was added above.
        timeController.mainMoonLight = moon.AddComponent<Light>();
        Root("AudioManager").AddComponent<AudioSource>();

        // Camera, weather effects and everything else that follows the player
        GameObject follow = Root("ObjectsToFollowPlayer");
        game.objectsToFollowPlayer = follow;
        GameObject pivot = Child(follow, "CameraPivot");
        GameObject cameraObj = Child(follow, "Main Camera");
        // The tag lets Camera.main find this camera, which Program.Point uses to turn world points
        // into screen points.
        cameraObj.tag = "MainCamera";
        cameraObj.AddComponent<Camera>();
        game.cameraScript = cameraObj.AddComponent<CameraScript>();
        game.cameraScript.pivotPoint = pivot.transform;
        weatherController.snowFX = Child(follow, "SnowFX").AddComponent<ParticleSystem>();
        weatherController.windFXList = new ParticleSystem[] {
            Child(follow, "WindFX1").AddComponent<ParticleSystem>(),
            Child(follow, "WindFX2").AddComponent<ParticleSystem>()
        };

        // HUD
        GameObject canvas = Root("Canvas", typeof(RectTransform));
        // These names are the ones Program.Status finds with GameObject.Find.
        Child(canvas, "HealthLabel").AddComponent<Text>();
        foreach (string bar in new[] { "HealthBar", "StaminaBar", "WarmthBar", "FoodBar" })
        {
            Child(canvas, bar).AddComponent<Slider>();
        }
        // The same Text is kept for Status and given to the chat manager.
        chatText = Child(canvas, "ChatBox").AddComponent<Text>();
        chat.chatText = chatText;
        game.hotbar = Child(canvas, "Hotbar").AddComponent<Hotbar>();

        // Inventory UI: the cursor with its one-slot inventory, and three hidden panes
        GameObject inventoryUI = Child(canvas, "InventoryUI");
        InventoryUIManager manager = inventoryUI.AddComponent<InventoryUIManager>();
        game.inventoryUIManager = manager;
        manager.game = game;
        GameObject cursorObj = Child(canvas, "Cursor");
        manager.cursor = cursorObj.AddComponent<PlayerCursor>();
        cursorObj.AddComponent<Inventory>();
        manager.cursor.icon = Child(cursorObj, "Icon").AddComponent<Image>();
        manager.cursor.itemCountText = Child(cursorObj, "Count").AddComponent<Text>();
        // One slot prefab is shared by all three panes.
        GameObject slotPrefab = SlotPrefab();
        // Each pane is stored both here, for Program, and on the manager.
        paneLeft = manager.paneLeft = Pane(inventoryUI, "PaneLeft", manager, slotPrefab);
        paneMiddle = manager.paneMiddle = Pane(inventoryUI, "PaneMiddle", manager, slotPrefab);
        paneRight = manager.paneRight = Pane(inventoryUI, "PaneRight", manager, slotPrefab);

        // Network manager and its HUD
        GameObject network = Root("NetworkManager");
        MyNetworkManager networkManager = network.AddComponent<MyNetworkManager>();
        networkManager.gameObj = gameObj;
        // The world and player exist only as prefabs, held by the network manager.
        networkManager.worldPrefab = WorldPrefab();
        networkManager.playerPrefab = PlayerPrefab();
        hud = network.AddComponent<MyNetworkManagerHUD>();

        // World generation's objects and the Resources
        game.objectPrefabs = new List<GameObject> {
            PickUpPrefab("Tree", "tree", new Item(new ItemInternalData(0, "Log", "ItemSprites/log"), new ItemInstanceData(1)), 1.5f,
                new SpawnRules { threshold = 0.5f, density = 0.02f, scale = 0.08f }),
            PickUpPrefab("Bush", "bush", new Item(new ItemInternalData(1, "Leaf", "ItemSprites/leaf"), new ItemInstanceData(2)), 0.5f,
                new SpawnRules { threshold = 0.4f, density = 0.02f, scale = 0.1f, spawnNormal = true,
                    spawnRelations = new[] { new SpawnRelation { prefabType = "tree", cannotSpawn = true, maxDistance = 2f } } })
        };
        // Registered by path string, so these keys must match the paths the game loads.
        Resources.Add("ItemObjectPrefab", ItemObjectPrefab());
        // The campfire warms within 5 units toward 100, the torch within 2 toward 70.
        Resources.Add("Prefabs/campfire", FirePrefab("Campfire", 5f, 100f));
        Resources.Add("Prefabs/standingTorch", FirePrefab("StandingTorch", 2f, 70f));
        Resources.Add("Prefabs/smallChest", ChestPrefab());
        Resources.Add("Prefabs/SplatBrush", Prefab("SplatBrush").AddComponent<ParticleSystem>().gameObject);
        Resources.Add("Prefabs/StaticSplatBrush", Prefab("StaticSplatBrush", typeof(RectTransform), typeof(Image)));
        Resources.Add("Prefabs/CustomSplatBrush", Prefab("CustomSplatBrush", typeof(MeshFilter), typeof(MeshRenderer)));
        Resources.Add("Animals/Rabbit1", Prefab("Rabbit1", typeof(Rigidbody), typeof(AuthorityManager)));
        // Blank placeholders for the art and sound
        Resources.Add("ItemSprites/log", new Sprite());
        // Empty sprites, clip and shader stand in for art and sound under their load paths.
        Resources.Add("ItemSprites/leaf", new Sprite());
        Resources.Add("LostHorizon", new AudioClip());
        Resources.Add("SplatBrushShader", new Shader());

        // The scene is loaded: everything wakes, then one frame runs Start
        foreach (GameObject root in roots)
        {
            // Activating the roots last means every field above is set before any component on
            // them wakes.
            root.SetActive(true);
        }
        // The one frame in which Start runs for the newly active objects.
        PlayerLoop.Step();
        return game;
    }

    static GameObject Root(string name, params System.Type[] components)
    {
        GameObject obj = new GameObject(name, components);
        // Inactive until the end of Load, and so is every child under it.
        obj.SetActive(false);
        roots.Add(obj);
        return obj;
    }

    static GameObject Child(GameObject parent, string name, params System.Type[] components)
    {
        GameObject obj = new GameObject(name, components);
        // False keeps the local transform, so children sit at their parent's origin.
        obj.transform.SetParent(parent.transform, false);
        return obj;
    }

    static GameObject Prefab(string name, params System.Type[] components)
    {
        // Components are added only after the object is under the inactive holder, unlike Child,
        // which passes them to the constructor.
        GameObject obj = new GameObject(name);
        obj.transform.SetParent(prefabs.transform, false);
        foreach (System.Type type in components)
        {
            obj.AddComponent(type);
        }
        return obj;
    }

    // The outline effect is off until the object is hovered
    static Outline Outline(GameObject obj)
    {
        Outline outline = obj.AddComponent<Outline>();
        outline.enabled = false;
        return outline;
    }

    // Sets a [SerializeField] private field, as the editor's serializer does
    static void Set(object target, string field, object value)
    {
        // Looks the field up on the runtime type, public or not. A misspelt field name makes
        // GetField return null and SetValue throw.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }

    static UIPane Pane(GameObject parent, string name, InventoryUIManager manager, GameObject slotPrefab)
    {
        GameObject obj = Child(parent, name, typeof(RectTransform));
        // Panes start hidden and are shown only when the UI opens them.
        obj.SetActive(false);
        UIPane pane = obj.AddComponent<UIPane>();
        InventoryUI ui = obj.AddComponent<InventoryUI>();
        pane.inventoryUIManager = manager;
        pane.containerUI = ui;
        ui.game = game;
        ui.cursor = manager.cursor;
        ui.itemSlotPrefab = slotPrefab;
        ui.titleText = Child(obj, "Title").AddComponent<Text>();
        ui.itemSlotContainer = Child(obj, "Slots");
        // The grid sits on the slot container, the parent the slots go under.
        ui.grid = ui.itemSlotContainer.AddComponent<GridLayoutGroup>();
        return pane;
    }

    static GameObject SlotPrefab()
    {
        GameObject obj = Prefab("InventorySlot");
        obj.layer = 5;
        InventorySlot slot = obj.AddComponent<InventorySlot>();
        slot.icon = Child(obj, "Icon").AddComponent<Image>();
        slot.itemCountText = Child(obj, "Count").AddComponent<Text>();
        return obj;
    }

    static GameObject WorldPrefab()
    {
        GameObject obj = Prefab("World");
        World world = obj.AddComponent<World>();
        world.navMeshSurface = obj.AddComponent<NavMeshSurface>();
        world.chunkPrefab = ChunkPrefab();
        return obj;
    }

    static GameObject ChunkPrefab()
    {
        GameObject obj = Prefab("Chunk");
        Chunk chunk = obj.AddComponent<Chunk>();
        chunk.meshFilter = obj.AddComponent<MeshFilter>();
        chunk.meshRenderer = obj.AddComponent<MeshRenderer>();
        chunk.meshCollider = obj.AddComponent<MeshCollider>();
        chunk.heightMapMeshFilter = Child(obj, "HeightMap").AddComponent<MeshFilter>();
        chunk.waterPlane = Child(obj, "WaterPlane");
        chunk.splatMapBackground = Child(obj, "SplatMapBackground");
        chunk.splatMapBackgroundRender = Child(obj, "SplatMapBackgroundRender");
        chunk.splatMapBackgroundRender.AddComponent<RawImage>();
        chunk.splatCam = Child(obj, "SplatCam");
        chunk.splatCam.AddComponent<Camera>();
        return obj;
    }

    static GameObject PlayerPrefab()
    {
        GameObject obj = Prefab("Player");
        // The "Player" tag is set on the prefab, so every spawned player carries it.
        obj.tag = "Player";
        Player player = obj.AddComponent<Player>();
        obj.AddComponent<Inventory>();
        player.equipmentInventory = Child(obj, "Equipment").AddComponent<Inventory>();
        obj.AddComponent<Rigidbody>();
        CharacterControllerScript controller = obj.AddComponent<CharacterControllerScript>();
        controller.centerOfMass = Child(obj, "CenterOfMass").transform;
        // Centre of mass one unit above the player's origin.
        controller.centerOfMass.localPosition = new Vector3(0, 1, 0);
        GameObject model = Child(obj, "Model");
        player.characterModel = model;
        // The animator field is set by reflection because it is not public.
        Set(controller, "animator", model.AddComponent<Animator>());
        obj.AddComponent<SyncPositionScript>();
        obj.AddComponent<SnowTrackManager>();
        return obj;
    }

    static GameObject PickUpPrefab(string name, string type, Item item, float height, SpawnRules rules)
    {
        GameObject obj = Prefab(name);
        CanPickUp canPickUp = obj.AddComponent<CanPickUp>();
        canPickUp.itemToPickUp = item;
        canPickUp.outlineScript = Outline(obj);
        obj.AddComponent<ChunkObject>().objectType = type;
        obj.AddComponent<Spawnable>().spawnRules = rules;
        BoxCollider box = obj.AddComponent<BoxCollider>();
        // For the Tree, height 1.5 gives a box 0.8 by 1.5 by 0.8 centred at y 0.75, so its bottom
        // sits at the pivot.
        box.size = new Vector3(0.8f, height, 0.8f);
        box.center = new Vector3(0, height / 2, 0);
        return obj;
    }

    static GameObject ItemObjectPrefab()
    {
        GameObject obj = Prefab("ItemObject");
        ItemObject itemObject = obj.AddComponent<ItemObject>();
        itemObject.outlineScript = Outline(obj);
        itemObject.itemNameBox = Child(obj, "NameBox", typeof(RectTransform));
        itemObject.itemNameText = itemObject.itemNameBox.AddComponent<Text>();
        BoxCollider box = obj.AddComponent<BoxCollider>();
        box.size = new Vector3(0.5f, 0.5f, 0.5f);
        // A 0.5 cube whose bottom sits at the pivot.
        box.center = new Vector3(0, 0.25f, 0);
        return obj;
    }

    static GameObject FirePrefab(string name, float warmthDistance, float temperature)
    {
        GameObject obj = Prefab(name);
        // Tagged "Fire", and its ChunkObject type is the prefab's name, e.g. "Campfire".
        obj.tag = "Fire";
        FireSource fire = obj.AddComponent<FireSource>();
        fire.warmthDistance = warmthDistance;
        fire.temperature = temperature;
        obj.AddComponent<ChunkObject>().objectType = name;
        obj.AddComponent<BoxCollider>().center = new Vector3(0, 0.5f, 0);
        return obj;
    }

    static GameObject ChestPrefab()
    {
        GameObject obj = Prefab("SmallChest");
        StorageContainer chest = obj.AddComponent<StorageContainer>();
        // Interactable's Awake turns this size into a 10-slot Inventory. It finds the Inventory
        // added below, since under the inactive holder nothing wakes until a copy is made, when
        // both components exist.
        chest.inventorySize = 10;
        chest.outlineScript = Outline(obj);
        obj.AddComponent<Inventory>();
        obj.AddComponent<ChunkObject>().objectType = "chest";
        obj.AddComponent<BoxCollider>().center = new Vector3(0, 0.5f, 0);
        return obj;
    }
}

/*
 * Drives each player-facing feature end to end. Every test hosts a fresh game through Host, then
 * feeds key, mouse and slot commands through Run so they take the path a player's input takes. It
 * then reads the resulting state off components, UI text and private fields. The Slots and Items
 * helpers turn a pane or inventory into one string such as "Log x5 | -", so a whole layout is
 * checked in one assertion. Paths that only a client or a server command reaches are called by
 * reflection, wrapped in AsClient when the client branch is wanted.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// One test per job of JOBS.md, each started the way a player starts it: host, then the job's input
public class JobTests : GameTest
{
    // The active objects that carry a T
    static List<T> All<T>() where T : Component
    {
        // Inactive objects are skipped, and each object contributes at most the one component
        // GetComponent returns, so counts reflect only what is live in the scene.
        return GameObject.all.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<T>()).Where(c => c != null).ToList();
    }

    // What a pane's visible slots show, e.g. "Log x5 | -"
    static string Slots(UIPane pane)
    {
        // Hidden slots are left out, so a pane lists only as many entries as its container shows.
        // The count comes from the slot's displayed text rather than the item data, so this checks
        // what the UI renders. The cast throws if the pane holds some other kind of container UI.
        return string.Join(" | ", ((InventoryUI)pane.containerUI).inventorySlots.Where(s => s.gameObject.activeSelf)
            .Select(s => s.HasItem() ? s.item.internalData.name + " x" + s.itemCountText.text : "-"));
    }

    // What an inventory holds, e.g. "Log x5 | -"
    static string Items(Inventory inventory)
    {
        // Reads the item data directly, one entry per slot including empty ones, which IsNull
        // marks as "-". Compare with Slots, which reads the rendered UI instead.
        return string.Join(" | ", inventory.inventory.Select(i => i.IsNull() ? "-" : i.internalData.name + " x" + i.instanceData.count));
    }

    /// <summary>
    /// Reads a non-public instance field of the object's runtime type by name, used to check state
    /// the game does not expose.
    /// </summary>
    static object Private(object target, string field)
    {
        return target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
    }

    // Runs the action as a client that is not the server
    static void AsClient(System.Action action)
    {
        // NetworkServer.active is static, so it is set through reflection with a null target; code
        // that branches on it then takes its client path.
        PropertyInfo serverActive = typeof(NetworkServer).GetProperty("active");
        serverActive.SetValue(null, false);
        try
        {
            action();
        }
        finally
        {
            // Restored in finally, so an exception or failed assertion inside the action still
            // leaves the host in server mode for the rest of the test.
            serverActive.SetValue(null, true);
        }
    }

    static void Repeat(int times, string command)
    {
        Run(Enumerable.Repeat(command, times).ToArray());
    }

    /// <summary>
    /// Takes chunk coordinates, not a world position. GetChunkFromCoord yields the chunk's
    /// GameObject, so the Chunk component is fetched from it.
    /// </summary>
    Chunk ChunkAt(int x, int z)
    {
        return game.world.GetChunkFromCoord(new ChunkCoord(x, z)).GetComponent<Chunk>();
    }

    /// <summary>
    /// The cursor's own one-slot container holds whatever item is being dragged.
    /// </summary>
    PlayerCursor Cursor => game.inventoryUIManager.cursor;

    [Fact]
    public void Job01_HostAGame()
    {
        // Checks that hosting wires together the world, the single local player with authority,
        // and the camera rig the controller steers by.
        Host();
        Assert.True(game.world.GetComponent<NetworkIdentity>().spawned);
        Assert.Equal("World", game.world.name);
        Assert.True(player.isLocalPlayer && player.hasAuthority);
        Assert.Same(player.gameObject, Assert.Single(game.players));
        CharacterControllerScript controller = player.GetComponent<CharacterControllerScript>();
        Assert.Same(game.cameraScript, controller.cameraScript);
        Assert.Same(game.cameraScript.pivotPoint, controller.playerOrientation);
        // After walking, the follow rig must sit exactly on the player, showing it tracks the
        // player rather than staying at the spawn.
        Run("hold 10 w");
        Assert.Equal(player.transform.position, game.objectsToFollowPlayer.transform.position);
        // Drag and drop rests on this container: initialized, one slot, owned by the player.
        Assert.True(Cursor.container.Initialized());
        Assert.Equal(1, Cursor.container.size);
        Assert.Same(player.gameObject, Cursor.container.owner);
    }

    [Fact]
    public void Job02_GenerateTheWorld()
    {
        Host();
        World world = game.world;
        // Host defaults to seed 42. The 25 chunks are the 5 by 5 block from -2 to 2 on each axis
        // that the loops below walk.
        Assert.Equal(42, world.seed);
        Assert.Equal(25, world.chunks.Count);
        List<GameObject> objects = new List<GameObject>();
        for (int x = -2; x <= 2; x++)
        {
            for (int z = -2; z <= 2; z++)
            {
                Chunk chunk = ChunkAt(x, z);
                Vector3[] vertices = chunk.meshFilter.mesh.vertices;
                // Each chunk mesh is a 33 by 33 vertex grid. Vertex 500 is an interior sample
                // whose height must match GenerateHeight at its world position, so the mesh and
                // the height function agree.
                Assert.Equal(33 * 33, vertices.Length);
                Assert.Equal(WorldGeneration.GenerateHeight(chunk.position + vertices[500]), vertices[500].y, 4);
                objects.AddRange(chunk.GetObjects());
                if (x < 2)
                {
                    // The seam with the chunk to the east has the same normals on both sides
                    Vector3[] normals = chunk.meshFilter.mesh.normals, east = ChunkAt(x + 1, z).meshFilter.mesh.normals;
                    // In row r, the east edge is index r * 33 + 32 and the neighbour's west edge
                    // is r * 33; corner rows 0 and 32 are not compared.
                    for (int row = 1; row < 32; row++)
                    {
                        Assert.Equal(normals[row * 33 + 32], east[row * 33]);
                    }
                }
            }
        }
        Assert.Contains(objects, o => o.name == "Tree(Clone)");
        Assert.Contains(objects, o => o.name == "Bush(Clone)");
        Assert.All(objects, o => Assert.True(o.transform.position.y >= 22f));
        // Trees stand upright, bushes lean with the ground
        Assert.All(objects.Where(o => o.name == "Tree(Clone)"), o => Assert.Equal(Quaternion.identity, o.transform.rotation));
        Assert.Contains(objects, o => o.name == "Bush(Clone)" && Quaternion.Angle(Quaternion.identity, o.transform.rotation) > 1f);
        // World and player must agree on the spawn point, which is the terrain height at (16, 16)
        // plus 0.2. After spawning, the player must still be within 0.25 of it.
        Vector3 spawn = new Vector3(16, WorldGeneration.GenerateHeight(new Vector3(16, 0, 16)) + 0.2f, 16);
        Assert.Equal(spawn, world.defaultSpawnPoint);
        Assert.Equal(spawn, player.spawnPoint);
        Assert.True(Vector3.Distance(spawn, player.transform.position) < 0.25f);

        // Seed -1 is replaced by a generated seed in 0 to int.MaxValue - 1.
        Host(-1);
        Assert.InRange(game.world.seed, 0, int.MaxValue - 1);
    }

    [Fact]
    public void Job03_StreamChunks()
    {
        Host();
        // Sprinting north carries the player into chunk row z 1. That adds the row z 3, making 25
        // + 5 = 30 chunks created, and deactivates row z -2, leaving 25 active.
        Run("hold 120 w+left shift");
        World world = game.world;
        Assert.Equal(1, world.GetChunkCoordFromVector3(player.transform.position).z);
        Assert.Equal(30, world.chunks.Count);
        Assert.Equal(25, world.activeChunks.Count);
        for (int x = -2; x <= 2; x++)
        {
            Assert.True(ChunkAt(x, 3).gameObject.activeSelf);
            Assert.False(ChunkAt(x, -2).gameObject.activeSelf);
        }
        // The nav mesh surface is recentred along with the streaming, to x 16 and z 48 on the
        // horizontal plane.
        Assert.Equal(new Vector2(16, 48), new Vector2(world.navMeshSurface.center.x, world.navMeshSurface.center.z));

        // A server with no local player still creates a chunk a client asks for
        game.player = null;
        // With the local player cleared, the private command is invoked directly to show chunk
        // creation does not depend on one.
        typeof(World).GetMethod("CmdCreateNewChunk", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(world, new object[] { new ChunkCoord(5, 5) });
        Assert.NotNull(world.GetChunkFromCoord(new ChunkCoord(5, 5)));
    }

    [Fact]
    public void Job04_WalkSprintCrouchJump()
    {
        Host();
        Rigidbody body = player.GetComponent<Rigidbody>();
        Animator animator = player.characterModel.GetComponent<Animator>();
        // A few idle frames let the player settle before input; holding d moves along +x.
        Run("frames 5", "hold 25 d");
        float walk = body.velocity.x;
        Assert.InRange(walk, 3f, 5f);
        // The model turns toward the movement, so yaw ends between 45 and 95 degrees.
        Assert.InRange(player.transform.eulerAngles.y, 45f, 95f);
        // The animator's MovementSpeed mirrors the walking velocity to two decimals.
        Assert.Equal(walk, animator.GetFloat("MovementSpeed"), 2);
        Run("hold 25 d+left shift");
        Assert.True(body.velocity.x > walk + 2f);
        Run("hold 25 d+left ctrl");
        // Crouching slows the player below walk speed, sets CrouchDistance to 1 and stays
        // grounded.
        Assert.True(body.velocity.x < walk - 0.5f);
        Assert.Equal(1f, animator.GetFloat("CrouchDistance"));
        Assert.True(animator.GetBool("IsGrounded"));
        Run("press space");
        // A jump sets the vertical velocity to exactly 5 and raises ShouldJump; ten frames later
        // the player is clear of the terrain.
        Assert.Equal(5f, body.velocity.y);
        Assert.True(animator.GetBool("ShouldJump"));
        Run("frames 10");
        Assert.True(player.transform.position.y > WorldGeneration.GenerateHeight(player.transform.position) + 0.3f);
        Assert.False(animator.GetBool("IsGrounded"));
        // syncPos is the position held for network sync, and it must track the airborne player
        // within 0.2.
        Vector3 synced = (Vector3)Private(player.GetComponent<SyncPositionScript>(), "syncPos");
        Assert.True(Vector3.Distance(synced, player.transform.position) < 0.2f);
    }

    [Fact]
    public void Job05_SimpleController()
    {
        Host();
        // A bare object with a rigidbody tests SimplePlayerController apart from the main
        // character. Gravity is off, so only the controller sets its velocity.
        GameObject obj = new GameObject("SimplePlayer", typeof(Rigidbody));
        obj.transform.position = new Vector3(16, 60, 16);
        Rigidbody body = obj.GetComponent<Rigidbody>();
        body.useGravity = false;
        obj.AddComponent<SimplePlayerController>().mainCamera = Camera.main;
        Run("hold 3 w");
        // w walks at 10 along +z, and shift raises the speed to 15 along -x for a. Diagonal s+d is
        // normalized back to magnitude 10, with x equal to -z.
        Assert.Equal(new Vector3(0, 0, 10), body.velocity);
        Run("hold 3 a+left shift");
        Assert.Equal(new Vector3(-15, 0, 0), body.velocity);
        Run("hold 3 s+d");
        Assert.Equal(10f, body.velocity.magnitude, 4);
        Assert.Equal(body.velocity.x, -body.velocity.z, 4);
        // The controller parents the main camera to its own object.
        Assert.Same(obj.transform, Camera.main.transform.parent);
    }

    [Fact]
    public void Job06_Camera()
    {
        Host();
        CameraScript camera = game.cameraScript;
        // Arrow keys move the target rotation and pitch, and the wheel moves the target distance.
        // The 30 extra frames let the actual camera ease toward those targets.
        Run("hold 10 left", "hold 12 up", "scroll down", "scroll down", "scroll down", "frames 30");
        // Rotation is kept in 0 to 360, so it reads 310 rather than a negative angle.
        Assert.Equal(310f, camera.targetCameraRotation);
        Assert.Equal(75f, camera.targetCameraPitch);
        Assert.Equal(20f, camera.targetCameraDistance);
        // The pivot and distance must converge to within 0.2 of their targets.
        Assert.Equal(310f, camera.pivotPoint.eulerAngles.y, 0.2f);
        Assert.Equal(75f, camera.pivotPoint.eulerAngles.x, 0.2f);
        Assert.Equal(20f, camera.cameraDistance, 0.2f);
    }

    [Fact]
    public void Job07_DayAndNight()
    {
        Host();
        TimeController time = game.timeController;
        Light sun = GameObject.Find("SunLight").GetComponent<Light>();
        // Shortly after hosting it is day, with the sun at full intensity and soft shadows.
        Run("frames 5");
        Assert.True(time.IsDay());
        Assert.Equal(1f, sun.intensity, 2);
        Assert.Equal(LightShadows.Soft, sun.shadows);
        Quaternion dayAngle = time.lightsParent.transform.rotation;
        time.ticks = 4999.5f;   // the last tick of the day
        Run("frames 40");
        // Ticks land exactly on 5000 and read as night, so crossing the boundary snaps to it
        // rather than carrying a remainder over.
        Assert.Equal(5000f, time.ticks);
        Assert.True(time.IsNight());
        // Paused at midnight: the time stands, the rig turns the sun below the horizon and its shadows off
        Run("press q");
        time.ticks = 7500f;
        Run("frames 40");
        Assert.Equal(7500f, time.ticks);
        // The rig must turn more than 45 degrees from its day angle.
        Assert.True(Quaternion.Angle(dayAngle, time.lightsParent.transform.rotation) > 45f);
        Assert.Equal(0f, sun.intensity);
        Assert.Equal(LightShadows.None, sun.shadows);

        // A client turns its rig toward the ticks the server syncs
        time.ticks = 2500f;
        // TickUpdate is run as a client reading the synced ticks. At 2500 the target light angle
        // must come back within 1 degree of the day angle captured earlier.
        AsClient(time.TickUpdate);
        Assert.True(Quaternion.Angle(dayAngle, (Quaternion)Private(time, "targetLightAngle")) < 1f);
    }

    [Fact]
    public void Job08_Weather()
    {
        Host();
        WeatherController weather = game.weatherController;
        Run("frames 40");
        // Wind starts at a small non-zero direction within plus or minus 0.1, and snow falls at
        // 200.
        Assert.NotEqual(0f, weather.windDirection);
        Assert.InRange(weather.windDirection, -0.1f, 0.1f);
        Assert.Equal(200f, weather.snowFX.emission.rateOverTime.constant);
        float direction = weather.windDirection + 15f;
        // Together, the three keys turn the wind by 15 degrees and raise snowfall to 4000.
        Run("press b", "press k", "press .");
        Assert.Equal(direction, weather.windDirection);
        Assert.Equal(4000f, weather.snowFX.emission.rateOverTime.constant);
        ParticleSystem.MinMaxCurve snowX = weather.snowFX.velocityOverLifetime.x;
        // The snow's x velocity is cos(direction) * 2 * 20 * 0.5 - 0.5, and the max is one above
        // the min. For direction 0 that gives 19.5 to 20.5.
        Assert.Equal(2f * 20f * Mathf.Cos(direction * Mathf.Deg2Rad) * 0.5f - 0.5f, snowX.constantMin, 3);
        Assert.Equal(snowX.constantMin + 1f, snowX.constantMax, 3);
        foreach (ParticleSystem wind in weather.windFXList)
        {
            // Each wind effect faces the wind and emits between 39.5 and 40.5.
            Assert.Equal(direction, wind.transform.eulerAngles.y, 2);
            Assert.Equal(39.5f, wind.emission.rateOverTime.constantMin);
            Assert.Equal(40.5f, wind.emission.rateOverTime.constantMax);
        }

        // A client's particles follow the wind the server syncs
        weather.windDirection = 90f;
        // Run as a client, the tick must leave the synced direction as set and turn the wind
        // effects to it.
        AsClient(weather.TickUpdate);
        Assert.Equal(90f, weather.windDirection);
        Assert.Equal(90f, weather.windFXList[0].transform.eulerAngles.y, 2);
    }

    [Fact]
    public void Job09_WorldTemperature()
    {
        Host();
        Run("press q");   // time stands still: each tick takes the time of day set here
        // Sets the time of day and lets 40 frames run, then checks that the controller's
        // temperature was copied to the world before returning it.
        float TemperatureAt(float ticks)
        {
            game.timeController.ticks = ticks;
            Run("frames 40");
            Assert.Equal(game.temperatureController.temperature, game.world.temperature);
            return game.world.temperature;
        }

        // The curve gives 50 at midday and 30 at midnight; the noise moves the two less than 5 apart
        float day = TemperatureAt(2500);
        float warmth = player.temperature;
        float night = TemperatureAt(7500);
        Assert.True(day > night + 10f, $"day {day}, night {night}");
        // Across the night reading, the player's warmth moves by a single CalculateDeltaTemp step
        // of the night temperature.
        Assert.Equal(warmth + TemperatureController.CalculateDeltaTemp(night), player.temperature, 4);
    }

    [Fact]
    public void Job10_Survival()
    {
        Host(1496);   // the player spawns on a lake bed, 2 m from the shore
        player.health = 50;
        // A campfire on the shore ahead, then two ticks in the water
        Run("press i", "mouse 1050 540", "click left", "frames 74");
        // Two ticks in the water leave wetTimer between 1.5 and 2.
        Assert.InRange(player.wetTimer, 1.5f, 2f);
        float warmth = player.temperature;
        // Out onto the shore beside the fire for one tick
        Run("hold 20 w", "frames 16");
        Assert.Equal(2503f, game.timeController.ticks);
        Assert.Equal(0f, player.wetTimer);
        // Beside the fire, the ambient value used is the average of the world temperature and 100;
        // a world at 40 counts as 70.
        Assert.Equal(warmth + TemperatureController.CalculateDeltaTemp((game.world.temperature + 100f) / 2f), player.temperature, 4);
        // Health rises a little above 50, yet the label reads "50 HP", so the label shows a whole
        // number. The bars show the exact values.
        Assert.InRange(player.health, 50.01f, 51f);
        // Food has drained three times its per-tick rate from 100.
        Assert.Equal(100f - 3 * PlayerData.foodDrainRate, player.food, 4);
        Assert.Equal("50 HP", GameObject.Find("HealthLabel").GetComponent<Text>().text);
        Assert.Equal(player.health, GameObject.Find("HealthBar").GetComponent<Slider>().value);
        Assert.Equal(player.temperature, GameObject.Find("WarmthBar").GetComponent<Slider>().value);
        Assert.Equal(player.food, GameObject.Find("FoodBar").GetComponent<Slider>().value);
    }

    [Fact]
    public void Job11_Inventory()
    {
        Host();
        // Six logs stack five to a slot, leaving Log x5 and Log x1, and 1 adds a leaf. The seventh
        // log then joins the second stack.
        Repeat(6, "press `");
        Run("press 1", "press tab");
        Assert.True(Scene.paneMiddle.IsEnabled());
        Assert.Equal("Inventory", ((InventoryUI)Scene.paneMiddle.containerUI).titleText.text);
        Assert.Equal("Log x5 | Log x1 | Leaf x1 | - | -", Slots(Scene.paneMiddle));
        Run("press `");
        Assert.Equal("Log x5 | Log x2 | Leaf x1 | - | -", Slots(Scene.paneMiddle));
        RectTransform rect = (RectTransform)Scene.paneMiddle.transform;
        // A single open pane is 290 wide and centred at x 0.
        Assert.Equal(290f, rect.sizeDelta.x);
        Assert.Equal(0f, rect.localPosition.x);
        Run("press tab");
        // Tab toggles the inventory closed, and escape closes it too.
        Assert.False(game.inventoryUIManager.InventoryOpen());
        Run("press tab", "press escape");
        Assert.False(game.inventoryUIManager.InventoryOpen());
    }

    [Fact]
    public void Job12_DragAndDrop()
    {
        Host();
        Run("press `", "press `", "press `", "press 1", "press 1", "press tab");
        // Three logs and two leaves are set up first. Right-clicking the stack of 3 picks up the
        // larger half, 2, and leaves 1.
        Run("slot middle 0 right");
        Assert.Equal("Log x2", Items(Cursor.container));
        // Right-clicking an empty slot sets down a single log from the cursor.
        Run("slot middle 2 right");
        Assert.Equal("Log x1 | Leaf x2 | Log x1 | - | -", Slots(Scene.paneMiddle));
        // Left-clicking a stack of the same kind merges the whole held stack into it and empties
        // the cursor.
        Run("slot middle 0 left");
        Assert.Equal("Log x2 | Leaf x2 | Log x1 | - | -", Slots(Scene.paneMiddle));
        Assert.False(Cursor.IsHoldingItem());
        // Picking up the leaves and clicking the logs swaps them: the leaves go in and the logs
        // stay on the cursor.
        Run("slot middle 1 left", "slot middle 0 left");
        Assert.Equal("Leaf x2 | - | Log x1 | - | -", Slots(Scene.paneMiddle));
        Assert.Equal("Log x2", Items(Cursor.container));
        // Escape returns the held logs to the first empty slot.
        Run("press escape");
        Assert.Equal("Leaf x2 | Log x2 | Log x1 | - | -", Slots(Scene.paneMiddle));
        Assert.False(Cursor.IsHoldingItem());
        // Pick the logs up again and drop them outside the UI, one and then the rest
        Run("slot middle 1 left", "mouse 960 1000", "click right");
        Assert.Equal("Log x1", Items(Cursor.container));
        Run("click left");
        Assert.False(Cursor.IsHoldingItem());
        List<ItemObject> dropped = All<ItemObject>();
        Assert.Equal(2, dropped.Count);
        Assert.All(dropped, o => Assert.Equal("Log x1", o.item.internalData.name + " x" + o.item.instanceData.count));
        Assert.Equal("Leaf x2 | - | Log x1 | - | -", Slots(Scene.paneMiddle));
    }

    [Fact]
    public void Job13_ItemObjects()
    {
        Host();
        // Five logs dropped at the player's feet
        Repeat(5, "press `");
        Run("press tab", "slot middle 0 left", "mouse 960 1000", "click left", "press tab");
        ItemObject itemObject = Assert.Single(All<ItemObject>());
        // An inventory with room for two more logs only
        Repeat(20, "press 1");
        Repeat(3, "press `");
        // Pointing at the dropped logs shows their name box and outline.
        Run("point ItemObject");
        Assert.True(itemObject.itemNameBox.activeSelf);
        Assert.Equal("Log", itemObject.itemNameText.text);
        Assert.True(itemObject.outlineScript.enabled);
        // Clicking takes only what fits: 2 of the 5 logs fill the last slot. The object stays with
        // 3, and its name box hides.
        Run("click left");
        Assert.Equal("Leaf x5 | Leaf x5 | Leaf x5 | Leaf x5 | Log x5", Items(player.inventory));
        Assert.True(itemObject != null);
        Assert.Equal(3, itemObject.item.instanceData.count);
        Assert.False(itemObject.itemNameBox.activeSelf);
    }

    [Fact]
    public void Job14_PickUpObjects()
    {
        Host(11);   // a bush grows 2 m ahead of the spawn point
        Run("point Bush");
        // The bush nearest the player is the one pointed at. Clicking it yields two leaves and
        // destroys it.
        CanPickUp bush = All<CanPickUp>().OrderBy(c => Vector3.Distance(c.transform.position, player.transform.position)).First();
        Assert.True(bush.outlineScript.enabled);
        Run("click left");
        Assert.Equal("Leaf x2 | - | - | - | -", Items(player.inventory));
        // Compared with == rather than Assert.Null, so UnityEngine.Object's overloaded equality
        // can report a destroyed object as null.
        Assert.True(bush == null);
    }

    [Fact]
    public void Job15_StorageChest()
    {
        Host();
        // Three logs are set up first, then u and a click at (960, 500) place a chest.
        Run("press `", "press `", "press `", "press u", "mouse 960 500", "click left");
        StorageContainer chest = Assert.Single(All<StorageContainer>());
        Run("point SmallChest", "click right");
        Assert.True(Scene.paneMiddle.IsEnabled() && Scene.paneRight.IsEnabled());
        // The chest's pane shows ten empty slots.
        Assert.Equal("- | - | - | - | - | - | - | - | - | -", Slots(Scene.paneRight));
        // The two panes side by side, 290 pixels wide each with 5 between them
        Assert.Equal(-147.5f, Scene.paneMiddle.transform.localPosition.x);
        Assert.Equal(147.5f, Scene.paneRight.transform.localPosition.x);
        // All three logs are picked up, then right-clicking the chest puts one into its first
        // slot.
        Run("slot middle 0 left", "point SmallChest", "click right");
        Assert.StartsWith("Log x1 | - | -", Slots(Scene.paneRight));
        // Left-clicking adds the rest, so 1 plus the 2 still held reads Log x3.
        int held = Cursor.GetItem().instanceData.count;
        Run("click left");
        Assert.StartsWith($"Log x{1 + held} | - | -", Slots(Scene.paneRight));
        Assert.False(Cursor.IsHoldingItem());
    }

    [Fact]
    public void Job16_PlaceObjects()
    {
        Host();
        // i shows a campfire ghost that follows the mouse, sits on the terrain and moves right
        // when the mouse does.
        Run("press i", "mouse 960 500");
        GameObject ghost = GameObject.Find("campfire (Ghost)");
        Vector3 first = ghost.transform.position;
        Assert.Equal(WorldGeneration.GenerateHeight(first), first.y, 0.1f);
        Run("mouse 1100 500");
        Assert.True(ghost.transform.position.x > first.x + 0.5f);
        // The wheel turns the ghost (and zooms the camera out)
        Run("scroll down", "frames 15");
        Assert.Equal(15f, ghost.transform.eulerAngles.y, 2);
        Vector3 position = ghost.transform.position;
        // The click places a campfire at the ghost's last position and rotation and ends
        // placement. The fire is tagged Fire, parented to the chunk containing it and listed in
        // that chunk.
        Run("click left");
        Assert.False(game.objectPlacementManager.IsPlacingObject());
        FireSource fire = Assert.Single(All<FireSource>());
        Assert.Equal(position, fire.transform.position);
        Assert.Equal(15f, fire.transform.eulerAngles.y, 2);
        Assert.Equal("Fire", fire.tag);
        Chunk chunk = game.world.GetChunkFromCoord(position).GetComponent<Chunk>();
        Assert.Contains(fire.gameObject, chunk.GetObjects("Fire"));
        Assert.Same(chunk.transform, fire.transform.parent);
        // Placement started with o and cancelled by a right click, and placement started with u
        // and cancelled by escape, both end without placing anything.
        Run("press o", "click right");
        Assert.False(game.objectPlacementManager.IsPlacingObject());
        Run("press u", "press escape", "frames 1");
        Assert.False(game.objectPlacementManager.IsPlacingObject());
        Assert.Single(All<FireSource>());
        Assert.Empty(All<StorageContainer>());
    }

    [Fact]
    public void Job17_Hotbar()
    {
        Host();
        // Scrolling up from slot 0 wraps to 4, the last slot. Scrolling down wraps back to 0 and
        // then moves forward.
        Run("scroll up");
        Assert.Equal(4, game.hotbar.selectedSlot);
        Run("scroll down");
        Assert.Equal(0, game.hotbar.selectedSlot);
        Run("scroll down");
        Assert.Equal(1, game.hotbar.selectedSlot);
    }

    [Fact]
    public void Job18_Chat()
    {
        Host();
        // Enter opens the chat, and a second enter sends the typed text, which shows with a
        // trailing newline.
        Run("press return", "type hello", "press return");
        Assert.Equal("hello\n", Scene.chatText.text);
        Assert.True(Scene.chatText.gameObject.activeSelf);
        // Sending an empty message adds nothing.
        Run("press return", "press return");
        Assert.Equal("hello\n", Scene.chatText.text);
        // 256 more messages reach the clients: the oldest one goes
        ChatManager chat = game.GetComponent<ChatManager>();
        // The private command is called directly 256 times. A frame later exactly 256 lines
        // remain, m0 through m255, so the earlier hello line was dropped.
        MethodInfo write = typeof(ChatManager).GetMethod("CmdWriteMessage", BindingFlags.Instance | BindingFlags.NonPublic);
        for (int i = 0; i < 256; i++)
        {
            write.Invoke(chat, new object[] { new ChatMessage("m" + i, Time.time) });
        }
        Run("frames 1");
        string[] lines = Scene.chatText.text.TrimEnd('\n').Split('\n');
        Assert.Equal(256, lines.Length);
        Assert.Equal("m0", lines[0]);
        Assert.Equal("m255", lines[255]);
    }

    [Fact]
    public void Job19_KonamiCode()
    {
        Host();
        Animator animator = player.characterModel.GetComponent<Animator>();
        AudioSource audio = GameObject.Find("AudioManager").GetComponent<AudioSource>();
        Transform camera = game.cameraScript.transform;
        // After five idle frames, the code keys pressed one per command start the Konami
        // animation.
        Run("frames 5", "press w", "press w", "press s", "press s", "press a", "press d", "press a", "press d", "press b", "press a");
        Assert.True(animator.GetBool("KonamiCodeActivate"));
        Run("frames 30");
        Assert.True(animator.GetBool("KonamiCodeActive"));
        // The jump, the landing and the wait before the music
        Run("frames 150");
        Assert.True(animator.GetBool("StartFlare"));
        Assert.True(audio.isPlaying);
        Assert.Same(Resources.Load("LostHorizon"), audio.clip);
        // During the dance the camera leaves its resting local z of -1.
        Assert.True(camera.localPosition.z > -0.99f);
        // A w press stops the music, clears the animator flags and returns the camera to (0, 0,
        // -1).
        Run("press w", "frames 1");
        Assert.False(audio.isPlaying);
        Assert.False(animator.GetBool("KonamiCodeActive"));
        Assert.False(animator.GetBool("StartFlare"));
        Assert.Equal(new Vector3(0, 0, -1), camera.localPosition);
    }

    [Fact]
    public void Job20_DevCommands()
    {
        Host();
        // r moves the player back to the spawn point after walking away.
        Run("hold 15 w", "press r");
        Assert.Equal(player.spawnPoint, player.transform.position);
        Run("press 9");
        GameObject rabbit = GameObject.Find("Rabbit1(Clone)");
        // 9 spawns a rabbit offset by one unit on every axis from the player, and 8 removes it.
        Assert.Equal(player.transform.position + Vector3.one, rabbit.transform.position);
        Run("press 8");
        Assert.True(rabbit == null);
        // 0 spawns item objects over time: 100 of them after 105 frames.
        Run("press 0", "frames 105");
        Assert.Equal(100, All<ItemObject>().Count);
    }

    [Fact]
    public void Job21_SnowTracks()
    {
        Host();
        // The first image and the first particle system among the player's children are the splat
        // and the brush.
        Image splat = player.GetComponentInChildren<Image>();
        ParticleSystem brush = player.GetComponentInChildren<ParticleSystem>();
        Assert.Equal("StaticSplatBrush(Clone)", splat.name);
        Assert.Equal("SplatBrush(Clone)", brush.name);
        // Spawned 0.2 m above the ground, the player sinks a fifth of the snow's depth
        Assert.InRange(splat.color.a, 0.1f, 0.3f);
        Run("frames 12");
        // Once settled, both are fully opaque and the brush plays. In the air after a jump, the
        // splat clears and the brush stops.
        Assert.Equal(1f, splat.color.a);
        Assert.Equal(1f, brush.main.startColor.color.a);
        Assert.True(brush.isPlaying);
        Run("press space", "frames 8");
        Assert.Equal(0f, splat.color.a);
        Assert.False(brush.isPlaying);

        // The simple brush stands at its configured offset
        SnowTrackManager tracks = player.GetComponent<SnowTrackManager>();
        // Sets the private offset and reruns the private initializer; the Vector2 maps to local x
        // and z, with y at 0.
        typeof(SnowTrackManager).GetField("staticSplatBrushOffset", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(tracks, new Vector2(0.5f, -0.25f));
        typeof(SnowTrackManager).GetMethod("InitializeSplatBrush", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tracks, null);
        Assert.Equal(new Vector3(0.5f, 0, -0.25f), splat.transform.localPosition);
    }

    [Fact]
    public void Job22_AuthorityAndChunkObjects()
    {
        Host();
        Run("press 9", "frames 2");
        GameObject rabbit = GameObject.Find("Rabbit1(Clone)");
        // The host has authority over the spawned rabbit, which starts parented to chunk (0, 0).
        Assert.True(rabbit.GetComponent<NetworkIdentity>().hasAuthority);
        Assert.Same(ChunkAt(0, 0).transform, rabbit.transform.parent);
        // Moving it one chunk width east must reparent it to chunk (1, 0) on the next frame.
        rabbit.transform.position += new Vector3(WorldData.chunkWidth, 0, 0);
        Run("frames 1");
        Assert.Same(ChunkAt(1, 0).transform, rabbit.transform.parent);

        GameObject bush = ChunkAt(0, 0).GetObjects().First(o => o.name == "Bush(Clone)");
        ChunkObject chunkObject = bush.GetComponent<ChunkObject>();
        Assert.Same(ChunkAt(0, 0).gameObject, chunkObject.parentChunk);
        // CmdMoveChunks updates the parent chunk field, the transform parent and both chunks'
        // object lists together.
        chunkObject.CmdMoveChunks(new ChunkCoord(1, 0));
        Assert.Same(ChunkAt(1, 0).gameObject, chunkObject.parentChunk);
        Assert.Same(ChunkAt(1, 0).transform, bush.transform.parent);
        Assert.Contains(bush, ChunkAt(1, 0).GetObjects());
        Assert.DoesNotContain(bush, ChunkAt(0, 0).GetObjects());
        // DestroyObject removes the bush by the next frame, and it leaves chunk (1, 0)'s list.
        chunkObject.DestroyObject();
        Run("frames 1");
        Assert.True(bush == null);
        Assert.DoesNotContain(bush, ChunkAt(1, 0).GetObjects());
    }

    [Fact]
    public void Job23_AClientJoins()
    {
        Host();
        World world = game.world;
        // The server's half: a client's request is answered with the chunks, then the client is synced
        FieldInfo isSynced = typeof(World).GetField("isSynced", BindingFlags.Instance | BindingFlags.NonPublic);
        // Cleared first, so the assertion shows it was CmdRequestSyncChunks that set it.
        isSynced.SetValue(world, false);
        typeof(World).GetMethod("CmdRequestSyncChunks", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(world, new object[] { NetworkServer.connections[0] });
        Assert.True((bool)isSynced.GetValue(world));

        // The client's half: a chunk that is not the server's own builds the coordinate it is handed
        Chunk chunk = Object.Instantiate(world.chunkPrefab).GetComponent<Chunk>();
        AsClient(() => typeof(Chunk).GetMethod("TargetSyncChunk", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(chunk, new object[] { NetworkServer.connections[0], new ChunkCoord(3, 0) }));
        Assert.Same(chunk.gameObject, world.GetChunkFromCoord(new ChunkCoord(3, 0)));
        Vector3[] vertices = chunk.meshFilter.mesh.vertices;
        Assert.Equal(33 * 33, vertices.Length);
        Assert.Equal(WorldGeneration.GenerateHeight(chunk.position + vertices[500]), vertices[500].y, 4);

        // A client's world starts with the offsets the server synced
        World clientWorld = Object.Instantiate(GameObject.Find("NetworkManager").GetComponent<MyNetworkManager>().worldPrefab).GetComponent<World>();
        clientWorld.temperatureOffset = 1234;
        clientWorld.weatherOffset = 5678;
        // Start runs as a client on a world whose offsets were set beforehand, and it must keep
        // them.
        AsClient(() => typeof(World).GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(clientWorld, null));
        Assert.Equal(1234, clientWorld.temperatureOffset);
        Assert.Equal(5678, clientWorld.weatherOffset);
    }

    [Fact]
    public void Job24_Items()
    {
        Host();
        Run("press `", "press `", "press 1");
        Inventory inventory = player.inventory;
        Item logs = inventory.GetItem(0);
        // new Item(0) is an item of the logs' kind and stacks with them; the leaf in slot 1 does
        // not.
        Assert.True(logs.CanStack(new Item(0)));
        Assert.False(logs.CanStack(inventory.GetItem(1)));
        // An empty slot is a null item that keeps its slot
        Assert.True(inventory.GetItem(2).IsNull() && inventory.GetItem(2).HasSlot());
        // A placeholder is never null and never stacks
        Item placeholder = new Item(logs, true);
        Assert.False(logs.CanStack(placeholder));
        placeholder.instanceData.count = 0;
        Assert.False(placeholder.IsNull());
        // Drop(1) takes one log from the stack and puts it on the ground at the player's position.
        logs.Drop(1);
        Assert.Equal("Log x1 | Leaf x1 | - | - | -", Items(inventory));
        ItemObject dropped = Assert.Single(All<ItemObject>());
        Assert.Equal("Log", dropped.item.internalData.name);
        Assert.Equal(1, dropped.item.instanceData.count);
        Assert.Equal(player.transform.position, dropped.transform.position);
    }
}

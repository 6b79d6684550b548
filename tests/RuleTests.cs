/*
 * Pins down single rules by calling the game's methods directly instead of through input. Fields
 * such as temperature, wetTimer and ticks are set, then one TickUpdate or AdvanceTime is run and
 * the result read back. Pure formulas such as CalculateDamage are checked without hosting. Fire
 * spawns and registers a campfire so fire-dependent rules can be tried at chosen spots. World
 * generation tests rehost with several seeds, and the spawn rule theory rebuilds a chunk's
 * vertices to feed TrySpawnObjects.
 */
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules the jobs rest on: inventory and cursor, warmth and wetness, time, chunks, world
/// generation, the Konami code's timing and the camera's bounds.
/// </summary>
public class RuleTests : GameTest
{
    /// <summary>
    /// One count per slot, empty slots included as 0, so an inventory reads as e.g. {5, 5, 0, 0,
    /// 0}.
    /// </summary>
    static int[] Counts(Inventory inventory)
    {
        return inventory.inventory.Select(item => item.instanceData.count).ToArray();
    }

    static List<ItemObject> ItemObjects()
    {
        return GameObject.all.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<ItemObject>()).Where(i => i != null).ToList();
    }

    // A lit campfire placed as ObjectPlacementManager.PlaceObject does, registered in its chunk
    GameObject Fire(Vector3 position)
    {
        // Spawned on the server and added to the chunk found from its position, so chunk-based
        // fire lookups find it.
        GameObject fire = Object.Instantiate((GameObject)Resources.Load("Prefabs/campfire"), position, Quaternion.identity);
        NetworkServer.Spawn(fire);
        game.world.GetChunkFromCoord(position).GetComponent<Chunk>().AddObjectToChunk(fire);
        return fire;
    }

    [Fact]
    public void AddItemFromASlotTakesWhatFitsAndLeavesTheRestInIt()
    {
        Host();
        Inventory inventory = player.inventory, equipment = player.equipmentInventory;
        inventory.AddItem(new Item(0, 23));
        equipment.AddItem(new Item(0, 5));

        // The 23 logs sit as 5, 5, 5, 5, 3. Adding the 5 from equipment moves only 2, AddItem
        // returns that 2, and 3 stay behind.
        Assert.Equal(2, inventory.AddItem(equipment.GetItem(0)));
        Assert.Equal(3, equipment.GetItem(0).instanceData.count);
        Assert.Equal(new[] { 5, 5, 5, 5, 5 }, Counts(inventory));
    }

    [Fact]
    public void AddItemAtIndexSwapsAnotherKindOnlyWhenAsked()
    {
        Host();
        Inventory inventory = player.inventory, equipment = player.equipmentInventory;
        inventory.AddItem(new Item(0, 3));
        equipment.AddItem(new Item(1, 2));

        // With the last argument false, a different kind already at index 0 is not swapped, so
        // both stacks stay where they were.
        inventory.AddItemAtIndex(equipment.GetItem(0), 0, -1, false);
        Assert.Equal(("Log", 3), (inventory.GetItem(0).internalData.name, inventory.GetItem(0).instanceData.count));
        Assert.Equal(("Leaf", 2), (equipment.GetItem(0).internalData.name, equipment.GetItem(0).instanceData.count));
    }

    [Fact]
    public void DroppingFromAnEmptySlotDropsNothing()
    {
        Host();
        // Slot 0 is empty, so no object appears.
        player.inventory.DropItem(0, 1, null);
        Assert.Empty(ItemObjects());
    }

    [Fact]
    public void EscapePutsTheHeldHalfBackOntoItsStackAndDropsWhatNoLongerFits()
    {
        Host();
        Inventory inventory = player.inventory;
        PlayerCursor cursor = game.inventoryUIManager.cursor;
        inventory.AddItem(new Item(0, 5));

        // Right-clicking the stack of 5 picks up 3, the larger half, and escape puts them back,
        // making 5 again.
        Run("press tab", "slot middle 0 right");
        Assert.Equal(3, cursor.GetItem().instanceData.count);
        Run("press escape");
        Assert.False(cursor.IsHoldingItem());
        Assert.Equal(new[] { 5, 0, 0, 0, 0 }, Counts(inventory));

        // The stack the half came from refills meanwhile: one fits back, the other two go to the ground
        Run("slot middle 0 right", "press `", "press `", "press escape");
        Assert.False(cursor.IsHoldingItem());
        Assert.Equal(new[] { 5, 0, 0, 0, 0 }, Counts(inventory));
        ItemObject dropped = Assert.Single(ItemObjects());
        Assert.Equal(("Log", 2), (dropped.item.internalData.name, dropped.item.instanceData.count));
    }

    [Fact]
    public void TemperatureDamageIsPositiveWhenColdNegativeWhenWarmAndWetnessShiftsIt()
    {
        Assert.Equal(0.0475, TemperatureController.CalculateDamage(10, false), 4);
        Assert.Equal(-0.0225, TemperatureController.CalculateDamage(80, false), 4);
        // 30 heals a dry player, but the wet offset makes it cold enough to hurt
        Assert.Equal(-0.0025, TemperatureController.CalculateDamage(30, false), 4);
        // At the same temperature, the wet result is 0.03 higher than the dry one.
        Assert.Equal(0.0275, TemperatureController.CalculateDamage(30, true), 4);
    }

    [Fact]
    public void AFireInRangeHalvesColdDamageButNotHealing()
    {
        Host();
        Vector3 spot = new Vector3(16, 30, 16);
        // The fire stands one unit from the spot, and the away case is 20 units further along x.
        Fire(spot + Vector3.right);
        // Resets health to 50 and the world temperature to 0, runs one tick and returns the health
        // lost. The damage uses the player's temperature after the tick, so the expectations read
        // it back from the player.
        float Damage(Vector3 position, float temperature)
        {
            player.transform.position = position;
            player.temperature = temperature;
            player.health = 50;
            game.world.temperature = 0;
            player.TickUpdate();
            return 50 - player.health;
        }

        float cold = Damage(spot, 10);
        Assert.True(cold > 0);
        // Near the fire, cold damage is halved. Healing at 80 and cold damage 20 units away are
        // unchanged.
        Assert.Equal(0.5f * TemperatureController.CalculateDamage(player.temperature, false), cold, 1e-4);

        float heal = Damage(spot, 80);
        Assert.True(heal < 0);
        Assert.Equal(TemperatureController.CalculateDamage(player.temperature, false), heal, 1e-4);

        float away = Damage(spot + new Vector3(20, 0, 0), 10);
        Assert.Equal(TemperatureController.CalculateDamage(player.temperature, false), away, 1e-4);
    }

    [Fact]
    public void WarmthRisesAtOrAbove50FallsBelowAndStaysInBounds()
    {
        Host();
        player.transform.position = new Vector3(16, 30, 16);
        float Warmth(float worldTemperature, float start)
        {
            game.world.temperature = worldTemperature;
            player.temperature = start;
            player.TickUpdate();
            return player.temperature;
        }

        // 50 is the turning point: ambient 50 raises warmth and 49 lowers it.
        Assert.True(Warmth(50, 50) > 50);
        Assert.True(Warmth(49, 50) < 50);
        // The ambient temperature is held within 0..100 before it moves the warmth
        Assert.Equal(50 + TemperatureController.CalculateDeltaTemp(0), Warmth(-20, 50), 4);
        Assert.Equal(50 + TemperatureController.CalculateDeltaTemp(100), Warmth(200, 50), 4);
        // and so is the warmth itself
        Assert.Equal(TemperatureController.minTemp, Warmth(0, 0.01f));
        Assert.Equal(TemperatureController.maxTemp, Warmth(100, 99.99f));
    }

    [Fact]
    public void WetnessIsCappedInWaterAndDriesSlowlyAwayFromFires()
    {
        Host();
        // Places the player at the given height at (16, 16), sets the timer, runs one tick and
        // returns the timer.
        float Wet(float height, float start)
        {
            player.transform.position = new Vector3(16, height, 16);
            player.wetTimer = start;
            player.TickUpdate();
            return player.wetTimer;
        }

        // In water: the depth counts up to the player's height, the total up to maxWetTimer, no drying
        Assert.Equal(100 + PlayerData.addWetRate * PlayerData.playerHeight, Wet(10, 100), 4);
        Assert.Equal(PlayerData.maxWetTimer, Wet(10, PlayerData.maxWetTimer - 1));
        // Out of it with no fire near: the slow rate
        Assert.Equal(20 - PlayerData.dryRate, Wet(30, 20));
    }

    [Fact]
    public void TimeSnapsOnlyWhenItCrossesIntoTheNextPhase()
    {
        Host();
        TimeController time = game.timeController;
        time.nightSpeed = 3;
        time.ticks = 9998f;
        // From 9998 at night speed 3, the step would reach 10001, past 10000. Ticks snap to 10000
        // instead, and it is day.
        time.AdvanceTime();
        Assert.Equal(10000f, time.ticks);
        Assert.True(time.IsDay());

        time.daySpeed = 2.5f;
        time.AdvanceTime();
        // Inside a phase the step is added as is: 10000 + 2.5.
        Assert.Equal(10002.5f, time.ticks);
    }

    [Fact]
    public void ChunkCoordinatesRoundNegativePositionsDown()
    {
        Host();
        // Positions are floored, not truncated: -32 lands in chunk -1 and -32.1 in chunk -2. Key
        // shows "x,z".
        Assert.Equal("-1,-2", game.world.GetChunkCoordFromVector3(new Vector3(-32f, 5, -32.1f)).Key);
    }

    [Fact]
    public void ASeedGivesTheSameTerrainAndObjectsWithHeightsInBounds()
    {
        (List<string> objects, List<float> heights) Generate(int seed)
        {
            Host(seed);
            // Each call rehosts. Objects are listed by name and position and sorted, so chunk
            // order does not matter.
            List<string> objects = game.world.chunks.Values.SelectMany(chunk => chunk.GetComponent<Chunk>().GetObjects())
                .Where(o => o.GetComponent<ChunkObject>() != null)
                .Select(o => o.name + " " + o.transform.position).OrderBy(s => s).ToList();
            List<float> heights = new List<float>();
            // Heights are sampled on a 101 by 101 grid spanning -500 to 500.
            for (int x = -500; x <= 500; x += 10)
            {
                for (int z = -500; z <= 500; z += 10)
                {
                    heights.Add(WorldGeneration.GenerateHeight(new Vector3(x, 0, z)));
                }
            }
            return (objects, heights);
        }

        var first = Generate(42);
        var other = Generate(7);
        var again = Generate(42);

        Assert.NotEmpty(first.objects);
        Assert.Equal(first.objects, again.objects);
        Assert.Equal(first.heights, again.heights);
        // The same seed repeats objects and heights exactly, and a different seed changes both.
        Assert.NotEqual(first.objects, other.objects);
        Assert.NotEqual(first.heights, other.heights);

        foreach (List<float> heights in new[] { first.heights, other.heights })
        {
            // Heights stay between waterDepth and maxHeight, and some fall below the water level
            // while some rise above it.
            Assert.All(heights, h => Assert.InRange(h, WorldData.waterDepth, WorldData.maxHeight));
            Assert.Contains(heights, h => h < WorldGeneration.waterLevel);
            Assert.Contains(heights, h => h > WorldGeneration.waterLevel);
        }
    }

    [Theory]
    [InlineData("minHeight")]
    [InlineData("cannotSpawn")]
    [InlineData("density")]
    public void SpawnRulesDecideWhichVerticesGetAnObject(string rule)
    {
        Host();
        Chunk chunk = game.world.chunks[new ChunkCoord(0, 0)].GetComponent<Chunk>();
        List<Vector3> vertices = new List<Vector3>();
        for (int z = 0; z < WorldData.chunkWidth; z++)
        {
            for (int x = 0; x < WorldData.chunkWidth; x++)
            {
                // One vertex per x and z at the chunk's stored height, row by row along z; the
                // tree stands on vertex (16, 16).
                vertices.Add(chunk.position + new Vector3(x, chunk.GetHeightValue(x, z), z));
            }
        }
        GameObject tree = Object.Instantiate(game.objectPrefabs[0], vertices[16 * WorldData.chunkWidth + 16], Quaternion.identity);

        // Everything else allows every vertex
        SpawnRules rules = new SpawnRules { minHeight = -1, minSlope = -1, maxSlope = -1, threshold = 0, density = 1 };
        System.Func<Vector3, bool> allowed;
        if (rule == "minHeight")
        {
            // The median height is used, so roughly half the vertices qualify.
            float median = vertices.Select(v => v.y).OrderBy(y => y).ElementAt(vertices.Count / 2);
            rules.minHeight = median;
            allowed = v => v.y >= median;
        }
        else if (rule == "cannotSpawn")
        {
            // No bush may stand within 2 of the tree.
            rules.spawnRelations = new[] { new SpawnRelation { prefabType = "tree", cannotSpawn = true, maxDistance = 2f } };
            allowed = v => Vector3.Distance(v, tree.transform.position) > 2f;
        }
        else
        {
            // Density 0 allows no vertex.
            rules.density = 0;
            allowed = v => false;
        }

        GameObject bush = game.objectPrefabs[1];
        // The bush prefab's rules are replaced, and generation is reinitialized with the bush as
        // the only spawnable prefab.
        bush.GetComponent<Spawnable>().spawnRules = rules;
        WorldGeneration.InitializeWorldGeneration(42, new List<GameObject> { bush });
        List<GameObject> spawned = WorldGeneration.TrySpawnObjects(vertices, new List<GameObject> { tree }, chunk.meshCollider);

        // Spawned positions must equal the allowed vertices in the same order, so each allowed
        // vertex gets exactly one bush.
        Assert.Equal(vertices.Where(allowed).ToList(), spawned.Select(o => o.transform.position).ToList());
        // Except for density, the rule must have excluded some vertices and allowed others.
        Assert.True(rule == "density" || spawned.Count > 0 && spawned.Count < vertices.Count);
    }

    [Fact]
    public void KonamiCodeNeedsEveryKeyWithinAQuarterSecond()
    {
        Host();
        Run("frames 50");
        CharacterControllerScript controller = player.GetComponent<CharacterControllerScript>();
        Animator animator = player.characterModel.GetComponent<Animator>();
        // Either the controller's flag or the animator's can show the activation, so both are
        // checked.
        bool Activated() => controller.activateKonamiCode || animator.GetBool("KonamiCodeActivate");
        string[] code = { "w", "w", "s", "s", "a", "d", "a", "d", "b", "a" };
        // Each key one frame, then gap frames: keys 0.02 * (gap + 1) s apart
        void Enter(IEnumerable<string> keys, int gap)
        {
            foreach (string key in keys)
            {
                Run("frames " + gap, "press " + key);
            }
        }

        // 0.26 s between the fifth and the sixth key starts it over
        Enter(code.Take(5), 11);
        Run("frames 1");
        Enter(code.Skip(5), 11);
        Run("frames 1");
        Assert.False(Activated());

        // After 20 idle frames, the full code with 0.24 s gaps activates.
        Run("frames 20");
        Enter(code, 11);
        Run("frames 1");
        Assert.True(Activated());
    }

    [Fact]
    public void CameraClampsPitchAndDistanceAndWrapsRotation()
    {
        Host();
        CameraScript camera = game.cameraScript;
        float Pitch(float value) { camera.SetTargetCameraPitch(value); return camera.targetCameraPitch; }
        float Distance(float value) { camera.SetTargetCameraDistance(value); return camera.targetCameraDistance; }
        float Rotation(float value) { camera.SetTargetCameraRotation(value); return camera.targetCameraRotation; }

        // Pitch 5 is raised to 10 and distance 1 to 8, while rotation -365 wraps to 355 and 360 to
        // 0.
        Assert.Equal((10f, 8f), (Pitch(5), Distance(1)));
        Assert.Equal((355f, 0f), (Rotation(-365), Rotation(360)));
    }
}

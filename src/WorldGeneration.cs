using System.Collections.Generic;
using UnityEngine;

public static class WorldGeneration
{
    // The water surface; Player.IsInWater uses the same height
    public static float waterLevel = 21.45f;

    private static int seed;
    private static List<GameObject> objectPrefabs = new List<GameObject>();

    // Terrain noise octaves: broad hills first, then finer detail
    private static readonly float[] octaveScales = { 0.008f, 0.02f, 0.05f };
    private static readonly float[] octaveWeights = { 0.6f, 0.3f, 0.1f };
    private static Vector2[] octaveOffsets = new Vector2[0];

    // Noise below this level lies under water (a few lakes); above it the land rises to the hills
    private static float lakeNoiseLevel = 0.36f;
    private static float hillHeight = 40f;

    // One spawn noise offset per prefab, so each kind grows in its own patches
    private static Vector2[] prefabNoiseOffsets = new Vector2[0];

    public static void InitializeWorldGeneration(int seed, List<GameObject> objectPrefabs)
    {
        WorldGeneration.seed = seed;
        WorldGeneration.objectPrefabs = objectPrefabs;

        // All noise offsets come from the seed, so a seed always gives the same world
        System.Random random = new System.Random(seed);
        octaveOffsets = new Vector2[octaveScales.Length];
        for (int i = 0; i < octaveOffsets.Length; i++)
        {
            octaveOffsets[i] = RandomOffset(random);
        }

        prefabNoiseOffsets = new Vector2[objectPrefabs.Count];
        for (int i = 0; i < prefabNoiseOffsets.Length; i++)
        {
            prefabNoiseOffsets[i] = RandomOffset(random);
        }

        Debug.Log("(WorldGeneration) Initialized with seed " + seed + " and " + objectPrefabs.Count + " object prefabs");
    }

    private static Vector2 RandomOffset(System.Random random)
    {
        // Kept small so the noise coordinates keep their float precision
        return new Vector2((float)random.NextDouble() * 1000f, (float)random.NextDouble() * 1000f);
    }

    public static float GenerateHeight(Vector3 worldPosition)
    {
        float noise = 0f;
        for (int i = 0; i < octaveScales.Length; i++)
        {
            noise += octaveWeights[i] * Mathf.PerlinNoise(worldPosition.x * octaveScales[i] + octaveOffsets[i].x, worldPosition.z * octaveScales[i] + octaveOffsets[i].y);
        }

        // The shore is where the noise meets lakeNoiseLevel; the lake beds flatten out at waterDepth
        float height = waterLevel + (noise - lakeNoiseLevel) / (1f - lakeNoiseLevel) * hillHeight;
        return Mathf.Clamp(height, WorldData.waterDepth, WorldData.maxHeight);
    }

    // Tries each prefab at each vertex (world positions), at most one object per vertex.
    // Slope is 1 - normal.y of the ground: 0 is flat, 1 is a vertical wall.
    public static List<GameObject> TrySpawnObjects(List<Vector3> vertices, List<GameObject> nearbyObjects, MeshCollider meshCollider)
    {
        List<GameObject> spawnedObjects = new List<GameObject>();

        foreach (Vector3 vertex in vertices)
        {
            // Seeded by the seed and the position, so a place always rolls the same chances
            System.Random random = new System.Random(PositionSeed(vertex));

            for (int i = 0; i < objectPrefabs.Count; i++)
            {
                // Drawn for every prefab, so each prefab's roll does not depend on the others
                double chance = random.NextDouble();

                GameObject prefab = objectPrefabs[i];
                Spawnable spawnable = prefab.GetComponent<Spawnable>();
                if (spawnable == null)
                {
                    continue;
                }
                SpawnRules rules = spawnable.spawnRules;

                // Cheap checks first
                if (!CheckHeight(vertex.y, rules) || !CheckNoise(vertex, rules, prefabNoiseOffsets[i]) || chance >= rules.density)
                {
                    continue;
                }

                // The ground normal, from the chunk's mesh under the vertex
                RaycastHit hit;
                if (!meshCollider.Raycast(new Ray(vertex + Vector3.up, Vector3.down), out hit, 2f))
                {
                    continue;
                }
                if (!CheckSlope(1f - hit.normal.y, rules))
                {
                    continue;
                }

                if (!rules.ignoreSpawnRelations && !CheckSpawnRelations(vertex, rules.spawnRelations, nearbyObjects, spawnedObjects))
                {
                    continue;
                }

                Quaternion rotation = prefab.transform.rotation;
                if (rules.spawnNormal)
                {
                    rotation = Quaternion.FromToRotation(Vector3.up, hit.normal) * rotation;
                }

                GameObject obj = Object.Instantiate(prefab, vertex, rotation);
                // Chunks keep track of their objects through ChunkObject
                if (obj.GetComponent<ChunkObject>() == null)
                {
                    obj.AddComponent<ChunkObject>().objectType = prefab.name;
                }
                spawnedObjects.Add(obj);
                break;
            }
        }

        return spawnedObjects;
    }

    private static int PositionSeed(Vector3 position)
    {
        unchecked
        {
            return seed * 73856093 ^ Mathf.RoundToInt(position.x) * 19349663 ^ Mathf.RoundToInt(position.z) * 83492791;
        }
    }

    private static bool CheckHeight(float height, SpawnRules rules)
    {
        if ((rules.minHeight != -1 && height < rules.minHeight) || (rules.maxHeight != -1 && height > rules.maxHeight))
        {
            return false;
        }

        // Distance to water is the height above the water surface
        float distanceWater = height - waterLevel;
        return (rules.minDistanceWater == -1 || distanceWater >= rules.minDistanceWater)
            && (rules.maxDistanceWater == -1 || distanceWater <= rules.maxDistanceWater);
    }

    private static bool CheckNoise(Vector3 position, SpawnRules rules, Vector2 offset)
    {
        return Mathf.PerlinNoise(position.x * rules.scale + offset.x, position.z * rules.scale + offset.y) >= rules.threshold;
    }

    private static bool CheckSlope(float slope, SpawnRules rules)
    {
        return (rules.minSlope == -1 || slope >= rules.minSlope) && (rules.maxSlope == -1 || slope <= rules.maxSlope);
    }

    private static bool CheckSpawnRelations(Vector3 position, SpawnRelation[] relations, List<GameObject> nearbyObjects, List<GameObject> spawnedObjects)
    {
        if (relations == null)
        {
            return true;
        }

        foreach (SpawnRelation relation in relations)
        {
            bool foundWithinMax = false;
            foreach (List<GameObject> objects in new List<GameObject>[] { nearbyObjects, spawnedObjects })
            {
                foreach (GameObject obj in objects)
                {
                    // Destroyed objects and objects without a type (players) do not count
                    if (obj == null)
                    {
                        continue;
                    }
                    ChunkObject chunkObject = obj.GetComponent<ChunkObject>();
                    if (chunkObject == null || chunkObject.objectType != relation.prefabType)
                    {
                        continue;
                    }

                    float distance = Vector3.Distance(position, obj.transform.position);
                    if (relation.minDistance != -1 && distance < relation.minDistance)
                    {
                        return false;
                    }
                    if (relation.maxDistance == -1 || distance <= relation.maxDistance)
                    {
                        if (relation.cannotSpawn)
                        {
                            return false;
                        }
                        foundWithinMax = true;
                    }
                }
            }

            // Without cannotSpawn, a max distance asks for at least one of the type within it
            if (!relation.cannotSpawn && relation.maxDistance != -1 && !foundWithinMax)
            {
                return false;
            }
        }

        return true;
    }
}

using UnityEngine;

/// <summary>
/// Serializable so each Spawnable's rules can be edited in the Inspector.
/// </summary>
[System.Serializable]
public class SpawnRules
{
    public float minHeight = 22f;
    public float maxHeight = -1;
    public float minSlope;
    public float maxSlope = 0.5f;
    public float scale = 0.5f;
    public float density = 0.25f;
    public float threshold = 0.6f;      // chance that an item will spawn at location
    public bool spawnNormal;

    // Water distance rule
    public float minDistanceWater = -1;
    public float maxDistanceWater = -1;

    // Spawn Relations
    public bool ignoreSpawnRelations;
    public SpawnRelation[] spawnRelations;
}

/// <summary>
/// Serializable so relations can be listed in the spawnRelations array in the Inspector.
/// </summary>
[System.Serializable]
public class SpawnRelation
{
    public string prefabType;
    public bool cannotSpawn;
    public float minDistance = -1;
    public float maxDistance = -1;
}

// The rules world generation follows when placing this prefab
public class Spawnable : MonoBehaviour
{
    public SpawnRules spawnRules = new SpawnRules();
}

/*
 * Holds the static tuning values for the player: stat starts and bounds, per-tick rates, ranges
 * and movement numbers. Player reads them every tick. The fields are static but not readonly, so
 * changing one at runtime affects every reader.
 */
using UnityEngine;

public static class PlayerData
{
    // Player dims, units specified in meters
    public static float playerHeight = 1.0f;

    // Base stats
    public static float maxHealth = 100;
    public static float baseSpeed = 1;
    public static float basePlayerTemp = 80;

    // Damage
    public static float coldDamageTemp = 0.2f;
    
    // Heal
    public static float baseHealRate = 0.05f;
    public static float baseColdDamageRate = 0.05f;
    /// <summary>
    /// Multiplier applied only to positive damage while any fire is in the nearby list.
    /// </summary>
    public static float coldDamageReductionNearFire = 0.5f;

    // Wetness
    public static float dryRate = 1f;
    /// <summary>
    /// Wetness removed per tick away from fires and beside a lit fire, respectively.
    /// </summary>
    public static float dryRateFire = 5f;
    public static float addWetRate = 2f;
    /// <summary>
    /// 60 × 80 = 4800 ticks; at the stated 80 ticks per minute, that is 60 minutes of wetness.
    /// </summary>
    public static float maxWetTimer = 60f * 80f; // in ticks, 80 ticks per min

    // Starting stats
    public static float startingHealth = 100;
    public static float startingTemperature = 80;
    public static float startingFood = 100f;
    public static float startingWater = 100f;

    // Respawn stats
    public static float respawnHealth = 80;
    public static float respawnTemperature = 80;
    public static float respawnFood = 60f;
    public static float respawnWater = 60f;

    // Bounds
    public static float maxFood = 100f;
    public static float maxWater = 100f;
    public static float maxStamina = 100f;

    // Food and water depletion
    public static float foodDrainRate = 0.008f;
    public static float staminaDrainRate = 0.05f;

    // Misc
    public static float interactRange = 3f;
    public static int defaultInventorySize = 5;
    public static int defaultHotbarSize = 5;

    // Movement
    public static float baseMovementSpeed = 4.0f;
    public static float baseSprintSpeedMultiplier = 1.75f;
    public static float sprintSpeedThreshold = 4f;
    public static float walkSpeedThreshold = 0.1f;
}

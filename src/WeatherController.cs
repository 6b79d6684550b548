/*
 * Drives wind and snow particle effects from synced weather values. On each TickUpdate the server
 * nudges the synced wind direction at random. Every instance then turns wind speed and direction
 * into x and z velocity bands for the snow, and sets the yaw and emission of each wind effect.
 */
using UnityEngine;
using Mirror;

public class WeatherController : NetworkBehaviour
{
    public Game game = default;
    private TimeController timeController;
    public int defaultSnowEmission = 200;
    public float defaultWindSpeed = 2F;
    public int defaultWindEmission = 2;
    public float maxWindSpeed = 20F;
    public float maxSnowEmissionRate = 20;
    public float windVariation = 0.5F;
    public float windDirectionChangeRate = 0.1F;
    [SyncVar] public float windSpeed = 1F;
    [SyncVar] public float snowEmissionRate = 1F;
    [SyncVar] public float snowVelocityRate = 0.5F;
    [SyncVar] public float windDirection = 0f;
    public ParticleSystem snowFX;
    public ParticleSystem[] windFXList;
    private int weatherOffset;
    public float changeWeatherThreshold = 0.999F;
    public bool shouldChangeWeather = true;

    void Awake()
    {
        game = GetComponent<Game>();
    }

    void Start()
    {
        weatherOffset = Random.Range(0, 10000000);
        timeController = game.timeController;
    }

    public void TickUpdate()
    {
        // The server moves the synced wind; every instance sets its particles from it.
        if (NetworkServer.active)
            CalculateWeather();
        UpdateWeather();
    }

    public void CalculateWeather()
    {
        // The scale-and-divide leaves a uniform step within ±windDirectionChangeRate degrees, at
        // most 0.1 per tick by default, and the angle is never wrapped.
        windDirection += Random.Range(-10000f * windDirectionChangeRate, 10000f * windDirectionChangeRate)/10000f;
    }

    public void UpdateWeather()
    {
        SetWindVelocity();
        SetSnowParticleMultiplier();
    }

    public void SetWindVelocity()
    {
        float windSpeedX = GetWindSpeedX();
        float windSpeedZ = GetWindSpeedZ();

        // The module writes through to the particle system, but its MinMaxCurves are copies, so
        // each curve is edited and then assigned back.
        ParticleSystem.VelocityOverLifetimeModule velMod = snowFX.GetComponent<ParticleSystem>().velocityOverLifetime;
        ParticleSystem.MinMaxCurve velCurveX = velMod.x;
        ParticleSystem.MinMaxCurve velCurveZ = velMod.z;
        // Each axis gets a band of ±windVariation around the scaled wind; windSpeedX 4 with
        // snowVelocityRate 0.5 and variation 0.5 gives 1.5 to 2.5.
        velCurveX.constantMin = (windSpeedX * snowVelocityRate) - windVariation;
        velCurveX.constantMax = (windSpeedX * snowVelocityRate) + windVariation;
        velCurveZ.constantMin = (windSpeedZ * snowVelocityRate) - windVariation;
        velCurveZ.constantMax = (windSpeedZ * snowVelocityRate) + windVariation;
        velMod.x = velCurveX;
        velMod.z = velCurveZ;

        foreach (ParticleSystem windFX in windFXList) {
            // Only the yaw follows windDirection; the pitch and roll stay as they are.
            windFX.transform.rotation = Quaternion.Euler(new Vector3(windFX.transform.eulerAngles.x, windDirection, windFX.transform.eulerAngles.z));
            ParticleSystem.EmissionModule emissionMod = windFX.emission;
            ParticleSystem.MinMaxCurve emissionCurve = emissionMod.rateOverTime;
            emissionCurve.constantMin = (defaultWindEmission * windSpeed) - windVariation;
            emissionCurve.constantMax = (defaultWindEmission * windSpeed) + windVariation;
            emissionMod.rateOverTime = emissionCurve;
        }
    }

    public void SetSnowParticleMultiplier()
    {
        ParticleSystem.EmissionModule emission = snowFX.GetComponent<ParticleSystem>().emission;
        // Assigning a float sets a constant rate: by default 200 times 1 gives 200 particles per
        // second.
        emission.rateOverTime = defaultSnowEmission * snowEmissionRate;
    }

    public float GetWindSpeedX()
    {
        return defaultWindSpeed * windSpeed * Mathf.Cos(windDirection * Mathf.Deg2Rad);
    }

    public float GetWindSpeedZ()
    {
        // Together with GetWindSpeedX this gives the local +x axis of an object yawed by
        // windDirection, the yaw the wind effects get; 90 degrees gives x 0 and z -2 at default
        // speeds.
        return -defaultWindSpeed * windSpeed * Mathf.Sin(windDirection * Mathf.Deg2Rad);
    }
}

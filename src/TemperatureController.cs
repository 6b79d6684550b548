/*
 * Computes world temperature on the server from a day-cycle sine curve plus Perlin noise, clamped
 * to 0..100. It also offers static formulas for temperature damage and for the rate of temperature
 * change. TickUpdate needs Start to have run, because it reads the timeController that Start
 * fetches.
 */
using Mirror;
using UnityEngine;

public class TemperatureController : NetworkBehaviour
{
    // temperatures to the nearest percent
    public static float minTemp = 0, maxTemp = 100, freezingTemp = 50;

    public static float wetTempOffset = -20;

    public static float warmTempOffset = 0.5f;
    public static float coldTempOffset = -0.1f;
    public static float deltaTempRate = 0.1f;

    public static float baseMaxWorldTemp = 35f;
    public static float baseMinWorldTemp = 15f;
    public static float worldTempVarianceAmount = 15f;
    public static float worldTempVarianceScale = 10000f;

    public static float wetDamageMultiplier = 2;

    public Game game;
    private TimeController timeController;

    public float temperature;
    int temperatureOffset;

    void Awake()
    {
        game = GetComponent<Game>();
    }

    void Start()
    {
        // A random noise row per instance, so separate worlds follow different weather.
        temperatureOffset = Random.Range(0, 10000000);
        timeController = game.timeController;
    }

    [ServerCallback]
    public void TickUpdate()
    {
        if (!NetworkServer.active)
            return;

        CalculateTemperature();
    }

    void CalculateTemperature() {
        // One full sine period spans ticksInCycle ticks.
        float sinFunc = Mathf.Sin(timeController.GetTime() * Mathf.PI / (timeController.ticksInCycle / 2));

        // With defaults the half range is 10: sine 1 gives 50, sine 0 gives 40, sine -1 gives 30;
        // the 0.36 power keeps values near the extremes for longer.
        float a =
            ((sinFunc < 0) ? -1 : 1) *
            ((baseMaxWorldTemp - baseMinWorldTemp) / 2) * // amount
            Mathf.Pow(Mathf.Abs(sinFunc), 0.36f) + // curve
            (baseMaxWorldTemp - baseMinWorldTemp)/2 + worldTempVarianceAmount + // vertical movement
            baseMinWorldTemp; // base temp

        // PerlinNoise is roughly 0..1, so b spans about -15..15 and the total about 15..65 before
        // clamping.
        float b = (Mathf.PerlinNoise(timeController.ticks / worldTempVarianceScale + 0.001f, temperatureOffset) * worldTempVarianceAmount * 2) - worldTempVarianceAmount;
        temperature = a + b;

        temperature = temperature < minTemp ? minTemp : temperature;
        temperature = temperature > maxTemp ? maxTemp : temperature;
    }

    public static float CalculateDamage(float temperature, bool isWet) {
        float Mod(float a, float b) {
            // A floored modulo that stays non-negative for negative inputs, unlike the % operator.
            return a - b * Mathf.Floor(a / b);
        }

        // When dry and between -40 and 140, the squared term is 0 from 20 up to 80 and 1
        // otherwise; wet shifts that band to 40..100. At 100 dry: floor(140/60 mod 3 - 1) = 1,
        // giving -(0.8 + baseHealRate).
        float result = -(
                // math
                ((temperature - 60) / 50) *
                Mathf.Pow(Mathf.Floor(Mod((temperature + 40 + (isWet ? wetTempOffset : 0)) / 60, 3) - 1), 2) +

                // damage rates
                PlayerData.baseHealRate);

        return result * ((result < 0) ? PlayerData.baseHealRate : PlayerData.baseColdDamageRate);
    }

    public static float CalculateDeltaTemp(float counterTemp)
    {
        // At 0: -0.893 - 0.1 = -0.993, times 0.1 is about -0.099. At 50: 0 + 0.6 - 0.1 = 0.5,
        // giving 0.05. At 100: 0.893 + 1.2 - 0.1 gives about 0.199; the step rises at 50 and 100.
        return
            // Curve
            (Mathf.Pow(counterTemp-50, 5) / 350000000 +

            // Step offset
            (warmTempOffset - coldTempOffset) * Mathf.Floor((counterTemp + 0.00001f)/50) +
            
            // Vertical offset
            coldTempOffset) *
            


            deltaTempRate;
    }
}

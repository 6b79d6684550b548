/*
 * Runs a networked day/night clock and turns a light rig to follow it. On TickUpdate the server
 * advances the synced ticks, snapping them at each half-cycle, and every instance computes a
 * target rig rotation from the time of day; FixedUpdate eases the rig toward that target.
 */
using Mirror;
using UnityEngine;

public class TimeController : NetworkBehaviour
{
    public Game game = default;
    public Light mainSunLight;
    public Light mainMoonLight;
    public GameObject lightsParent;
    [SyncVar] public int ticksInCycle = 10000; // Number of ticks that marks an in-game day
    public float lightRotationLerpRate = 2.5f; // How quickly the angle of the lightsParent rotates

    public float daySpeed = 1f;
    public float nightSpeed = 1f;
    public bool shouldPassTime = true;
    [SyncVar] public float ticks = 2500f;
    public static float dayStarts = 0.0f;
    public static float nightStarts = 0.5f;

    private float currentPhase;
    private Quaternion targetLightAngle;
    private float lightsRoll;

    void Awake()
    {
        game = GetComponent<Game>();
    }
    void Start()
    {
        // The rig keeps the roll it has in the scene
        lightsRoll = lightsParent.transform.eulerAngles.z;
        // True places the rig straight at the target instead of easing toward it.
        AdjustLighting(true);
    }

    // Update is called once per frame
   [ServerCallback]
    void Update()
    {
        if (!NetworkServer.active)
            return;
    }

    public void TickUpdate()
    {
        // The server advances the synced ticks; every instance turns its light rig from them.
        if (NetworkServer.active)
            AdvanceTime();

        AdjustLighting();
    }

    void FixedUpdate()
    {
        LerpLightRotation();
    }

    ///<summary>Returns number of ticks within a day.</summary>
    public int GetTime()
    {
        // Truncates ticks before the modulo, so 12500.7 ticks in a 10000-tick cycle give 2500.
        return (int)ticks % ticksInCycle;
    }

    public void AdvanceTime()
    {
        if (shouldPassTime)
        {
            this.ticks += IsDay() ? daySpeed : nightSpeed;
            int newPhase = (int)Mathf.Floor(ticks / (ticksInCycle / 2));
            if (currentPhase != newPhase)
            {
                currentPhase = newPhase;
                // Crossing into a new half-cycle drops the overshoot: 4999.5 plus a speed of 1
                // gives 5000.5, stored as 5000.
                this.ticks = currentPhase * (ticksInCycle / 2f);
                bool isDay = IsDay();
                Debug.Log("Hitting new phase. Current state: " + (isDay ? "Day" : "Night"));
            }
        }
    }

    public bool IsDay()
    {
        // With the static defaults 0 and 0.5, day is time 0 through 4999 of a 10000-tick cycle and
        // night is the rest.
        return GetTime() >= (ticksInCycle * dayStarts) && GetTime() < (ticksInCycle * nightStarts);
    }

    public bool IsNight()
    {
        return !IsDay();
    }

    void AdjustLighting(bool instant = false)
    {
        float Mod(float x, float freq)
        {
            return x - freq * Mathf.Floor(x / freq);
        }
        float x = GetTime();
        float dayLength = ticksInCycle;
        float oscillation = 65.5307667f * Mathf.Atan((Mod(x + (dayLength / 4), (dayLength / 2)) - (dayLength / 4)) / (dayLength / 20));
        // With 10000 ticks, time 0 gives angle 0 and time 5000 gives 180; near 2500 and 7500 the
        // atan term flips sign just as this offset steps by 180, so the angle passes smoothly
        // through about 90 and 270.
        float offsetHalfway = 180 * Mathf.Floor((Mod(x + (dayLength / 4), dayLength)) / (dayLength / 2));
        float angle = Mod(oscillation + offsetHalfway, 360);
        targetLightAngle = Quaternion.Euler(new Vector3(angle, -30, lightsRoll));
        if (instant)
        {
            lightsParent.transform.rotation = targetLightAngle;
        }
    }

    void LerpLightRotation()
    {
        // Each step covers a share of the remaining gap, so the rig slows as it nears the target.
        lightsParent.transform.rotation = Quaternion.Lerp(lightsParent.transform.rotation, targetLightAngle, lightRotationLerpRate * Time.deltaTime);
    }
}

using UnityEngine;

/// <summary>
/// A source of warmth (campfire, torch). Players within warmthDistance of a lit fire are warmed
/// toward its temperature and dry faster.
/// </summary>
public class FireSource : MonoBehaviour
{
    public float warmthDistance = 3f;
    public float temperature = 100f;

    // Fires start lit
    private bool activated = true;

    public bool IsActivated()
    {
        return activated;
    }
}

/*
 * Lets the game preview a prefab and then place it. StartPlaceObject loads the prefab from
 * Resources and turns a copy of it into an inert ghost. Update then moves the ghost under the
 * mouse every frame, and RotateGhost turns it about the vertical axis. PlaceObject, on the server
 * only, spawns a real copy at the ghost's pose and gives it to the chunk under it. A new placement
 * and each successful place both call StopPlaceObject, so at most one ghost exists.
 */
using UnityEngine;
using Mirror;

public class ObjectPlacementManager : MonoBehaviour
{
    public Game game;

    private GameObject prefab;
    private GameObject ghost;
    private float ghostRotation = 0f;

    void Awake()
    {
        game = GetComponent<Game>();
    }

    void Update()
    {
        if (IsPlacingObject())
        {
            MoveGhost();
        }
    }

    public bool IsPlacingObject()
    {
        return ghost != null;
    }

    public void StartPlaceObject(string objectName)
    {
        // Removes any earlier ghost so that starting a new placement never leaves the old one in
        // the scene.
        StopPlaceObject();

        prefab = Resources.Load("Prefabs/" + objectName, typeof(GameObject)) as GameObject;
        if (prefab == null)
        {
            Debug.LogError("(ObjectPlacementManager) No prefab named: " + objectName);
            return;
        }

        Debug.Log("(ObjectPlacementManager) Placing " + objectName);
        ghost = Instantiate(prefab);
        ghost.name = objectName + " (Ghost)";
        // The ghost goes on the ignored layer before its first move, so the mouse ray cannot hit
        // the ghost itself.
        MakeGhost(ghost.transform);
        MoveGhost();
    }

    public void StopPlaceObject()
    {
        if (ghost != null)
        {
            Destroy(ghost);
        }
        ghost = null;
        prefab = null;
    }

    public void PlaceObject()
    {
        // Nothing to place while the ghost is off the ground
        if (!IsPlacingObject() || !ghost.activeSelf)
        {
            return;
        }

        // Objects are spawned by the server
        if (!NetworkServer.active)
        {
            Debug.LogWarning("(ObjectPlacementManager) Only the server can place objects");
            return;
        }

        Vector3 position = ghost.transform.position;
        GameObject chunkObject = game.world.GetChunkFromCoord(position);
        if (chunkObject == null)
        {
            Debug.LogError("(ObjectPlacementManager) No chunk to place the object in at: " + position);
            return;
        }

        // The placed copy takes the ghost's rotation, so it faces the same way as the preview.
        GameObject obj = Instantiate(prefab, position, ghost.transform.rotation);
        NetworkServer.Spawn(obj);
        // The chunk keeps it, so World.RequestNearbyObjects finds it
        chunkObject.GetComponent<Chunk>().AddObjectToChunk(obj);
        Debug.Log("(ObjectPlacementManager) Placed " + obj.name + " at " + position);

        StopPlaceObject();
    }

    public void RotateGhost(float degrees)
    {
        // For example, 350 + 20 gives 10. Negative steps can leave a negative angle, such as 0 -
        // 90 giving -90, which Euler reads as 270.
        ghostRotation = (ghostRotation + degrees) % 360f;
        if (IsPlacingObject())
        {
            // The yaw is applied on top of the prefab's own rotation, so any tilt the prefab has
            // is kept.
            ghost.transform.rotation = Quaternion.Euler(0f, ghostRotation, 0f) * prefab.transform.rotation;
        }
    }

    // Puts the ghost on the ground under the mouse, and hides it while the mouse points at nothing
    private void MoveGhost()
    {
        RaycastHit hit;
        bool onGround = Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, 100f, ~LayerMask.GetMask("Ignore Raycast"));
        // A hidden ghost is what makes PlaceObject do nothing while the ray hits no ground.
        ghost.SetActive(onGround);
        if (onGround)
        {
            ghost.transform.position = hit.point;
            ghost.transform.rotation = Quaternion.Euler(0f, ghostRotation, 0f) * prefab.transform.rotation;
        }
    }

    // The ghost only shows where the object goes: its scripts never run, it has no collisions
    // and the mouse ray passes through it
    private void MakeGhost(Transform ghostTransform)
    {
        ghostTransform.gameObject.layer = 2;   // Ignore Raycast
        foreach (Behaviour behaviour in ghostTransform.GetComponents<Behaviour>())
        {
            behaviour.enabled = false;
        }
        foreach (Collider collider in ghostTransform.GetComponents<Collider>())
        {
            collider.enabled = false;
        }

        // Children are processed too, so none of their scripts or colliders stay active.
        for (int i = 0; i < ghostTransform.childCount; i++)
        {
            MakeGhost(ghostTransform.GetChild(i));
        }
    }
}

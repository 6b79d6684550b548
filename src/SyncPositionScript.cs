/*
 * Keeps an object's pose matching across Mirror clients, through either a NetworkTransform or its
 * own SyncVars. In the SyncVar mode, each FixedUpdate the authoritative client sends pose and
 * rigidbody velocity by command once movement passes a threshold. The server stores them in
 * SyncVars, and copies without authority lerp toward them. Start and OnEnable snap the transform
 * to the synced values. useNetworkTransform switches this path off and enables the
 * NetworkTransform instead.
 */
using Mirror;
using UnityEngine;

public class SyncPositionScript : NetworkBehaviour
{
    Game game;

    Transform myTransform;
    Rigidbody rigidBody;
    [SyncVar] private Vector3 syncPos;
    [SyncVar] private Quaternion syncRot;
    [SyncVar] private Vector3 syncVelocity;

    [SyncVar] public float lerpRate = 5;
    [SyncVar] public float lerpRateRotation = 10;

    Vector3 lastPos;
    Quaternion lastRot;
    [SyncVar] public float positionSensitivity = 0.01f;
    [SyncVar] public float rotationSensitivity = 0.001f;

    // integrate with Mirror's NetworkTransform
    [SyncVar] public bool useNetworkTransform = false;
    NetworkTransform networkTransform;

    void Awake() {
        // Adds a NetworkTransform when none exists, so Start normally finds one to enable or
        // disable.
        networkTransform = GetComponent<NetworkTransform>() == null ? gameObject.AddComponent<NetworkTransform>() : GetComponent<NetworkTransform>();
        rigidBody = GetComponent<Rigidbody>();
        myTransform = transform;

        // Seeding with the spawn pose makes early snaps in OnEnable and Start land on the current
        // pose rather than the origin.
        syncPos = myTransform.position;
        syncRot = myTransform.rotation;
    }

    void Start()
    {
        game = GameObject.Find("Game")?.GetComponent<Game>();

        // show it for other clients
        if (!hasAuthority) {
            transform.position = syncPos;
            transform.rotation = syncRot;
        }

        if (networkTransform != null)
            networkTransform.enabled = useNetworkTransform;
        else
            useNetworkTransform = false;
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
    }

    /// <summary>
    /// Runs after Awake, so rigidBody is already looked up; re-enabling jumps straight to the last
    /// synced pose and velocity.
    /// </summary>
    void OnEnable() {
        transform.position = syncPos;
        transform.rotation = syncRot;
        if (rigidBody != null) {
            rigidBody.velocity = syncVelocity;
        }
    }
    void OnDisable() {
    }

    void Update()
    {
    }

    void FixedUpdate() {
        if (useNetworkTransform)
            return;

        TransmitPosition();
        LerpPosition();
    }
    void LerpPosition() {
        if (!hasAuthority) {
            // In FixedUpdate deltaTime is the fixed step, e.g. 0.02 * 5 = 0.1 closes 10 percent of
            // the remaining gap each step.
            myTransform.position = Vector3.Lerp(myTransform.position, syncPos, Time.deltaTime * lerpRate);
            myTransform.rotation = Quaternion.Lerp(myTransform.rotation, syncRot, Time.deltaTime * lerpRateRotation);
        }
    }

    [ClientCallback]
    void TransmitPosition()
    {
        if (!NetworkClient.active)
            return;

        // lastPos starts at the zero vector, so the first check sends once the object is away from
        // the origin; moving 0.005 with defaults sends nothing.
        if (hasAuthority && (Vector3.Distance(myTransform.position, lastPos) > positionSensitivity || Quaternion.Angle(myTransform.rotation, lastRot) > rotationSensitivity))
        {
            CmdProvidePositionToServer(myTransform.position, myTransform.rotation);
            if (rigidBody != null) {
                CmdProvideVelocityToServer(rigidBody.velocity);
            }
            lastPos = myTransform.position;
            lastRot = myTransform.rotation;
        }
    }

    [Command]
    void CmdProvidePositionToServer(Vector3 pos, Quaternion rot)
    {
        syncPos = pos;
        syncRot = rot;
    }

    [Command]
    void CmdProvideVelocityToServer(Vector3 velocity)
    {
        syncVelocity = velocity;
    }

    [Command]
    void CmdUpdateVars(float lerpRate, float positionSensitivity)
    {
        this.lerpRate = lerpRate;
        this.positionSensitivity = positionSensitivity;
    }
}

/*
 * Moves a rigidbody across world X/Z from WASD input and carries the camera along as a child at a
 * fixed offset looking at it.
 */
using UnityEngine;

public class SimplePlayerController : MonoBehaviour
{
    public Camera mainCamera;

    private Rigidbody rigidBody;

    private float xSpeed;
    private float zSpeed;

    private bool holdingShift;

    private float movementSpeed = 10.0f;
    private float sprintSpeedMultiplier = 1.5f;

    private Vector3 cameraPosition = new Vector3(0, 15, -20);
    
    void Start()
    {
        rigidBody = GetComponent<Rigidbody>();

        mainCamera.transform.SetParent(transform);
        mainCamera.transform.localPosition = cameraPosition;
        mainCamera.transform.LookAt(transform);
    }

    void Update()
    {
        xSpeed = (Input.GetKey("a") ? -1 : 0) + (Input.GetKey("d") ? 1 : 0);
        zSpeed = (Input.GetKey("s") ? -1 : 0) + (Input.GetKey("w") ? 1 : 0);
        holdingShift = Input.GetKey("left shift");
        // Diagonal input is scaled by 1/√2, so speed stays 10 (15 with shift) instead of about
        // 14.1 (21.2).
        float diagonalSpeedModifier = (xSpeed != 0 && zSpeed != 0) ? (float)(1 / System.Math.Sqrt(2)) : 1;
        xSpeed *= (diagonalSpeedModifier * movementSpeed * (holdingShift ? sprintSpeedMultiplier : 1));
        zSpeed *= (diagonalSpeedModifier * movementSpeed * (holdingShift ? sprintSpeedMultiplier : 1));
    }

    void LateUpdate()
    {
        // The Y velocity is preserved, so gravity and falling keep working while input sets
        // horizontal motion.
        rigidBody.velocity = new Vector3(xSpeed, rigidBody.velocity.y, zSpeed);
    }
}

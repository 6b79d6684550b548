/*
 * Drives an orbit camera around a pivot transform: arrow keys change target yaw and pitch, the
 * scroll wheel changes target distance, and FixedUpdate eases the pivot toward those targets.
 * Distance is stored as the pivot's uniform scale; the camera sits at local (0,0,-1) under the
 * pivot, so a scale of 12 puts it 12 units behind. Yaw and pitch are the pivot's Euler y and x
 * angles. SetPlayer links a character controller to this script and moves the pivot to the
 * character's centre of mass.
 */
using UnityEngine;

public class CameraScript : MonoBehaviour
{
    public Transform pivotPoint;
    CharacterControllerScript characterController;
    Player player;

    public float rotateSpeed = 5;
    public float zoomSpeed = 5;
    public float pitchSpeed = 5;

    /// <summary>
    /// Used as t = rate * deltaTime; with 15 and a 0.02 step, each step covers 30% of the remaining
    /// gap.
    /// </summary>
    public float zoomLerpRate = 15;
    public float rotateLerpRate = 15;

    public float minCameraPitch = 10;
    public float maxCameraPitch = 75;

    public float minCameraDistance = 8;
    public float maxCameraDistance = 20;
    public float targetCameraDistance = 12;
    public float targetCameraRotation = 0;
    public float targetCameraPitch = 30;

    Vector3 currentCameraPosition;
    Quaternion currentCameraRotation;
    Quaternion currentCameraPivotRotation;

    void Start()
    {
        transform.SetParent(pivotPoint);
        // Multiplied by the pivot's scale, this one unit becomes the camera distance.
        transform.localPosition = new Vector3(0, 0, -1);
        SetTargetCameraDistance(targetCameraDistance);
        SetTargetCameraRotation(targetCameraRotation);
        SetTargetCameraPitch(targetCameraPitch);
        // Snaps actual values to the clamped targets so the camera starts without easing.
        cameraDistance = targetCameraDistance;
        cameraRotation = targetCameraRotation;
        cameraPitch = targetCameraPitch;
        transform.LookAt(pivotPoint);
    }

    void Update()
    {
        // Each frame a key is held adds rotateSpeed degrees to the target yaw.
        if (Input.GetKey("left"))
        {
            OffsetTargetCameraRotation(-rotateSpeed);
        }
        else if (Input.GetKey("right"))
        {
            OffsetTargetCameraRotation(rotateSpeed);
        }

        if (Input.GetKey("up"))
        {
            OffsetTargetCameraPitch(pitchSpeed);
        }
        else if (Input.GetKey("down"))
        {
            OffsetTargetCameraPitch(-pitchSpeed);
        }

        // Scrolling down gives a negative axis and zooms out by raising the distance.
        if (Input.GetAxis("Mouse ScrollWheel") < 0)
        {
            OffsetTargetCameraDistance(zoomSpeed);
        }

        else if (Input.GetAxis("Mouse ScrollWheel") > 0)
        {
            OffsetTargetCameraDistance(-zoomSpeed);
        }
    }

    private void FixedUpdate()
    {
        // The 0.1 threshold stops lerping once the value is close enough.
        if (Mathf.Abs(targetCameraDistance - cameraDistance) >= .1f)
            LerpCameraDistance();
        // A yaw or pitch gap triggers one combined lerp toward Euler(pitch, yaw, 0), which also
        // eases roll to zero.
        if (Mathf.Abs(targetCameraRotation - cameraRotation) >= .1f || Mathf.Abs(targetCameraPitch - cameraPitch) >= .1f)
            LerpCameraRotation();
    }

    void LerpCameraDistance()
    {
        // Mathf.Lerp clamps t to [0,1], so a product above 1 jumps straight to the target.
        cameraDistance = Mathf.Lerp(cameraDistance, targetCameraDistance, zoomLerpRate * Time.deltaTime);
    }

    void LerpCameraRotation()
    {
        pivotPoint.transform.rotation = Quaternion.Lerp(pivotPoint.transform.rotation, Quaternion.Euler(new Vector3(targetCameraPitch, targetCameraRotation, 0)), rotateLerpRate * Time.deltaTime);
    }

    void LerpCameraPitch()
    {
    }

    public void SetPlayer(Player player)
    {
        this.player = player;
        characterController = player.GetComponent<CharacterControllerScript>();
        characterController.cameraScript = this;
        // The character controller reads its facing from the pivot, so movement follows camera
        // yaw.
        characterController.playerOrientation = pivotPoint.transform;
        // Copies the centre of mass's local position into the pivot's local position.
        pivotPoint.localPosition = characterController.centerOfMass.localPosition;
        transform.LookAt(pivotPoint);
    }

    public void OffsetTargetCameraRotation (float offset)
    {
        SetTargetCameraRotation(targetCameraRotation + offset);
    }

    public void OffsetTargetCameraDistance(float offset)
    {
        SetTargetCameraDistance(targetCameraDistance + offset);
    }

    public void OffsetTargetCameraPitch(float offset)
    {
        SetTargetCameraPitch(targetCameraPitch + offset);
    }

    public void SetTargetCameraRotation(float value)
    {
        // Wraps yaw into range: -30 becomes 330 and 725 becomes 5.
        targetCameraRotation = value < 0 ? (360 - Mathf.Abs(value) % 360) : (value >= 360 ? value % 360 : value);
    }

    public void SetTargetCameraDistance(float value)
    {
        // Clamps to [minCameraDistance, maxCameraDistance]; with defaults, 25 becomes 20 and 3
        // becomes 8.
        targetCameraDistance = value < minCameraDistance ? minCameraDistance : value > maxCameraDistance ? maxCameraDistance : value;
    }

    public void SetTargetCameraPitch(float value)
    {
        targetCameraPitch = value < minCameraPitch ? minCameraPitch : value > maxCameraPitch ? maxCameraPitch : value;
    }

    /// <summary>
    /// Restores the camera's default pose under the pivot without touching distance or angles.
    /// </summary>
    public void RevertCameraTransform()
    {
        transform.localPosition = (new Vector3(0, 0, -1));
        transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
    }

    public float cameraDistance
    {
        get { return pivotPoint.transform.localScale.z; }
        // Clamps again so direct writes also stay in range, and keeps the scale uniform.
        set { pivotPoint.transform.localScale = new Vector3(1, 1, 1) * (value < minCameraDistance ? minCameraDistance : value > maxCameraDistance ? maxCameraDistance : value); }
    }

    public float cameraRotation
    {
        get { return pivotPoint.transform.rotation.eulerAngles.y; }
        set 
        { 
            // Keeps the current pitch and roll and replaces only yaw.
            Vector3 prevValues = pivotPoint.rotation.eulerAngles;
            pivotPoint.transform.rotation = Quaternion.Euler(new Vector3(prevValues.x, value, prevValues.z));
        }
    }

    public float cameraPitch
    {
        // eulerAngles.x comes back in [0,360), so pitches inside 10 to 75 read back unchanged.
        get { return pivotPoint.transform.rotation.eulerAngles.x; }
        set { 
            Vector3 prevValues = pivotPoint.rotation.eulerAngles;
            // Clamps pitch and keeps yaw and roll from the current rotation.
            pivotPoint.transform.rotation = Quaternion.Euler(new Vector3(value < minCameraPitch ? minCameraPitch : value > maxCameraPitch ? maxCameraPitch : value, prevValues.y, prevValues.z)); 
        }
    }
}

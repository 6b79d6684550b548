/*
 * Drives a networked character from keyboard input on the instance that holds authority, turning
 * WASD, sprint, crouch and jump into Rigidbody velocity, facing rotation and Animator parameters.
 * Update reads keys into the movement and shouldJump fields. LateUpdate then applies them in
 * UpdatePlayerMovement and publishes them in UpdateAnimationState, which clears shouldJump so a
 * jump acts for a single frame. Setting activateKonamiCode starts HandleSpecialJump, a long
 * coroutine that locks movement and plays a jump, music and camera moves; clearing
 * konamiCodeActive cuts it short.
 */
using System.Collections;
using Mirror;
using UnityEngine;

public class CharacterControllerScript : NetworkBehaviour
{
    public Transform playerOrientation;
    public Player player;
    [HeaderAttribute("Speed variables")]
    [SerializeField] private float MOVEMENT_SPEED_CONSTANT = 5.0f;
    [SerializeField] private float WALK_SPEED_MODIFIER_CONSTANT = 0.8f;
    [SerializeField] private float SPRINT_SPEED_MODIFIER_CONSTANT = 1.75f;
    [SerializeField] private float CROUCH_SPEED_MODIFIER_CONSTANT = 0.75f;

    /// <summary>
    /// Degrees of remaining turn below which UpdatePlayerMovement stops lerping the rotation when
    /// there is no input.
    /// </summary>
    [SerializeField] private float DELTA_ANGLE_TO_LERP_THRESHOLD = 1.0f;

    public float movementSpeedModifier = 1.0f;

    public CameraScript cameraScript;
    public float jumpVelocity = 5.0f;

    public float maxVelocity = 5.0f;
    public float acceleration = 0.5f;

    //Physics variables
    private Vector3 movement = new Vector3();
    /// <summary>
    /// Rotation the body turns toward; UpdatePlayerMovement changes it only while there is movement
    /// input, so the character keeps facing its last direction of travel.
    /// </summary>
    private Quaternion targetRotation;
    private bool grounded = true;

    public Transform centerOfMass;

    /// <summary>
    /// 1 when crouching on the ground, else 0; crouchDistance moves toward it and feeds the
    /// CrouchDistance animator float.
    /// </summary>
    private float targetCrouchDistance;

    [HeaderAttribute("Animation Variables")]
    [SerializeField] private float velocityLerpRate = 7.5f;
    [SerializeField] private float velocityLerpRateCrouched = 10.0f;
    [SerializeField] private float velocityLerpRateSprinting = 7.5f;
    /// <summary>
    /// Multiplier on the velocity lerp rate while airborne, so 7.5 becomes 3.0 per second and
    /// steering in the air is weaker.
    /// </summary>
    [SerializeField] private float movementPentaltyInAir = 0.4f;
    [SerializeField] private float rotationLerpRate = 4.0f;
    /// <summary>
    /// Vertical velocity below which, together with isLandingDistanceThreshold, the character
    /// counts as about to land.
    /// </summary>
    [SerializeField] private float isFallingVelocityThreshold = -0.25f;
    [SerializeField] private float isLandingDistanceThreshold = 0.8f;
    [SerializeField] private float crouchStandTransitionLerpRate = 5.0f;

    /// <summary>
    /// Latched jump request: set by a space press while grounded, applied to the Rigidbody and
    /// animator in LateUpdate, then cleared.
    /// </summary>
    [SerializeField] private bool shouldJump;


    [SerializeField] private Rigidbody rigidBody;
    [SerializeField] private Animator animator;
    private float crouchDistance;
    private AudioSource audioSource;
    private AudioClip specialJumpAudioClip;

    public bool activateKonamiCode = false;
    private bool konamiCodeActive;

    /// <summary>
    /// While true, input, movement and animation updates all return early; HandleSpecialJump holds
    /// it from its start until landing.
    /// </summary>
    private bool lockMovement = false;

    void Awake()
    {
        rigidBody = GetComponent<Rigidbody>();
        specialJumpAudioClip = (AudioClip) Resources.Load("LostHorizon", typeof(AudioClip));
        audioSource = GameObject.Find("AudioManager").GetComponent<AudioSource>();
        player = GetComponent<Player>();
    }

    void Start()
    {
        // Seeds targetRotation with the current facing, so a spawn with no input leaves the
        // rotation unchanged.
        targetRotation = transform.rotation;
    }

    void Update()
    {
        DoDebug();
        // Only the instance with authority reads keys and moves the body.
        if (hasAuthority)
        {
            HandleInputs();
        }
    }

    void LateUpdate()
    {
        if (hasAuthority)
        {
            // The special jump starts only from the ground with no jump pending. StartCoroutine
            // runs the coroutine up to its first yield, and lockMovement is already set, so this
            // frame's movement and animation updates return early.
            if (activateKonamiCode && !konamiCodeActive && this.isGrounded && !shouldJump)
            {
                lockMovement = true;
                StartCoroutine(HandleSpecialJump());
                // Clearing the request makes it one-shot; konamiCodeActive also blocks a restart
                // while the sequence runs.
                activateKonamiCode = false;
                konamiCodeActive = true;
            }
            UpdatePlayerMovement();
            UpdateAnimationState();
        }
    }

    void HandleInputs()
    {
        if (lockMovement)
        {
            return;
        }

        //Movement
        movement = new Vector3(0f, 0f, 0f);

        //Inputs
        float horizontalInput = (Input.GetKey("a") ? -1 : 0) + (Input.GetKey("d") ? 1 : 0);
        // Opposite keys cancel out: holding a and d together gives 0.
        float forwardInput = (Input.GetKey("s") ? -1 : 0) + (Input.GetKey("w") ? 1 : 0);
        movement = new Vector3(
            horizontalInput,
            0f,
            forwardInput
        );
        bool spaceDown = Input.GetKeyDown("space");
        // The OR keeps an earlier request until UpdateAnimationState clears it; a press counts
        // only when isGrounded is true on that frame.
        this.shouldJump = this.shouldJump || (spaceDown && this.isGrounded);

        // After the special jump lands, lockMovement is off again, so any move, jump, crouch or
        // sprint input clears konamiCodeActive and the coroutine skips to its cleanup. Before
        // landing this method returns early, so the sequence cannot be cancelled.
        if (this.konamiCodeActive)
        {
            if (horizontalInput != 0 || forwardInput != 0 || shouldJump || Input.GetKeyDown("left ctrl") 
                || Input.GetKeyDown("left shift"))
            {
                //cancel konami code
                this.konamiCodeActive = false;
            }
        }
    }

    void UpdatePlayerMovement()
    {
        if (lockMovement)
        {
            return;
        }

        // With no input this block is skipped and horizontal velocity is left to the physics
        // engine.
        if (movement.x != 0 || movement.z != 0) //if there is input
        {
            //Calc what angle to should be set too
            targetRotation = Quaternion.Euler(0f, playerOrientation.rotation.eulerAngles.y, 0f) * Quaternion.LookRotation(movement);

            // facingAngle shifts yaw by 270 so that cos and -sin give world x and z. Yaw 0 gives
            // angle 270 and components (0, 1), which is +z; yaw 90 gives angle 0 and components
            // (1, 0), which is +x.
            float angle = this.facingAngle;
            Vector2 velocity = new Vector2(
                this.GetXComponent(angle),
                this.GetZComponent(angle)
            ) * MOVEMENT_SPEED_CONSTANT * this.movementSpeedModifier 
            * (this.isCrouching ? (CROUCH_SPEED_MODIFIER_CONSTANT) : 1.0f)
            * (this.isSprinting ? (SPRINT_SPEED_MODIFIER_CONSTANT) : 1.0f);

            // Vertical velocity is kept, so steering leaves gravity and jumps unaffected.
            Vector3 newVelocity = new Vector3(velocity[0], rigidBody.velocity.y, velocity[1]);
            float appropriateVelocityLerpRate = this.isCrouching ? velocityLerpRateCrouched : velocityLerpRate;

            //smoothly move to the new velocity
            rigidBody.velocity = Vector3.Lerp(
                rigidBody.velocity,
                newVelocity,
                (this.isGrounded ? appropriateVelocityLerpRate : appropriateVelocityLerpRate * movementPentaltyInAir) * Time.deltaTime
            );
        }

        // Turning continues after input stops while horizontal speed is still 0.5 or more.
        if (this.currentSpeed >= 0.5f || (movement.x != 0 || movement.z != 0)) //if we are close enough to the target speed OR the player pressed buttons
        {
            float angleDif = Quaternion.Angle(transform.rotation, targetRotation);
            // Without input the rotation freezes once it is within the threshold; in the air the
            // turn rate drops to 75%.
            transform.rotation = (angleDif >= DELTA_ANGLE_TO_LERP_THRESHOLD || movement.x != 0 || movement.z != 0) 
                ? Quaternion.Lerp(
                    transform.rotation,
                    targetRotation,
                    (this.isGrounded ? rotationLerpRate : rotationLerpRate * 0.75f) * Time.deltaTime
                )
                : transform.rotation;
        }

        targetCrouchDistance = this.isCrouching && this.isGrounded ? 1.0f : 0.0f;
        // Updated only on the ground, so crouchDistance holds its value during a jump. Mathf.Lerp
        // clamps t to 0..1, so a rate of 1 or more reaches the target in one step.
        if (this.isGrounded && Mathf.Abs(crouchDistance - targetCrouchDistance) > 0.01f)
        {
            crouchDistance = Mathf.Lerp(crouchDistance, targetCrouchDistance, crouchStandTransitionLerpRate);
        }

        // A jump replaces vertical velocity with jumpVelocity and keeps the horizontal parts.
        rigidBody.velocity = shouldJump ? new Vector3(rigidBody.velocity.x, jumpVelocity, rigidBody.velocity.z) : rigidBody.velocity;
        
    }

    void UpdateAnimationState()
    {
        if (lockMovement)
        {
            return;
        }

        Debug.Log("Current speed: " + currentSpeed.ToString());
        
        Debug.Log("Target crouch distance: " + targetCrouchDistance.ToString() + " Current crouch distance: " + crouchDistance.ToString());

        //If second condition remains true then we know that our distance to ground is less than 1 and there is a sufficient downward velocity that were about to land
        bool aboutToTouchGround = (this.isGrounded || rigidBody.velocity.y < this.isFallingVelocityThreshold && this.distToGround >= 0 && this.distToGround < this.isLandingDistanceThreshold);

        Debug.Log("FallingVelocity: " + (Mathf.Round(rigidBody.velocity.y * 1000.0f)/1000.0f).ToString() + " DistToGround: " + this.distToGround.ToString() + " AboutToTouchGround: " + aboutToTouchGround.ToString());

        //Update all animation variables
        animator.SetFloat("MovementSpeed", currentSpeed);
        animator.SetFloat("CrouchDistance", crouchDistance);
        animator.SetBool("ShouldJump", this.shouldJump);
        animator.SetBool("IsGrounded", this.isGrounded);
        animator.SetBool("AboutToTouchGround", aboutToTouchGround);
        
        // Clearing here, after both movement and animator have seen the request, makes each jump
        // last one frame.
        this.shouldJump = false;
    }

    IEnumerator HandleSpecialJump()
    {
        // Captured before any camera move so later stages can return to it.
        var cameraDefaultPosition = cameraScript.transform.localPosition;
        this.konamiCodeActive = true;

        animator.SetBool("KonamiCodeActivate", true);
        animator.SetBool("KonamiCodeActive", false);
        //Wind up animation
        yield return new WaitForSeconds(0.5f);
        animator.SetBool("KonamiCodeActivate", false);
        animator.SetBool("KonamiCodeActive", true);

        float t = 0;
        float totalT = 1.0f;

        //Jump
        t = 0;
        totalT = 0.9f;
        while (t < totalT)
        {
            yield return null;
            t += Time.deltaTime;
        }
        // The launch speed is fixed at 5 here, not jumpVelocity.
        rigidBody.velocity = new Vector3(rigidBody.velocity.x, 5f, rigidBody.velocity.z);
        
        //Kick flare animation start
        t = 0f;
        totalT = 1.0f;
        while (t < totalT) 
        {
            yield return null;
            t += Time.deltaTime;
        }
        
        // Waits with no time limit until isGrounded is true.
        while (true)
        {
            if(this.isGrounded)
            {
                animator.SetBool("IsGrounded", true);
                break;
            }
            yield return null;
        }

        //Land
        lockMovement = false;
        // Movement is unlocked from here, so HandleInputs can clear konamiCodeActive. Every later
        // loop and stage checks that flag and, once it is false, falls through to the cleanup.
        animator.SetBool("StartFlare", true);

        t = 0f;
        totalT = 1.0f;
        while (t < totalT && this.konamiCodeActive)
        {
            yield return null;
            t += Time.deltaTime;
        }

        //SpecialJump SHOULD START HERE
        
        audioSource.clip = specialJumpAudioClip;
        audioSource.volume = 0.5f;
        audioSource.Play();
        t = 0;
        totalT = 7.2f;


        //Move camera to head position
        
        while (t < totalT && this.konamiCodeActive)
        {
            // Camera local position approaches its parent's origin.
            MoveCameraTowards(new Vector3(0,0,0), 0.005f);
            yield return null;
            t += Time.deltaTime;
        }

        if (this.konamiCodeActive)
        {
            //Trigger head spin
            animator.SetBool("HeadSpin", true);

            t = 0;
            totalT = 7.2f;
            while (t < totalT && this.konamiCodeActive)
            {
                MoveCameraTowards(cameraDefaultPosition, 0.010f);
                RotateCamera(0.2f);
                yield return null;
                t += Time.deltaTime;
            }

            if (this.konamiCodeActive)
            {
                animator.SetBool("HeadSpin", false);

                cameraScript.RevertCameraTransform();
                t = 0;
                totalT = 5f;
                while (t < totalT && this.konamiCodeActive)
                {
                    yield return null;
                    t += Time.deltaTime;
                }

                if (this.konamiCodeActive)
                {
                    audioSource.volume = 1.0f;
                    // The same clip restarts from the beginning, now at full volume.
                    audioSource.Play();
                    
                    t = 0;
                    totalT = 7.2f;
                    
                    //Move up comically
                    while (t < totalT && this.konamiCodeActive)
                    {
                        MoveCameraTowards(new Vector3(0, 0, 0), 0.0065f);
                        RotateCamera(0.1f);
                        yield return null;
                        t += Time.deltaTime;
                    }

                    if (this.konamiCodeActive)
                    {
                        //Move down to ground
                        t = 0;
                        totalT = 7.2f;
                        while (t < totalT && this.konamiCodeActive)
                        {
                            MoveCameraTowards(cameraDefaultPosition, 0.0025f);
                            RotateCamera(-0.3f);
                            yield return null;
                            t += Time.deltaTime;
                        }
                    }
                }
            }
        }
        // Reached whether the sequence finished or was cancelled: audio, camera transform and
        // animator flags are reset.
        this.konamiCodeActive = false;

        audioSource.Stop();
        cameraScript.RevertCameraTransform();
        animator.SetBool("KonamiCodeActive", false);
        animator.SetBool("StartFlare", false);
        animator.SetBool("HeadSpin", false);
        yield break;
    }

    private void MoveCameraTowards(Vector3 dest, float lerpRate)
    {
        // The factor lerpRate × deltaTime × 50 makes lerpRate the fraction moved per 1/50 s; at 60
        // fps, 0.005 closes about 0.42% of the gap per frame.
        this.cameraScript.transform.localPosition 
            = Vector3.Lerp(this.cameraScript.transform.localPosition, dest, lerpRate * Time.deltaTime * 50.0f);
    }

    private void RotateCamera(float amount)
    {
        // Rolls the camera about its local z axis at amount × 50 degrees per second, e.g. 0.2
        // gives 10 degrees per second.
        this.cameraScript.transform.Rotate(new Vector3(0, 0, amount) * Time.deltaTime * 50.0f);
    }

    /// <summary>
    /// Clearing the flag ends a running special jump at its next check; audio stops at once.
    /// </summary>
    private void InterruptKonamiCode()
    {
        if (!this.konamiCodeActive)
        {
            return;
        }
        this.konamiCodeActive = false;

        audioSource.Stop();
    }

    /// <summary>
    /// Sets the jump request one frame later.
    /// </summary>
    IEnumerator SetShouldJumpNextFrame()
    {
        yield return null;
        this.shouldJump = true;
    }

    void DoDebug()
    {
    }

    public bool isSprinting { get { return Input.GetKey("left shift"); } }
    public bool isCrouching { get { return Input.GetKey("left ctrl"); } }
    /// <summary>
    /// The ray starts 0.025 above the transform and reaches 0.1, so ground within 0.075 below the
    /// origin counts; the grounded field must also be true.
    /// </summary>
    public bool isGrounded { get { return Physics.Raycast(transform.position + new Vector3(0f, 0.025f, 0f),
        new Vector3(0f,-0.05f,0f), 0.1f) && grounded; } }

    private float GetXComponent(float angle, float radius = 1f)
    {
        return radius*Mathf.Cos((angle%360f)*Mathf.PI/180);
    }

    private float GetZComponent(float angle, float radius = 1f)
    {
        return -radius * Mathf.Sin((angle) * Mathf.PI / 180);
    }

    /// <summary>
    /// Horizontal speed only; vertical velocity is ignored, so falling alone does not raise
    /// MovementSpeed.
    /// </summary>
    public float currentSpeed { get { return Mathf.Sqrt(Mathf.Pow(rigidBody.velocity.x,2) 
        + Mathf.Pow(rigidBody.velocity.z, 2)); } }

    public float facingAngle { get { return (targetRotation.eulerAngles.y + 270) % 360; } }

    /// <summary>
    /// Distance down to the first collider with no length limit, or -1 when nothing is below.
    /// </summary>
    public float distToGround {
        get{
            if (Physics.Raycast(transform.position, -Vector3.up, out RaycastHit hit))
            {
                return hit.distance;
            }
            else
            {
                return -1.0f;
            }
        }
    }
}

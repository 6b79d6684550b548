/*
 * Drives the local player each frame: it routes keyboard and mouse input to object placement, the
 * hotbar, the inventory UI and hover/click interaction with nearby Interactable objects.
 * TickUpdate is called from outside this file and advances survival stats in a fixed order:
 * warmth, then damage, then food, then the HUD. ManageWarmth refreshes nearestFires, and
 * CalculateDamage reuses that list in the same tick, so warmth must run first. OnStartAuthority
 * registers the player with Game through a server command and fills the UI and follower references
 * that Update and UpdateUI read.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class Player : NetworkBehaviour
{
    public Vector3 spawnPoint = new Vector3(0f, 0f, 0f);

    public Game game;
    public GameObject chunk;

    private Rigidbody rigidBody;
    private CharacterController characterController;
    public GameObject characterModel;
    private GameObject objectsToFollowPlayer;

    /// <summary>
    /// Wetness in ticks; any value above 0 counts as wet. It grows with depth while in water, is
    /// capped at PlayerData.maxWetTimer, and shrinks each tick once out of water.
    /// </summary>
    public float wetTimer = 0;

    private Text healthText;
    private Slider healthSlider;
    private Slider staminaSlider;
    private Slider warmthSlider;
    private Slider foodSlider;

    /// <summary>
    /// Only health has the SyncVar attribute, so Mirror replicates it from server to clients;
    /// stamina, temperature and food are kept separately by each instance.
    /// </summary>
    [SyncVar]
    public float health = PlayerData.startingHealth;
    public float stamina = PlayerData.maxStamina;
    public float temperature = PlayerData.startingTemperature;
    public float food = PlayerData.startingFood;

    public int hotbarSize = PlayerData.defaultHotbarSize;

    public Inventory inventory;
    public Inventory equipmentInventory;
    
    /// <summary>
    /// The Interactable currently highlighted; it must get OnMouseUnHover before it is replaced or
    /// cleared, or its highlight stays on.
    /// </summary>
    private Interactable previousHoverObject;

    // All objects client object has authority over. Owner is responsible for these objects
    public List<GameObject> authObjects = new List<GameObject>();

    /// <summary>
    /// Refreshed once per tick by ManageWarmth and then read by DryPlayer and CalculateDamage in
    /// that same tick.
    /// </summary>
    private List<GameObject> nearestFires = new List<GameObject>();

    public ParticleSystem snowFX;
    public ParticleSystem windFX1;
    public ParticleSystem windFX2;
    public ParticleSystem splatBrush;

    public Item[] itemsToAdd;

    private void Awake()
    {
        // Requires a scene object named "Game" with a Game component; if it is absent,
        // GetComponent is called on null and throws.
        game = GameObject.Find("Game").GetComponent<Game>();
        rigidBody = GetComponent<Rigidbody>();
        characterController = GetComponent<CharacterController>();

        name = "Player";

        // Inventories
        inventory = GetComponent<Inventory>();
        inventory.InitializeInventory(PlayerData.defaultInventorySize, "Inventory", gameObject);
        // equipmentInventory is not fetched here, so it must already be assigned on the component
        // before Awake runs; it gets 6 slots.
        equipmentInventory.InitializeInventory(6, "Equipment", gameObject);
    }

    void Start()
    {
        // Non-local copies are made kinematic and gravity-free so the local physics simulation
        // does not move them.
        if(!isLocalPlayer)
        {
            rigidBody.isKinematic = true;
            rigidBody.useGravity = false;
        }
    }

    public override void OnStartAuthority()
    {
        base.OnStartAuthority();

        // A Command runs on the server, so Game.AddPlayerToPlayerList is executed there, not on
        // this client.
        CmdAddSelfToPlayerList();

        Debug.Log("(Authority) Conn: " + GetComponent<NetworkIdentity>().connectionToClient);
        Debug.Log("(Player) Creating player");

        name = "Local Player";

        InitializeUI();

        game.SetPlayer(this.gameObject);
        objectsToFollowPlayer = game.objectsToFollowPlayer;

        // Snaps the following objects to the player straight away; Update then keeps them in step
        // every frame.
        objectsToFollowPlayer.transform.position = transform.position;

        spawnPoint = new Vector3(0f, 0f, 0f);
    }

    [Command]
    private void CmdAddSelfToPlayerList()
    {
        game.AddPlayerToPlayerList(gameObject);
    }

    void Update()
    {
        // Remote instances skip all input, hover and follow handling.
        if (!isLocalPlayer)
        {
            return;
        }

        ManageAuthObjects();
        // ManageMouseHover returns early while an object is being placed, so a left click goes
        // either to the hovered Interactable or, in HandleInputs, to PlaceObject, never to both.
        ManageMouseHover();

        HandleInputs();

        objectsToFollowPlayer.transform.position = transform.position;

        if (Input.GetKeyDown("`"))
        {
            // Debug keys: backquote and 1 each add a new Item whose first argument is 0 or 1. They
            // are checked even when HandleInputs returned early.
            inventory.AddItem(new Item(0, 1, "", false));
        } else if (Input.GetKeyDown("1"))
        {
            inventory.AddItem(new Item(1, 1, "", false));
        }
    }

    void LateUpdate()
    {
    }

    public void TickUpdate()
    {
        ManageWarmth();
        // The returned damage is discarded here; only the change to health matters.
        CalculateDamage();
        UpdateFood();

        UpdateUI();
    }

    private void FixedUpdate()
    {
    }

    private void ManageAuthObjects()
    {

    }

    public void PickUp(Item item)
    {
        inventory.AddItem(item);
    }

    /// <summary>
    /// Each of tab, i, o and u returns after it is handled, so only the first of them acts in a
    /// frame. The mouse, scroll and escape branches form an else-if chain, so one of them acts per
    /// frame.
    /// </summary>
    private void HandleInputs()
    {
        // Open inventory
        if (Input.GetKeyDown("tab"))
        {
            if(game.objectPlacementManager.IsPlacingObject())
            {
                game.objectPlacementManager.StopPlaceObject();
            }

            // The highlight is cleared before the inventory toggles, because the hover rules
            // differ while the inventory is open.
            if(previousHoverObject != null)
            {
                previousHoverObject.OnMouseUnHover();
                previousHoverObject = null;
            }

            OpenInventory();
            return;
        }

        // Campfire
        if (Input.GetKeyDown("i"))
        {
            // The i, o and u keys act as toggles: if any placement is active, pressing one stops
            // it rather than switching. For example, while placing a campfire, pressing o stops
            // placement, and a second press starts the torch.
            if (!game.objectPlacementManager.IsPlacingObject())
            {
                game.objectPlacementManager.StartPlaceObject("campfire");
            }
            else
            {
                game.objectPlacementManager.StopPlaceObject();
            }
            
            return;
        }

        // Standing torch
        if (Input.GetKeyDown("o"))
        {
            if (!game.objectPlacementManager.IsPlacingObject())
            {
                game.objectPlacementManager.StartPlaceObject("standingTorch");
            }
            else
            {
                game.objectPlacementManager.StopPlaceObject();
            }

            return;
        }

        // Wooden chest
        if (Input.GetKeyDown("u"))
        {
            if (!game.objectPlacementManager.IsPlacingObject())
            {
                game.objectPlacementManager.StartPlaceObject("smallChest");
            }
            else
            {
                game.objectPlacementManager.StopPlaceObject();
            }

            return;
        }

        if (Input.GetMouseButtonDown(0))
        {
            if (game.objectPlacementManager.IsPlacingObject())
            {
                game.objectPlacementManager.PlaceObject();
            }
        } else if (Input.GetMouseButtonDown(1))
        {
            if (game.objectPlacementManager.IsPlacingObject())
            {
                game.objectPlacementManager.StopPlaceObject();
            }
        } else if (Input.GetAxis("Mouse ScrollWheel") < 0f) // backwards
        {
            if (game.objectPlacementManager.IsPlacingObject())
            {
                game.objectPlacementManager.RotateGhost(15f);
            } else
            {
                game.hotbar.SetNextSlot();
            }
        } else if (Input.GetAxis("Mouse ScrollWheel") > 0f) // forwards
        {
            if (game.objectPlacementManager.IsPlacingObject())
            {
                game.objectPlacementManager.RotateGhost(-15f);
            } else
            {
                game.hotbar.SetPrevSlot();
            }
        } else if (Input.GetKeyDown("escape"))
        {
            // Escape undoes one layer per press, in priority order: placement first, then the item
            // held on the cursor, then the open inventory.
            if (game.objectPlacementManager.IsPlacingObject())
            {
                game.objectPlacementManager.StopPlaceObject();
            }
            else if (game.inventoryUIManager.cursor.IsHoldingItem())
            {
                game.inventoryUIManager.cursor.PutItemBack();
            }
            else if (game.inventoryUIManager.InventoryOpen())
            {
                game.inventoryUIManager.CloseInventory();
            }
        }
    }

    private void OpenInventory()
    {
        if(game.objectPlacementManager.IsPlacingObject())
        {
            game.objectPlacementManager.StopPlaceObject();
        }
        game.inventoryUIManager.OpenCloseInventory();
    }

    private void AddItemToInventory(Item item)
    {
    }

    private void Equip(Item item, int slot)
    {
    }

    private void UpdateFood()
    {
        // Food falls by foodDrainRate each tick; from the starting 100 at 0.008 per tick it takes
        // 12,500 ticks to reach 0.
        food -= PlayerData.foodDrainRate;
    }

    private void ManageMouseHover()
    {
        if(game.objectPlacementManager.IsPlacingObject())
        {
            return;
        }

        RaycastHit hit;
        // The ray runs from the camera through the mouse for 100 units and ignores the "Ignore
        // Raycast" layer. When nothing is hit, hit.transform stays null.
        Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, 100f, ~LayerMask.GetMask("Ignore Raycast"));
        GameObject hitObject = null;
        if (hit.transform)
        {
            hitObject = hit.transform.gameObject;
        }
        
        // A hit counts as hoverable only if it has an Interactable and lies within interactRange.
        // While the inventory UI is open, only objects with inventorySize > 0 qualify.
        if(hit.transform && hitObject && hitObject.GetComponent<Interactable>() && DistToObject(hitObject) <= PlayerData.interactRange
            && (!game.inventoryUIManager.InventoryOpen() || hitObject.GetComponent<Interactable>().inventorySize > 0))
        {
            // Get interactable and check if it's new
            Interactable interactable = hitObject.GetComponent<Interactable>();
            // Hover callbacks fire only when the target changes, not on every frame the cursor
            // rests on it.
            if (previousHoverObject != interactable)
            {
                if(previousHoverObject)
                    previousHoverObject.OnMouseUnHover();
                interactable.OnMouseHover();
            }

            // Update previous to current object
            previousHoverObject = interactable;
        } else
        {
            if(previousHoverObject != null)
                previousHoverObject.OnMouseUnHover();
            previousHoverObject = null;
        }
        
        if(previousHoverObject && DistToObject(previousHoverObject.gameObject) < PlayerData.interactRange)
        {
            // Left click function
            if (Input.GetMouseButtonDown(0))
            {
                if (game.inventoryUIManager.cursor.IsHoldingItem())
                {
                    // If the cursor holds an item, a left click offers the whole stack to the
                    // object's inventory, while the right-click branch passes 1 to offer a single
                    // unit. The cursor UI is refreshed afterwards.
                    previousHoverObject.AddItemToInventory(game.inventoryUIManager.cursor.GetItem());
                    game.inventoryUIManager.cursor.UpdateUI();
                }
                else
                {
                    previousHoverObject.OnLeftClick();
                }

                // Clear mouse hover & death hovering
                previousHoverObject.OnMouseUnHover();
                previousHoverObject = null;
            }
            // Right click
            else if (Input.GetMouseButtonDown(1))
            {
                if (game.inventoryUIManager.cursor.IsHoldingItem())
                {
                    previousHoverObject.AddItemToInventory(game.inventoryUIManager.cursor.GetItem(), 1);
                    game.inventoryUIManager.cursor.UpdateUI();
                }
                else
                {
                    previousHoverObject.OnRightClick();
                }

                // Clear mouse hover & death hovering
                previousHoverObject.OnMouseUnHover();
                previousHoverObject = null;
            }
        }
    }

    public void SpawnPlayer()
    {
        Debug.Log($"(Player) Spawning player at {spawnPoint}");
        transform.position = spawnPoint;
    }

    public void SetSpawnPoint(Vector3 spawnPoint)
    {
        this.spawnPoint = spawnPoint;
    }

    private void ManageWarmth()
    {
        nearestFires = GetNearestFires();

        // Manage wet
        AddWet();
        // AddWet runs before DryPlayer, and DryPlayer returns while in water, so wetness only
        // decreases on land.
        DryPlayer();

        // Warmth near fires
        float ambientTemp = game.world.temperature;
        // Ambient temperature is the average of the world temperature and each qualifying fire.
        // For example, world -10 with one fire at 50 gives (-10+50)/2 = 20; with two such fires it
        // gives (-10+100)/3 = 30.
        int temperatureWeight = 0;
        foreach (GameObject fire in nearestFires)
        {
            FireSource fireSource = fire.GetComponent<FireSource>();
            // A fire counts only if it is activated and closer than its warmthDistance. The list
            // itself only holds fires within interactRange.
            if (DistToObject(fire) < fireSource.warmthDistance && fireSource.IsActivated())
            {
                ambientTemp += fireSource.temperature;
                temperatureWeight++;
            }
        }
        
        // Set in bounds - necessary unless all environmental temp sources are equal to max temp or hit max temp
        ambientTemp /= temperatureWeight + 1;
        ambientTemp = ambientTemp < TemperatureController.minTemp ? TemperatureController.minTemp : ambientTemp;
        ambientTemp = ambientTemp > TemperatureController.maxTemp ? TemperatureController.maxTemp : ambientTemp;
        // The delta comes from the clamped ambient value alone; the player's current temperature
        // is not passed in.
        float deltaTemp = TemperatureController.CalculateDeltaTemp(ambientTemp);
        
        // Apply temp delta, guaranteed to be within bounds
        temperature += deltaTemp;
        temperature = temperature < TemperatureController.minTemp ? TemperatureController.minTemp : temperature;
        temperature = temperature > TemperatureController.maxTemp ? TemperatureController.maxTemp : temperature;
    }

    /// <summary>
    /// Positive damage lowers health and negative damage heals. Positive damage is multiplied by
    /// coldDamageReductionNearFire when nearestFires is non-empty, whether or not those fires are
    /// lit, so 0.05 becomes 0.025. Health is then clamped to 0..maxHealth.
    /// </summary>
    private float CalculateDamage()
    {
        // Calculate damage
        float damage = TemperatureController.CalculateDamage(temperature, IsWet());

        // Apply damage modifiers
        damage *= damage > 0 && nearestFires.Count > 0 ? PlayerData.coldDamageReductionNearFire : 1.0f;
        
        // Apply damage
        health = health - damage;

        // Heal / set in bounds
        health = health < 0 ? 0 : health;
        health = health > PlayerData.maxHealth ? PlayerData.maxHealth : health;

        return damage;
    }

    private bool IsWet()
    {
        return wetTimer > 0;
    }

    /// <summary>
    /// Compares the transform's origin height against the water level, so being at or below the
    /// surface counts as in water.
    /// </summary>
    private bool IsInWater()
    {
        // The water surface is WorldGeneration.waterLevel; GetDepthInWater uses the same value.
        return transform.position.y <= WorldGeneration.waterLevel;
    }

    private void AddWet()
    {
        if(!IsInWater())
        {
            return;
        }

        float rate;
        float depth = GetDepthInWater();

        // The rate scales with depth, which is clamped to 0..playerHeight. At 0.5 below the
        // surface it is 2 × 0.5 = 1 per tick; from 1 unit deep onward it is 2 per tick.
        rate = PlayerData.addWetRate * depth;

        wetTimer += rate;
        wetTimer = wetTimer > PlayerData.maxWetTimer ? PlayerData.maxWetTimer : wetTimer;
    }

    private float GetDepthInWater()
    {
        float depth = WorldGeneration.waterLevel - transform.position.y;
        depth = depth < 0 ? 0 : depth;
        depth = depth > PlayerData.playerHeight ? PlayerData.playerHeight : depth;
        
        return depth;
    }

    private List<GameObject> GetNearestFires()
    {
        // Only objects in the "Fire" category within interactRange (3) are returned, so
        // warmthDistance beyond that has no effect.
        return game.world.RequestNearbyObjects(transform.position, PlayerData.interactRange, "Fire");
    }

    private void DryPlayer()
    {
        // Remove wet by distance to fire
        if(!IsWet() || IsInWater())
        {
            return;
        }

        // Drying removes 1 per tick, or 5 near a lit fire in range. From the 4800 cap that takes
        // 4800 ticks normally, or 960 ticks beside a fire.
        float dryRate = PlayerData.dryRate;
        bool dryNearFire = false;
        foreach(GameObject _fire in nearestFires)
        {
            if(DistToObject(_fire) < _fire.GetComponent<FireSource>().warmthDistance && _fire.GetComponent<FireSource>().IsActivated())
            {
                dryNearFire = true;
                break;
            }
        }

        // Apply modifiers
        if (dryNearFire)
        {
            dryRate = PlayerData.dryRateFire;
        }

        wetTimer -= dryRate;
        wetTimer = wetTimer < 0 ? 0 : wetTimer; // Set to bounds
    }

    private void InitializeUI()
    {
        // Each HUD element is looked up by scene object name; if any is missing, GetComponent is
        // called on null and throws.
        healthText = GameObject.Find("HealthLabel").GetComponent<Text>();
        healthSlider = GameObject.Find("HealthBar").GetComponent<Slider>();
        healthSlider.minValue = 0;
        healthSlider.maxValue = PlayerData.maxHealth;

        staminaSlider = GameObject.Find("StaminaBar").GetComponent<Slider>();
        staminaSlider.minValue = 0;
        staminaSlider.maxValue = PlayerData.maxStamina;

        warmthSlider = GameObject.Find("WarmthBar").GetComponent<Slider>();
        warmthSlider.minValue = TemperatureController.minTemp;
        warmthSlider.maxValue = TemperatureController.maxTemp;

        foodSlider = GameObject.Find("FoodBar").GetComponent<Slider>();
        foodSlider.minValue = 0;
        foodSlider.maxValue = PlayerData.maxFood;
    }

    private void UpdateUI()
    {
        // The label shows health rounded to a whole number, while the slider takes the raw value.
        healthText.text = Mathf.Round(health).ToString() + " HP";
        healthSlider.value = health;
        warmthSlider.value = temperature;
        foodSlider.value = food;
    }

    private float DistToObject(GameObject obj)
    {
        // Returns -1 for a null or destroyed object, which Unity's bool conversion treats as
        // false.
        if(!obj)
        {
            return -1;
        }
        return Vector3.Distance(this.transform.position, obj.transform.position);
    }

    /// <summary>
    /// Moves the player from the old chunk's object list into the new one. For remote players, it
    /// also copies the new chunk's active state, so they hide and show with it. newChunk must not
    /// be null, and chunk is updated last so the removal uses the previous chunk.
    /// </summary>
    public void SetChunk(GameObject newChunk)
    {
        // Remove object from chunk
        if (chunk != null)
        {
            chunk.GetComponent<Chunk>().RemoveObjectFromChunk(gameObject);
        }

        // Add object to new chunk
        newChunk.GetComponent<Chunk>().AddObjectToChunk(gameObject);

        // Disable if not active
        if (!isLocalPlayer)
        {
            gameObject.SetActive(newChunk.activeSelf);
        }

        chunk = newChunk;
    }
}

/*
 * Provides debug hotkeys that are read every frame. One frame triggers at most one action, because
 * the checks form a single else-if chain. Weather keys set fixed wind speeds or snow rates and
 * apply them. Other keys toggle the day cycle, rotate the wind, respawn the player, or spawn and
 * remove networked objects. Animal spawning and deletion go through server commands that share the
 * animals list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mirror;


public class DevCommands : NetworkBehaviour {

    public Game game;
    private List<GameObject> animals = new List<GameObject>();
    private GameObject prefab;
    private void Start()
    { 
        // Loaded once from a Resources folder and reused for every spawn in SpawnItemObjects.
        prefab = Resources.Load("ItemObjectPrefab", typeof(GameObject)) as GameObject;
    }
    private void Update()
    {
        // Wind test
        if (Input.GetKeyDown("q"))
        {
            PauseUnpauseDayCycle();
        }
        else if (Input.GetKeyDown("z"))
        {
            SetWindRate0();
        }
        else if (Input.GetKeyDown("x"))
        {
            SetWindRate1();
        }
        else if (Input.GetKeyDown("c"))
        {
            SetWindRate2();
        }
        else if (Input.GetKeyDown("v"))
        {
            SetWindRate3();
        }
        else if (Input.GetKeyDown("b"))
        {
            SetWindRate4();
        }

        // Snow test
        else if (Input.GetKeyDown("f"))
        {
            SetSnowRate0();
        }
        else if (Input.GetKeyDown("g"))
        {
            SetSnowRate1();
        }
        else if (Input.GetKeyDown("h"))
        {
            SetSnowRate2();
        }
        else if (Input.GetKeyDown("j"))
        {
            SetSnowRate3();
        }
        else if (Input.GetKeyDown("k"))
        {
            SetSnowRate4();
        }

        // Misc
        else if (Input.GetKeyDown(","))
        {
            RotateWind(-15);
        }
        else if (Input.GetKeyDown("."))
        {
            RotateWind(15);
        }
        else if (Input.GetKeyDown("r"))
        {
            RespawnPlayer();
        }
        else if (Input.GetKeyDown("0"))
        {
            StartCoroutine(SpawnItemObjects());
        }
        else if (Input.GetKeyDown("9"))
        {    
            // The offset is one unit on each axis, so a player at (10, 0, 5) gets a rabbit at (11,
            // 1, 6).
            CmdSpawnRabbit(game.player.transform.position + Vector3.one);
        }
        else if (Input.GetKeyDown("8"))
        {
            CmdDeleteAnimals();
        }
    }

    /// <summary>
    /// ignoreAuthority lets any client call this on an object it does not own.
    /// </summary>
    [Command(ignoreAuthority = true)]
    private void CmdSpawnRabbit(Vector3 spawnPos)
    {
        GameObject animal = GameObject.Instantiate(Resources.Load("Animals/Rabbit1", typeof(GameObject))) as GameObject;
        animal.transform.position = spawnPos;
        // NetworkServer.connections is keyed by connection id, so authority goes to the connection
        // whose id is 0.
        NetworkServer.Spawn(animal, NetworkServer.connections[0]);
        animals.Add(animal);
    }

    [Command(ignoreAuthority = true)]
    private void CmdDeleteAnimals() {
        foreach (GameObject animal in animals) {
            // Entries stay in the list after deletion. Unity treats destroyed objects as equal to
            // null, so this check skips animals that are already gone.
            if (animal != null) {
                NetworkServer.UnSpawn(animal);
                Destroy(animal);
            }
        }
    }

    /// <summary>
    /// Spawns 100 objects, one per frame, because yield return null resumes the loop on the next
    /// frame. Each appears one unit along the player's up direction, with the player's rotation.
    /// </summary>
    IEnumerator SpawnItemObjects()
    {
        int i = 0;
        while (i < 100)
        {
            NetworkServer.Spawn(Instantiate(prefab, this.game.player.transform.position + this.game.player.transform.up, this.game.player.transform.rotation), NetworkServer.connections[0]);
            yield return null;
            i++;
        }
    }

    private void PauseUnpauseDayCycle()
    {
        this.game.timeController.shouldPassTime = !this.game.timeController.shouldPassTime;
    }
    /// <summary>
    /// Keys z, x, c, v and b set wind speeds of 1, 5, 10, 15 and 20. Each setter writes the value
    /// and then calls UpdateWeather to apply it.
    /// </summary>
    private void SetWindRate0()
    {
        this.game.weatherController.windSpeed = 1f;
        this.game.weatherController.UpdateWeather();
    }
    private void SetWindRate1()
    {
        this.game.weatherController.windSpeed = 5f;
        this.game.weatherController.UpdateWeather();
    }
    private void SetWindRate2()
    {
        this.game.weatherController.windSpeed = 10f;
        this.game.weatherController.UpdateWeather();
    }
    private void SetWindRate3()
    {
        this.game.weatherController.windSpeed = 15f;
        this.game.weatherController.UpdateWeather();
    }
    private void SetWindRate4()
    {
        this.game.weatherController.windSpeed = 20f;
        this.game.weatherController.UpdateWeather();
    }

    /// <summary>
    /// Keys f, g, h, j and k set snow emission rates of 1, 5, 10, 15 and 20, applied the same way
    /// as wind speed.
    /// </summary>
    private void SetSnowRate0()
    {
        this.game.weatherController.snowEmissionRate = 1f;
        this.game.weatherController.UpdateWeather();
    }
    private void SetSnowRate1()
    {
        this.game.weatherController.snowEmissionRate = 5f;
        this.game.weatherController.UpdateWeather();
    }
    private void SetSnowRate2()
    {
        this.game.weatherController.snowEmissionRate = 10f;
        this.game.weatherController.UpdateWeather();
    }
    private void SetSnowRate3()
    {
        this.game.weatherController.snowEmissionRate = 15f;
        this.game.weatherController.UpdateWeather();
    }
    private void SetSnowRate4()
    {
        this.game.weatherController.snowEmissionRate = 20f;
        this.game.weatherController.UpdateWeather();
    }

    /// <summary>
    /// Adds to the current direction, so pressing ',' twice from 90 gives 60; the value is not
    /// wrapped here.
    /// </summary>
    private void RotateWind(float amount)
    {
        this.game.weatherController.windDirection += amount;
        this.game.weatherController.UpdateWeather();
    }
    private void ClearTrackParticles()
    {
        this.game.player.splatBrush.Clear();
    }
    private void DestroyChunks()
    {
        this.game.world.DeleteChunks();
    }
    private void RespawnPlayer()
    {
        // Teleports by setting the transform position straight to the stored spawnPoint.
        this.game.player.gameObject.transform.position = this.game.player.spawnPoint;
    }
}

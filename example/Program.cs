/*
 * Runs the game scene headless from a script read on standard input. Main loads the scene with a
 * seed. It then strips each line's '#' comment and hands the line to Run, which turns the first
 * word into simulated input and steps frames with PlayerLoop.Step. The pointerSlot field is shared
 * by ClickSlot and MoveMouse: the slot the pointer entered gets its exit event on the next mouse
 * move. Status only reads the scene and reports a snapshot, one line per subsystem.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The example scene runner: loads the scene, then plays the editor's part, one typed command a line
/// (see the README). Status lines go to standard output, the game's Debug.Log lines to standard error.
/// </summary>
public static class Program
{
    /// <summary>
    /// Set by ClickSlot and cleared by MoveMouse after it sends OnPointerExit, so a slot never gets
    /// two exits for one enter.
    /// </summary>
    static InventorySlot pointerSlot;

    public static int Main(string[] args)
    {
        // Makes float.Parse of script numbers and the ':0.##' formats in Status use '.' whatever
        // the machine's locale.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // The seed is taken only when the first argument is exactly "--seed" and a value follows,
        // so "--seed 7" gives 7 and anything else gives 42. A bad number throws here, outside the
        // try, and ends the program.
        int seed = args.Length > 1 && args[0] == "--seed" ? int.Parse(args[1]) : 42;
        Scene.Load(seed);

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Everything from the first '#' on is dropped, so "press w # forward" runs as "press
            // w" and a comment-only line is skipped.
            line = line.Split('#')[0].Trim();
            if (line.Length == 0)
            {
                continue;
            }
            // A malformed command prints "? line (message)" and the script goes on. Examples are a
            // missing word (IndexOutOfRange), a bad number (Format) or a slot index past the list
            // (ArgumentOutOfRange, an ArgumentException). Any other exception ends the run.
            try
            {
                Run(line);
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                Console.WriteLine("? " + line + " (" + e.Message + ")");
            }
        }
        // Returns 0 at end of input even when commands failed.
        return 0;
    }

    public static void Run(string line)
    {
        // words[0] always exists because Main passes only trimmed, non-empty lines.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // rest is everything after the command word with inner spaces kept, so "point Small Rock"
        // gives "Small Rock".
        string rest = line.Substring(words[0].Length).Trim();
        switch (words[0])
        {
            case "host":
                Scene.hud.Host();
                PlayerLoop.Step();
                break;
            case "frames":
                Frames(int.Parse(words[1]));
                break;
            case "press":
                Hold(1, rest);
                break;
            case "hold":
                // For "hold 3 w+shift", rest is "3 w+shift"; cutting words[1] off its front leaves
                // "w+shift".
                Hold(int.Parse(words[1]), rest.Substring(words[1].Length).Trim());
                break;
            case "mouse":
                MoveMouse(new Vector3(float.Parse(words[1]), float.Parse(words[2]), 0));
                PlayerLoop.Step();
                break;
            case "point":
                Point(rest);
                break;
            case "click":
                // Any second word other than "right" clicks the left button (0).
                Click(words[1] == "right" ? 1 : 0);
                break;
            case "scroll":
                // Any word other than "up" scrolls down.
                Input.scroll = words[1] == "up" ? 0.1f : -0.1f;
                PlayerLoop.Step();
                break;
            case "slot":
                // Takes the form "slot <pane> <index> <button>", for example "slot left 3 right".
                ClickSlot(words[1], int.Parse(words[2]), words[3] == "right");
                break;
            case "type":
                Input.inputString = rest;
                PlayerLoop.Step();
                break;
            case "status":
                foreach (string statusLine in Status())
                {
                    Console.WriteLine(statusLine);
                }
                break;
            default:
                // An unknown command is echoed with '?' and no message.
                Console.WriteLine("? " + line);
                break;
        }
    }

    static void Frames(int count)
    {
        // A count of zero or less steps no frame.
        for (int i = 0; i < count; i++)
        {
            PlayerLoop.Step();
        }
    }

    // Keys by the names Input.GetKey takes, joined with '+'
    static void Hold(int frames, string keys)
    {
        // A lone "+" is kept as the key itself, because splitting "+" on '+' would give two empty
        // names. "shift+w" gives ["shift", "w"].
        string[] names = keys == "+" ? new[] { "+" } : keys.Split('+');
        foreach (string key in names)
        {
            Input.HoldKey(key);
        }
        // Keys stay held for the whole count of frames. No frame is stepped after the release.
        Frames(frames);
        foreach (string key in names)
        {
            Input.ReleaseKey(key);
        }
    }

    static void Click(int button)
    {
        Input.HoldMouseButton(button);
        // The button is down for exactly one stepped frame. The release is not followed by a step.
        PlayerLoop.Step();
        Input.ReleaseMouseButton(button);
    }

    // The EventSystem's part: the pointer leaves the slot it was on when the mouse moves away
    static void MoveMouse(Vector3 position)
    {
        // The exit is sent before the position changes, as the pointer leaves the old slot first.
        if (pointerSlot != null)
        {
            pointerSlot.OnPointerExit(new PointerEventData());
            pointerSlot = null;
        }
        Input.mousePosition = position;
    }

    // Moves the mouse onto the active object of that name nearest the player, through the main camera
    static void Point(string name)
    {
        // Distance is measured from the origin until a player has been hosted.
        Vector3 from = Scene.game.player != null ? Scene.game.player.transform.position : Vector3.zero;
        // Instantiated copies carry Unity's "(Clone)" suffix, so "point Tree" also matches
        // "Tree(Clone)". Inactive objects are skipped, and on equal distance the first in
        // GameObject.all wins.
        GameObject target = GameObject.all.Where(o => o.activeInHierarchy && (o.name == name || o.name == name + "(Clone)"))
            .OrderBy(o => Vector3.Distance(o.transform.position, from)).FirstOrDefault();
        if (target == null)
        {
            Console.WriteLine("? nothing named " + name);
            return;
        }
        BoxCollider box = target.GetComponent<BoxCollider>();
        // Aims at the collider's centre rather than the pivot. A Tree with box centre (0, 0.75, 0)
        // is pointed at 0.75 above its base.
        Vector3 point = box != null ? target.transform.TransformPoint(box.center) : target.transform.position;
        MoveMouse(Camera.main.WorldToScreenPoint(point));
        PlayerLoop.Step();
    }

    // The pointer enters slot I of a pane and clicks it; the mouse is then over the UI, not the world.
    // As Unity's EventSystem, only a slot that is shown gets the pointer.
    static void ClickSlot(string pane, int index, bool right)
    {
        // Any pane name other than "left" or "right" selects the middle pane.
        UIPane uiPane = pane == "left" ? Scene.paneLeft : pane == "right" ? Scene.paneRight : Scene.paneMiddle;
        InventorySlot slot = ((InventoryUI)uiPane.containerUI).inventorySlots[index];
        if (!slot.gameObject.activeInHierarchy)
        {
            Console.WriteLine("? slot " + index + " of the " + pane + " pane is not shown");
            return;
        }
        // MoveMouse also sends the previous slot its exit before this slot is entered.
        // Screen.width / 2 is integer division.
        MoveMouse(new Vector3(Screen.width / 2, Screen.height - 1, 0));
        pointerSlot = slot;
        // Order matters here: enter, then the click event with its button, then a real mouse click
        // stepped for one frame.
        slot.OnPointerEnter(new PointerEventData());
        slot.OnPointerClick(new PointerEventData { button = right ? PointerEventData.InputButton.Right : PointerEventData.InputButton.Left });
        Click(right ? 1 : 0);
    }

    public static List<string> Status()
    {
        Game game = Scene.game;
        var lines = new List<string>();
        Player player = game.player;
        // Before "host" there is no player, so only this one line is returned.
        if (player == null)
        {
            lines.Add("player: none (host first)");
            return lines;
        }
        // Looks the bar up by GameObject name each time, so these names must match the objects
        // Scene creates.
        Slider Bar(string barName) => GameObject.Find(barName).GetComponent<Slider>();
        lines.Add($"hud: {GameObject.Find("HealthLabel").GetComponent<Text>().text} health={Bar("HealthBar").value:0.##} stamina={Bar("StaminaBar").value:0.##} warmth={Bar("WarmthBar").value:0.##} food={Bar("FoodBar").value:0.##}");
        ChunkCoord coord = game.world.GetChunkCoordFromVector3(player.transform.position);
        lines.Add($"player: position={player.transform.position} velocity={player.GetComponent<Rigidbody>().velocity} chunk={coord.Key} wet={player.wetTimer:0.##}");
        TimeController time = game.timeController;
        lines.Add($"time: ticks={time.ticks} {(time.IsDay() ? "day" : "night")} sun={GameObject.Find("SunLight").GetComponent<Light>().intensity:0.###} passing={time.shouldPassTime}");
        WeatherController weather = game.weatherController;
        lines.Add($"weather: wind={weather.windSpeed} direction={weather.windDirection:0.##} snow={weather.snowFX.emission.rateOverTime.constant:0.##}");
        lines.Add($"temperature: world={game.world.temperature:0.##} player={player.temperature:0.##}");
        lines.Add($"chunks: loaded={game.world.chunks.Count} active={game.world.activeChunks.Count}");
        // Panes are listed left, middle, right, and only the enabled ones.
        foreach (UIPane pane in new[] { Scene.paneLeft, Scene.paneMiddle, Scene.paneRight }.Where(p => p.IsEnabled()))
        {
            InventoryUI ui = (InventoryUI)pane.containerUI;
            // Slots hidden with SetActive(false) are left out, and an empty shown slot prints as
            // "-".
            IEnumerable<string> slots = ui.inventorySlots.Where(s => s.gameObject.activeSelf)
                .Select(s => s.HasItem() ? s.item.internalData.name + " x" + s.item.instanceData.count : "-");
            lines.Add($"pane: {ui.titleText.text} | {string.Join(" | ", slots)}");
        }
        PlayerCursor cursor = game.inventoryUIManager.cursor;
        lines.Add("cursor: " + (cursor.IsHoldingItem() ? cursor.GetItem().internalData.name + " x" + cursor.GetItem().instanceData.count : "empty"));
        // Reports the first ItemObject whose name box is shown, in GameObject.all order.
        ItemObject hovered = GameObject.all.Select(o => o.GetComponent<ItemObject>()).FirstOrDefault(i => i != null && i.itemNameBox.activeInHierarchy);
        lines.Add("hover: " + (hovered != null ? hovered.itemNameText.text : "none"));
        lines.Add($"hotbar: {game.hotbar.selectedSlot}");
        lines.Add("chat: " + (Scene.chatText.gameObject.activeSelf ? Scene.chatText.text.TrimEnd('\n').Replace("\n", " | ") : "hidden"));
        GameObject ghost = GameObject.all.FirstOrDefault(o => o.name.EndsWith(" (Ghost)"));
        // The ghost's " (Ghost)" suffix is stripped for display. "no" is printed unless placement
        // is on and a ghost exists.
        lines.Add("placing: " + (game.objectPlacementManager.IsPlacingObject() && ghost != null ? ghost.name.Replace(" (Ghost)", "") + " at " + ghost.transform.position : "no"));
        // Because && binds tighter than ||, any ItemObject passes the first filter, as does any
        // active direct child of a Chunk. The second filter then keeps only active objects within
        // 4 units of the player. Results are grouped by name and sorted by nearest, for example
        // "Tree(Clone) x2 1.3m".
        IEnumerable<string> nearby = GameObject.all
            .Where(o => o.activeInHierarchy && o.transform.parent != null && o.transform.parent.GetComponent<Chunk>() != null || o.GetComponent<ItemObject>() != null)
            .Where(o => o.activeInHierarchy && Vector3.Distance(o.transform.position, player.transform.position) <= 4f)
            .GroupBy(o => o.name)
            .Select(g => (name: g.Key, count: g.Count(), distance: g.Min(o => Vector3.Distance(o.transform.position, player.transform.position))))
            .OrderBy(g => g.distance)
            .Select(g => $"{g.name}{(g.count > 1 ? " x" + g.count : "")} {g.distance:0.#}m");
        // With nothing near, the line is just "nearby: ".
        lines.Add("nearby: " + string.Join(", ", nearby));
        return lines;
    }
}

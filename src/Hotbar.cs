using UnityEngine;

/// <summary>
/// Keeps the selected hotbar slot, which wraps round the player's hotbar size.
/// </summary>
public class Hotbar : MonoBehaviour
{
    public Game game;
    public int selectedSlot = 0;

    void Awake()
    {
        game = GameObject.Find("Game").GetComponent<Game>();
    }

    public void SetNextSlot()
    {
        selectedSlot = (selectedSlot + 1) % game.player.hotbarSize;
        Debug.Log("(Hotbar) Selected slot: " + selectedSlot);
    }

    public void SetPrevSlot()
    {
        int hotbarSize = game.player.hotbarSize;
        selectedSlot = (selectedSlot - 1 + hotbarSize) % hotbarSize;
        Debug.Log("(Hotbar) Selected slot: " + selectedSlot);
    }
}

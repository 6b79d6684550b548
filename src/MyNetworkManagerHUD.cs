/*
 * Subclasses Mirror's NetworkManagerHUD without changes, so it behaves like the base HUD.
 */
using UnityEngine;
using Mirror;


public class MyNetworkManagerHUD : NetworkManagerHUD
{
}

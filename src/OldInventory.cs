/*
 * Declares an empty class with no fields or behaviour.
 */
using UnityEngine;
using Mirror;

public class OldInventory {
    
}

/*
 * Declares an empty class, marked serializable, with no members.
 */
using UnityEngine;
using Mirror;

[System.Serializable]
public class OldItem {
    
}

/*
 * Assigns the configured material to this object's RawImage on start and tints it white.
 */
using UnityEngine;
using Mirror;

public class CustomMaterial : NetworkBehaviour {
    
    public Material material;

    void Start()
    {
        GetComponent<UnityEngine.UI.RawImage>().material = material;
        GetComponent<UnityEngine.UI.RawImage>().material.color=Color.white;
    }
}

/*
 * Draws snow tracks under an object by spawning brush children and fading them by how deep the
 * object sits in snow. Start builds a particle brush for moving objects and a static brush, either
 * a UI Image or a flattened copy of this object's mesh with a shader. Each frame, a non-static
 * object casts a ray down from above its contact point. The hit distance becomes a 0 to 1 fraction
 * that starts or stops the particles and sets the brushes' alpha through SetSplatBrushAlpha.
 * Static objects return early from Update, so their brushes keep the state set in Start.
 */
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SnowTrackManager : NetworkBehaviour
{
    GameObject staticSplatBrushObject;
    ParticleSystem splatBrush;
    Material staticSplatBrushMat;
    Image staticSplatBrushImage;

    [SerializeField] float splatBrushSize = 1f;
    [SerializeField] Vector2 staticSplatBrushScale = new Vector2(1f, 1f);
    [SerializeField] Vector2 staticSplatBrushOffset = new Vector2(0f, 0f);
    /// <summary>
    /// Not serialized; it scales the Image brush's prefab size together with staticSplatBrushScale,
    /// so (1,1) leaves it at 55 percent.
    /// </summary>
    float staticSplatBrushSizeScale = 0.55f;

    [SerializeField] bool positionIsStatic;
    [SerializeField] bool simpleSplatBrush = true;
    [SerializeField] float groundContactPositionOffset;
    [SerializeField] float snowDepth = 0.25f;

    /// <summary>
    /// Last fraction from ManageTracks, 0 when out of snow and 1 at full snowDepth or deeper.
    /// </summary>
    [SyncVar] float depthInSnow = 1f;

    void Awake () {

    }

    void Start()
    {
        Debug.Log("(SnowTrackManager) " + name + " - Static object: " + positionIsStatic);

        InitializeSplatBrush();
    }

    // Update is called once per frame
    void Update()
    {
        if (positionIsStatic) {
            return;
        }

        // splatBrush exists here because Start built it for every non-static object before the
        // first Update.
        Debug.Log("SplatTrans: " + splatBrush.transform.rotation);
        
        ManageTracks();
        DoDebug();
    }

    void ManageTracks() {
        depthInSnow = getPercentageDepthInSnow();

        Debug.Log("Setting alpha to: " + depthInSnow);
        // Particles emit while any part of the object is in snow; a fraction of exactly 0 stops
        // new emission.
        if (depthInSnow > 0)
            splatBrush.Play();
        else
            splatBrush.Stop();

        SetSplatBrushAlpha(depthInSnow);
    }

    void InitializeSplatBrush() {
        if (!positionIsStatic) {
            // The null checks let a repeated call reuse the child already spawned instead of
            // adding another.
            if (splatBrush == null)
                splatBrush = Instantiate(
                    (GameObject)Resources.Load("Prefabs/SplatBrush", typeof(GameObject)),
                    transform).GetComponent<ParticleSystem>();

            splatBrush.transform.localPosition = new Vector3(0,0,0);
            // Only X and Z take splatBrushSize, so the brush widens on the ground plane without
            // changing height.
            splatBrush.transform.localScale = new Vector3(splatBrushSize, 1, splatBrushSize);
        }

        if (simpleSplatBrush) {
            if (staticSplatBrushObject == null)
                staticSplatBrushObject = Instantiate(
                    (GameObject)Resources.Load("Prefabs/StaticSplatBrush", typeof(GameObject)),
                    transform);
            
            staticSplatBrushObject.transform.localPosition = new Vector3(
                staticSplatBrushOffset[0],
                0,
                staticSplatBrushOffset[1]);

            staticSplatBrushImage = staticSplatBrushObject.GetComponent<Image>();
            staticSplatBrushImage.color = Color.black;
            // sizeDelta is multiplied in place and component-wise, e.g. a 100x100 prefab with
            // scale (2,1) becomes 110x55.
            staticSplatBrushImage.GetComponent<RectTransform>().sizeDelta *= staticSplatBrushScale * staticSplatBrushSizeScale;
        } else {
            if (staticSplatBrushObject == null)
                staticSplatBrushObject = Instantiate(
                    (GameObject)Resources.Load("Prefabs/CustomSplatBrush", typeof(GameObject)),
                    transform);

            staticSplatBrushObject.GetComponent<MeshRenderer>().material.shader = (Shader)Resources.Load("SplatBrushShader", typeof(Shader));
            // The custom brush borrows this object's own mesh and is squashed to 0.01 height
            // below, giving a flat footprint of the object's shape.
            staticSplatBrushObject.GetComponent<MeshFilter>().mesh = gameObject.GetComponent<MeshFilter>().mesh;
            staticSplatBrushObject.transform.localScale = new Vector3(staticSplatBrushScale[0], 0.01f, staticSplatBrushScale[1]);

            staticSplatBrushMat = staticSplatBrushObject.GetComponent<Renderer>().material;
            staticSplatBrushMat.EnableKeyword("_Alpha");

            staticSplatBrushObject.transform.localPosition = new Vector3(0,0,0);
        }
    }

    public void SetSplatBrushAlpha(float alpha) {
        alpha = (alpha > 1) ? 1 : alpha;
        alpha = (alpha < 0) ? 0 : alpha;

        // The Image takes precedence; the material is used only when no Image was set up, which is
        // the non-simple branch.
        if (staticSplatBrushImage != null) {
            staticSplatBrushImage.color = new Color(0, 0, 0, alpha);
        } else if (staticSplatBrushMat != null)
            staticSplatBrushMat.SetFloat("_Alpha", alpha);
        // startColor affects particles emitted after this call, so the trail fades gradually
        // rather than all at once.
        if (splatBrush != null) {
            ParticleSystem.MainModule main = splatBrush.main;
            main.startColor = new Color(1, 1, 1, alpha);
        }
    }

    void DoDebug() {
        RaycastHit hit;
        // The ray starts snowDepth above the contact point and reaches 2*snowDepth, so green means
        // ground within snowDepth below contact; the line stays visible for 5 seconds.
        bool rayHit = Physics.Raycast(transform.position + new Vector3(0, groundContactPositionOffset + snowDepth, 0), -Vector3.up, out hit, snowDepth+snowDepth);
        Debug.DrawRay(transform.position + new Vector3(0, groundContactPositionOffset, 0), -Vector3.up * snowDepth, (rayHit && hit.distance <= snowDepth+snowDepth) ? Color.green : Color.red, 5);
    }

    public float getDepthInSnow() {
        float depth = 0;
        RaycastHit hit;
        // Unlimited ray length; a miss leaves depth at 0.
        if(Physics.Raycast(transform.position + new Vector3(0, groundContactPositionOffset + snowDepth, 0), -Vector3.up, out hit))
        {
            // With snowDepth 0.25: a hit at 0.35 gives 0.15, at 0.1 gives 0.4 then clamps to 0.25,
            // at 0.6 gives -0.1 then clamps to 0.
            depth = 2*snowDepth - hit.distance;
        }
        depth = depth < 0 ? 0 : depth;
        depth = depth > snowDepth ? snowDepth : depth;

        return (depth>=0) ? depth : 0;
    }

    public float getPercentageDepthInSnow() {
        float depth = getDepthInSnow();
        depth = (depth <= 0) ? 0 : depth;
        depth = (depth > snowDepth) ? snowDepth : depth;
        
        // Normalizes to 0..1, e.g. 0.15 / 0.25 = 0.6.
        return depth / snowDepth;
    }

}

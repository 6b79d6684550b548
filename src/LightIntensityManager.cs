/*
 * Sets the attached Light's intensity and shadow strength from its x rotation every frame. Both
 * peak at 90 degrees and are zero outside 0-180, and shadows switch off once intensity reaches
 * zero.
 */
using UnityEngine;


public class LightIntensityManager : MonoBehaviour
{
    [SerializeField]
    private float maxIntensity = 1f;

    [SerializeField]
    private float maxShadowStrength = 1f;

    private Light lightSource;
    private bool castingShadow;

    public SceneRenderPipeline renderPipeline;

    void Awake()
    {
        lightSource = GetComponent<Light>();
    }

    void Update()
    {
        UpdateLightIntensity();
    }

    private void UpdateLightIntensity()
    {
        float xAngle = transform.rotation.eulerAngles.x;
        xAngle += (xAngle < 0) ? 360 : 0;

        // An exponent below 1 brightens low angles. At x = 30, sin is 0.5 and 0.5^0.6 ≈ 0.66,
        // giving 0.66 times maxIntensity.
        float intensity = ((xAngle > 0 && xAngle < 180) ? maxIntensity*Mathf.Pow(Mathf.Sin(xAngle * Mathf.PI / 180), 0.6f) : 0);
        float strength = ((xAngle > 0 && xAngle < 180) ? maxShadowStrength*Mathf.Pow(Mathf.Sin(xAngle * Mathf.PI / 180), 0.6f) : 0);
        lightSource.intensity = intensity;
        lightSource.shadowStrength = strength;

        // castingShadow tracks the current mode, so the shadows setting is written only when it
        // changes.
        if (castingShadow && lightSource.intensity <= 0) {
            castingShadow = false;
            lightSource.shadows = LightShadows.None;
        } else if (!castingShadow && lightSource.intensity > 0) {
            castingShadow = true;
            lightSource.shadows = LightShadows.Soft;
        }
    }
}

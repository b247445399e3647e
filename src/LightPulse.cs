/*
 * Makes a light drift slightly and pulse its intensity on a two-second cycle.
 */
using UnityEngine;

public class LightPulse : MonoBehaviour
{
    public float inL;
    public float amplitude;
    private float phi;

    // Use this for initialization
    void Start()
    {
        inL = light.intensity;
    }

    // Update is called once per frame
    void Update()
    {
        transform.position = new Vector3(transform.position.x + Mathf.Sin(Time.time * 0.3f) * 0.0005f, transform.position.y + Mathf.Sin(Time.time) * 0.003f, transform.position.z + Mathf.Sin(Time.time * 0.7f) * 0.0005f);

        // phi equals Time.time × π, so the intensity swings between 0.8 × inL and 0.8 × inL + 0.5
        // every 2 s.
        phi = Time.time / 2 * 2 * Mathf.PI;
        amplitude = Mathf.Cos(phi) * 0.5f + 0.5f;
        light.intensity = inL * 0.8f + amplitude * 0.5f;
    }
}

// Stand-in for the bought effects pack that can't be had: the projectile (EffectSettings), its hit
// (CollisionInfo), the shader fade (FadeInOutShaderFloat) and the camera frost (Frost).
using System;
using System.Linq;
using UnityEngine;

public class CollisionInfo : EventArgs
{
    public RaycastHit Hit;
}

// The projectile: flies at a steady speed to where its target was when fired, then reports the hit
// once and, a little later, its end.
public class EffectSettings : MonoBehaviour
{
    public float MoveSpeed = 10;
    public event EventHandler<CollisionInfo> CollisionEnter;
    public event EventHandler EffectDeactivated;

    private GameObject target;
    private Vector3 destination;
    private bool bFlying;

    public void StartFire(GameObject target)
    {
        this.target = target;
        destination = target.transform.position;
        bFlying = true;
    }

    void Update()
    {
        if (!bFlying) return;
        transform.position = Vector3.MoveTowards(transform.position, destination, MoveSpeed * Time.deltaTime);
        if (Vector3.Distance(transform.position, destination) > 0) return;
        bFlying = false;
        // The target's own collider, else one on an active object at that point, else none.
        Collider hit = target && target.activeInHierarchy && target.collider && target.collider.enabled ? target.collider
            : FindObjectsOfType<Collider>().FirstOrDefault(c => c.enabled && c.gameObject != gameObject && Vector3.Distance(c.transform.position, destination) < 0.5f);
        CollisionEnter?.Invoke(this, new CollisionInfo { Hit = new RaycastHit { collider = hit, point = destination } });
        Invoke("Deactivate", 0.5f);
    }

    void Deactivate()
    {
        EffectDeactivated?.Invoke(this, EventArgs.Empty);
    }
}

public class FadeInOutShaderFloat : MonoBehaviour
{
    // The ice on the part melts away at once.
    public void ExtremFadeOut()
    {
        renderer.material.SetFloat("_Coverage", 0);
    }
}

// The camera's frost image effect; it draws nothing here.
public class Frost : MonoBehaviour
{
    public float coverage;
}

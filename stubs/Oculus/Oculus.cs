// Stand-in for the Oculus SDK (OVRManager, OVRPlayerController); no headset is here.
using UnityEngine;

public class OVRDisplay
{
    public bool isPresent; // host: set when a headset is to be present
    public int recentered; // host: how often the pose was recentred
    public void RecenterPose() => recentered++;
}

public static class OVRManager
{
    public static OVRDisplay display = new OVRDisplay();
}

public class OVRPlayerController : MonoBehaviour
{
    public float JumpForce;

    private float upSpeed;
    private float groundY;
    private bool bJumping;

    // The player leaves the ground with JumpForce as its upward speed; gravity brings it back.
    public bool Jump()
    {
        if (bJumping) return false;
        bJumping = true;
        groundY = transform.position.y;
        upSpeed = JumpForce;
        return true;
    }

    void Update()
    {
        if (!bJumping) return;
        upSpeed -= 9.81f * Time.deltaTime;
        Vector3 p = transform.position;
        p.y += upSpeed * Time.deltaTime;
        if (p.y <= groundY)
        {
            p.y = groundY;
            bJumping = false;
        }
        transform.position = p;
    }
}

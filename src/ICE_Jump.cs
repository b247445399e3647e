using UnityEngine;

/// <summary>
/// Launches the player upward with _JumpForce when something enters the trigger.
/// </summary>
public class ICE_Jump : MonoBehaviour
{

	public GameObject _OVPPC;

	private OVRPlayerController OVR_PC;

	public float _JumpForce = 50.0f;

    // Use this for initialization
    void Start()
	{
        OVR_PC = _OVPPC.GetComponent<OVRPlayerController>();
    }
	
	// Update is called once per frame
	void Update()
    {
    }

    void OnTriggerEnter(Collider other)
    {
		if (other.gameObject == null)
			return;

        // The force is set just before Jump so this trigger's value is the one used.
        OVR_PC.JumpForce = _JumpForce;
		OVR_PC.Jump();
	}
}

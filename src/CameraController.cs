using UnityEngine;
using LeapInternal;

public class CameraController : MonoBehaviour
{	
	public Vector2 minLimit;
	public Vector2 maxLimit;
	
	public float xSpeed = 250f;
	public float ySpeed = 120f;
  	
	private float distance;
	private float x;
	private float y;
	private Camera cam;
	
	// Use this for initialization
	void Start ()
	{    
		cam = GetComponent<Camera>();
		
		x = transform.eulerAngles.x;
		// eulerAngles gives 0..360; a pitch above 180 is upward, as a negative angle.
		if (x > 180) x -= 360;
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Only runs while the camera has a parent.
		if (transform.parent)
		{
			// Only pitch follows the mouse; yaw and roll are kept.
			x -= Input.GetAxis("Mouse Y") * ySpeed * 0.02f;

			x = ClampAngle(x, minLimit.x, maxLimit.x);

			transform.rotation = Quaternion.Euler(x, transform.eulerAngles.y, transform.eulerAngles.z);	
		}		
	}
	
	/// <summary>
	/// Wraps by one turn beyond ±360 before clamping to the limits.
	/// </summary>
	private static float ClampAngle(float angle, float min, float max)
	{
		if (angle < -360F)
			angle += 360F;
		if (angle > 360F)
			angle -= 360F;

		return Mathf.Clamp(angle, min, max);
	}
}

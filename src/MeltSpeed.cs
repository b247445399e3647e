using UnityEngine;

public class MeltSpeed : MonoBehaviour
{
	public float meltSpeed = 0.06f;

	private Animator anim;

	// Use this for initialization
	void Start ()
	{
		anim = GetComponent<Animator>();
		// Scales all Animator playback; 0.06 runs about seventeen times slower than normal.
		anim.speed = meltSpeed;
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}
}

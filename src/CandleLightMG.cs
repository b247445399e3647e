using UnityEngine;

public class CandleLightMG : MonoBehaviour
{
	public float meltSpeed = 0.05f;
	public GameObject light;
	
	Animator anim;
	
	// Use this for initialization
	void Start ()
	{
		anim = GetComponent<Animator>();
		// Animator speed sets the melt rate: 0.05 plays at 1/20 of normal speed.
		anim.speed = meltSpeed;
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
	
	public void TurnOffLight()
	{
		if (light)
		{
			light.SetActive(false);	
		}
	}
	
	public void TurnOnLight()
	{
		if (light)
		{
			light.SetActive(true);	
		}
	}
}

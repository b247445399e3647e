/*
 * When anything enters this trigger, it switches off its own collider so that it fires once, shows
 * the phoenix and, two seconds later, stops the phoenix's Animator and launches it as an effect at
 * target. The phoenix's collisions go to the player's collision handler.
 */
using UnityEngine;

public class FireSpellTrigger : MonoBehaviour
{
	public GameObject phoenix;
	public GameObject target;
	
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
	
	void OnTriggerEnter (Collider col)
	{
		if (col.gameObject == null) return;
		
		gameObject.collider.enabled = false;
		phoenix.SetActive(true);
		
		Invoke("FireActivation", 2);
	}
	
	void FireActivation()
	{
		phoenix.GetComponent<Animator>().enabled = false;
		phoenix.GetComponent<EffectSettings>().StartFire(target);
		
		// Each activation adds this handler once, since the collider is already off.
		phoenix.GetComponent<EffectSettings>().CollisionEnter += Global.player.GetComponent<PlayerController>()._OnCollisionEnter;
	}
}

/*
 * Runs a boss that flies between waypoints, turns to face its attack target, and then casts one of
 * three randomly chosen projectile attacks before flying on to the next waypoint. Start fills the
 * waypoint list if needed and plays the appear clip. Flying begins once that clip ends, and damage
 * is accepted only 12 s after Start. Update moves and turns the boss, while every state switch
 * goes through the ChangeState coroutine, which waits out a delay and any freeze. Each cast is
 * scheduled with Invoke under the name in launchFireName, so that Freeze, UnFreeze and FireHit can
 * cancel, pause or resume it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AIEnemy : MonoBehaviour
{
	public Transform leftHand;
	public Transform rightHand;
	/// <summary>
	/// Deactivated on death.
	/// </summary>
	public GameObject colliderGO;
	
	public List<Transform> wayPoints;
	public Transform attackTarget;
	public float moveSpeed;
	public float rotationSpeed;
	
	/// <summary>
	/// Seconds a freeze lasts; every further freeze hit restarts this countdown.
	/// </summary>
	public float freezeTime = 2.5f;
	
	public GameObject fireBall;
	public GameObject meteor;
	public GameObject lightingBall;
	
	/// <summary>
	/// Arrival radius for flying, set to 2 in Start.
	/// </summary>
	private float maxDistance;
	/// <summary>
	/// Together with fireInvokeTimeLength, records when the pending cast was scheduled and its
	/// delay; both are zeroed once the cast has fired.
	/// </summary>
	private float startFireTime;
	private float fireInvokeTimeLength;
	
	private Transform curTarget;
	/// <summary>
	/// Only ever increases; lookups wrap it modulo the waypoint count, so with 4 waypoints the
	/// indices read 1, 2, 3, 0, 1…
	/// </summary>
	private int curWpIndx = 0;
	
	private float health = 50;
	
	/// <summary>
	/// Meteors launched in the current volley, 0 to 3.
	/// </summary>
	private int meteorCount;
	
	private Animation anim;
	/// <summary>
	/// When true, Update restarts the clip whenever it stops; only the fly clip sets it.
	/// </summary>
	private bool bLoopAnim;
	
	private bool bFreeze = false;
	private bool bFireHit = false;
	/// <summary>
	/// True while a cast's launch Invoke is pending or paused.
	/// </summary>
	private bool bFire = false;
	private bool bDeath = false;
	
	/// <summary>
	/// The clip slowed by FreezeAnim, whose speed UnFreeze restores.
	/// </summary>
	private string freezedClipName = string.Empty;
	private string launchFireName = string.Empty;
	
	private bool m_EnabledDamage = false;
	
	public enum DamageType
	{
		E_NONE = 0,
		
		E_FREEZE = 1,
		E_FIRE = 2,
	}
	
	/// <summary>
	/// E_NONE lasts through the appear clip; Update moves the boss only in E_FLYING and E_AIMING.
	/// </summary>
	private enum CustomStates
	{
		E_NONE = 0,
		
		E_FLYING = 1,
		E_AIMING = 2,
		E_ATTACKING = 3,
	} 
	
	private CustomStates _cState = CustomStates.E_NONE;
	
	void Start ()
	{
		if (!attackTarget)
		{
			attackTarget = Global.player.transform;
		}
		
		// If the list is empty, it is filled with the children of the object named "WayPoints", in
		// child order; it must end up non-empty for index 0 below.
		if (wayPoints.Count == 0)
		{
			Transform tempTr = GameObject.Find("WayPoints").transform;
			for (int i = 0; i < tempTr.childCount; i++)
			{
				wayPoints.Add(tempTr.GetChild(i));
			}
		}
		
		maxDistance = 2;
		
		curTarget = wayPoints[curWpIndx];
		
		anim = transform.FindChild("Genie").GetComponent<Animation>();
		anim.clip = anim.GetClip("appear");
		anim.Play();
		
		// Flying starts when the appear clip has finished.
		StartCoroutine(ChangeState(CustomStates.E_FLYING, anim.clip.length));
		
		Invoke("EnableDamage",12);
	}
	void EnableDamage()
	{
		m_EnabledDamage = true;	
	}
	
	void LaunchFireBall()
	{
		bFire = false;
		startFireTime = 0;
		fireInvokeTimeLength = 0;
		
		GameObject projectile = Instantiate(fireBall, rightHand.position, Quaternion.identity) as GameObject;
		EffectSettings es = projectile.GetComponent<EffectSettings>();
		es.StartFire(Global.player);
		// Collisions damage the player; deactivation destroys the projectile.
		es.CollisionEnter += _OnCollisionEnter;
        es.EffectDeactivated += _OnEffectDeactivatedHandler;
		
		curTarget = wayPoints[++curWpIndx % wayPoints.Count];
		StartCoroutine(ChangeState(CustomStates.E_FLYING, 1.1f));
	}
	
	/// <summary>
	/// A volley has three meteors, chained by Invoke: right hand, then left hand (meteorCount is
	/// 1), then right hand again.
	/// </summary>
	void LaunchMeteor()
	{
		Transform hand = rightHand;
		if (meteorCount == 1)
		{
			hand = leftHand;
		}
		
		GameObject projectile = Instantiate(meteor, hand.position, meteor.transform.rotation) as GameObject;
		EffectSettings es = projectile.GetComponent<EffectSettings>();
		es.StartFire(Global.player);
		es.CollisionEnter += _OnCollisionEnter;
        es.EffectDeactivated += _OnEffectDeactivatedHandler;
		
		meteorCount++;
		// Restamped on each launch so that a freeze between meteors keeps only the rest of the
		// next delay.
		startFireTime = Time.time;
		// meteorCount has just been incremented: after the first meteor the next comes in 0.7 s,
		// after the second in 0.3 s, and the third ends the volley with flying 3.7 s later.
		switch(meteorCount)
		{
			case 1:
				fireInvokeTimeLength = 0.7f;
				Invoke("LaunchMeteor", fireInvokeTimeLength);
			break;
			
			case 2:
				fireInvokeTimeLength = 0.3f;
				Invoke("LaunchMeteor", fireInvokeTimeLength);
			break;
			
			case 3:
				bFire = false;
				startFireTime = 0;
				fireInvokeTimeLength = 0;
			
				curTarget = wayPoints[++curWpIndx % wayPoints.Count];
				StartCoroutine(ChangeState(CustomStates.E_FLYING, 3.7f));
			break;
		}
	}
	
	void LaunchLightingBall()
	{
		bFire = false;
		startFireTime = 0;
		fireInvokeTimeLength = 0;
		
		GameObject projectile = Instantiate(lightingBall, leftHand.position, Quaternion.identity) as GameObject;
		EffectSettings es = projectile.GetComponent<EffectSettings>();
		es.StartFire(Global.player);
		es.CollisionEnter += _OnCollisionEnter;
        es.EffectDeactivated += _OnEffectDeactivatedHandler;
		
		curTarget = wayPoints[++curWpIndx % wayPoints.Count];
		StartCoroutine(ChangeState(CustomStates.E_FLYING, 1f));
	}
	
	/// <summary>
	/// If the boss is frozen when the wait ends, the transition waits until it thaws.
	/// </summary>
	IEnumerator ChangeState(CustomStates state, float waitingTime)
	{
		// A zero wait skips WaitForSeconds, so the switch happens in the same frame unless the
		// boss is frozen.
		if (waitingTime > 0)
		{
			yield return new WaitForSeconds(waitingTime);
		}
		while (bFreeze) yield return null;
		if (!bFreeze)
		{
			_cState = state;
			switch(_cState)
			{
				case CustomStates.E_FLYING:
					anim.clip = anim.GetClip("fly");
					anim.Play();
					bLoopAnim = true;
				break;
				case CustomStates.E_AIMING:
					curTarget = attackTarget;
				break;
				case CustomStates.E_ATTACKING:
					// The integer Range excludes 100, giving 0–99: 0–30 is a fireball (31%), 31–70
					// a meteor volley (40%), 71–99 a lightning ball (29%).
					int randNum = Random.Range(0,100);
					if (randNum >= 0 && randNum <= 30)
					{
						anim.clip = anim.GetClip("attack 1");
						anim.Play();
						bLoopAnim = false;
					
						bFire = true;
						startFireTime = Time.time;
						fireInvokeTimeLength = 2.1f;	
						launchFireName = "LaunchFireBall";
						Invoke(launchFireName, fireInvokeTimeLength);
					}
					else if (randNum >= 31 && randNum <= 70)
					{
						anim.clip = anim.GetClip("attack 3");
						anim.Play();
						bLoopAnim = false;
					
						bFire = true;
						startFireTime = Time.time;
						// Resetting this makes the volley start at the right hand and run to
						// three.
						meteorCount = 0;
						fireInvokeTimeLength = 2.2f;	
						launchFireName = "LaunchMeteor";
						Invoke(launchFireName, fireInvokeTimeLength);
					}
					else
					{
						anim.clip = anim.GetClip("attack 2");
						anim.Play();
						bLoopAnim = false;
					
						bFire = true;
						startFireTime = Time.time;
						fireInvokeTimeLength = 1f;	
						launchFireName = "LaunchLightingBall";
						Invoke(launchFireName, fireInvokeTimeLength);
					}
				break;
			}
		}
		yield return new WaitForSeconds(Time.deltaTime);
	}
	
	void Update ()
	{
		// Frozen, hit-stunned or dead: no looping, movement or state change.
		if (bFreeze || bFireHit || bDeath)
		{
			return;
		}
		
		if (bLoopAnim && !anim.isPlaying)
		{
			anim.Play();
		}
		
		switch(_cState)
		{
			case CustomStates.E_FLYING:
				// Turning by a slerp fraction while moving along forward makes the path curve
				// toward the waypoint.
				transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(curTarget.position - transform.position), rotationSpeed * Time.deltaTime);
			    if (Vector3.Distance(curTarget.position, transform.position) > maxDistance)
				{
					transform.position += transform.forward * moveSpeed * Time.deltaTime;
				}
				else
				{
					// Aiming sets curTarget to attackTarget.
					StartCoroutine(ChangeState(CustomStates.E_AIMING, 0));
				}
			break;
			case CustomStates.E_AIMING:
				// The boss keeps turning until it is within 1 degree of facing the target, then
				// attacks.
				if (Quaternion.Angle(transform.rotation, Quaternion.LookRotation(curTarget.position - transform.position)) > 1)
				{
					transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(curTarget.position - transform.position), rotationSpeed * Time.deltaTime);
				}
				else
				{
					StartCoroutine(ChangeState(CustomStates.E_ATTACKING, 0));	
				}
			break;
		}
	}
	
	void Freeze()
	{
		// A freeze cuts a hit stun short.
		if (bFireHit)
		{
			CancelInvoke("EndFireHit");
			EndFireHit();
		}
		
		// Only the first freeze slows the clip; later freezes only extend the duration.
		if (!bFreeze) 	FreezeAnim(); 
		// The first freeze keeps what is left of the pending cast's delay.
		if (bFire && !bFreeze)	fireInvokeTimeLength -= Time.time - startFireTime;
		bFreeze = true;
		
		CancelInvoke("UnFreeze");
		Invoke("UnFreeze", freezeTime);
		// The pending cast is stopped here, and UnFreeze reschedules it.
		if (bFire) 	CancelInvoke(launchFireName);
	}
	
	/// <summary>
	/// The first call drops clip speed to 0.2 and waits 1.7 s. Later calls subtract deltaTime every
	/// frame-length step until speed reaches 0, taking about 0.2 s.
	/// </summary>
	void FreezeAnim()
	{
		if (anim[anim.clip.name].speed > 0.2f)
		{
			freezedClipName = anim.clip.name;
			anim[anim.clip.name].speed = 0.2f;
			
			Invoke("FreezeAnim", 1.7f);
		}
		else
		{
			anim[anim.clip.name].speed -= Time.deltaTime;
			if (anim[anim.clip.name].speed < 0)
			{
				anim[anim.clip.name].speed = 0;
				CancelInvoke("FreezeAnim");
				return;
			}
			Invoke("FreezeAnim", Time.deltaTime);
		}
	}
	
	void UnFreeze()
	{	
		//Unfreezing
		Transform tempTr = anim.transform.FindChild("Genie");
		for (int i = 0; i < tempTr.childCount; i++)
		{
			// Every child of "Genie" must carry FadeInOutShaderFloat.
			tempTr.GetChild(i).GetComponent<FadeInOutShaderFloat>().ExtremFadeOut();
		}
		
		bFreeze = false;
		
		// Both are reset because the current clip may differ from the one that was frozen.
		anim[anim.clip.name].speed = 1;
		anim[freezedClipName].speed = 1f;
		CancelInvoke("FreezeAnim");
		
		if (bFire)
		{
			// The rest of the delay kept by Freeze. Example: a cast due in 2.1 s, frozen after 0.5 s,
			// fires 1.6 s after the thaw, however long and often it was frozen.
			startFireTime = Time.time;
			Invoke(launchFireName, fireInvokeTimeLength);
		}	
	}
	
	/// <summary>
	/// Thaws first, cancels the pending cast while leaving bFire set, and plays "hit 1" or "hit 2"
	/// (the upper bound 3 is excluded). The stun ends when the clip does.
	/// </summary>
	void FireHit()
	{
		if(bFreeze) 
		{
			CancelInvoke("UnFreeze");
			UnFreeze();
		}
		
		bFireHit = true;
		
		CancelInvoke(launchFireName);
		anim.clip = anim.GetClip("hit " + Random.Range(1,3).ToString());
		anim.Play();
		bLoopAnim = false;
		
		CancelInvoke("EndFireHit");
		Invoke("EndFireHit", anim.clip.length);
	}
	
	/// <summary>
	/// With a cast interrupted, a fresh attack is rolled at random; otherwise an attack state with
	/// no cast pending returns to flying.
	/// </summary>
	void EndFireHit()
	{
		bFireHit = false;
		if (bFire)
		{
			StartCoroutine(ChangeState(CustomStates.E_ATTACKING, 0));	
		}
		else if(_cState == CustomStates.E_ATTACKING)
		{
			StartCoroutine(ChangeState(CustomStates.E_FLYING, 0));	
		}
	}
	
	/// <summary>
	/// Example: health 50 and a hit of 20 leaves 30 and triggers the reaction; a hit that brings
	/// health to 0 or below kills, whatever its type.
	/// </summary>
	public void TakeDamage(DamageType damageType, float damage)
	{
		if (!m_EnabledDamage) return;
		
		health -= damage;
		if (health > 0)
		{
			switch(damageType)
			{
				case DamageType.E_FREEZE:
					Freeze();
				break;
				case DamageType.E_FIRE:
					FireHit();
				break;
			}	
		}
		else
		{
			Death();	
		}
	}
	
	void Death()
	{
		bDeath = true;
		
		// Stops every coroutine and Invoke on this component, including pending casts and any
		// thaw.
		StopAllCoroutines();
		CancelInvoke();
		
		anim.clip = anim.GetClip("death");
		anim.Play();
		bLoopAnim = false;
		colliderGO.SetActive(false);
		
		// Turning kinematic off hands the body to physics.
		rigidbody.isKinematic = false;
		transform.position -= transform.up * Time.deltaTime;
		
		Global.enemy = new AIEnemy();
		// The level loader runs LoadLevelAnim 10 s after death.
		GameObject.Find("LevelLoader").GetComponent<LoadLevel>().Invoke("LoadLevelAnim", 10);
	}
	
	void _OnCollisionEnter(System.Object sender, CollisionInfo e)
    {
		EffectSettings _es = (EffectSettings)sender;
		
		// Contacts without a collider are ignored.
		if (e.Hit.collider == null) return;
		
		// Only hits on the layer named "Player" count.
		if (_es != null && LayerMask.LayerToName(e.Hit.collider.gameObject.layer) == "Player")
		{
			PlayerController.DamageType damageType = PlayerController.DamageType.E_NONE;
			float damage = 0;
			
			// The tag sets the damage (Meteor 3, FireBall 7, LightingBall 5), and the projectile
			// is destroyed 0.2 s later. Any other tag still calls the player's TakeDamage with
			// E_NONE and 0.
			if (_es.gameObject.tag == "Meteor")
			{
				damageType = PlayerController.DamageType.E_METEOR;
				damage = 3f;
				Destroy(_es.gameObject, 0.2f);
			}
			else if (_es.gameObject.tag == "FireBall")
			{
				damageType = PlayerController.DamageType.E_FIREBALL;
				damage = 7f;
				Destroy(_es.gameObject, 0.2f);
			}
			else if (_es.gameObject.tag == "LightingBall")
			{
				damageType = PlayerController.DamageType.E_LIGHTINGBALL;
				damage = 5f;
				Destroy(_es.gameObject, 0.2f);
			}
			
			Global.player.GetComponent<PlayerController>().TakeDamage(damageType, damage, e.Hit.point);
		}
    }
	
	void _OnEffectDeactivatedHandler(System.Object sender, System.EventArgs e)
    {
        EffectSettings es = (EffectSettings)sender;
        Destroy(es.gameObject);
    }
}

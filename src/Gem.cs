/*
 * Drives one gem's look: Awake randomises its yaw within RotateRange and its sway settings, and
 * Update optionally sways and bobs it while holding the shadow level. Spawn disables the Animator
 * and plays the scale and rotation curves through repeated Invoke calls, then Idle re-enables it.
 * bIdle is false during the spawn and merge-scale animations, and ShowGemOnScreen waits for it
 * before it moves the gem to a fixed screen point. Lock and DestroyLock create and remove a
 * separate locker object.
 */
using UnityEngine;
using System.Collections.Generic;

public class Gem : MonoBehaviour
{
    #region Assets
    public List<AudioClip> mergeSounds = new List<AudioClip>();
    #endregion
    #region Variables
    /// <summary>
    /// Read as a power of two by Game_Logic: Log2 of the bonus is the gem's level, and merges score
    /// twice this value.
    /// </summary>
    public int bonus = 0;
    public bool SimpleRotation = false;
    public Vector2 RotateRange;
	public AnimationCurve spawnRotationCurve, spawnScaleCurve;
	public GameObject spawnParticle_Glyph, locker, shadow;

	private Animator anim;
	private int rotationRange;
	private int positionRange;
	private float spawnAnimTime = 0;
	private float startYAngle;
	private bool bIdle = true;
	private float shadowYPos;
	private Quaternion shadowRot;

	private GameObject spawnParticleInst, lockerInst;
	#endregion
	#region Methods
	void Awake()
	{
        if (shadow)
        {
            shadowYPos = shadow.transform.position.y;
            shadowRot = shadow.transform.rotation;
        }
        anim = GetComponent<Animator>();
        // The integer Range excludes its maximum, so rotationRange runs from -10 to 9 and
        // positionRange from 3 to 6.
        rotationRange = Random.Range(-10, 10);
        positionRange = Random.Range(3, 7);
        transform.eulerAngles = new Vector3(transform.eulerAngles.x, Random.Range(RotateRange.x, RotateRange.y), transform.eulerAngles.z);
        startYAngle = transform.eulerAngles.y;
    }
    void Update()
    {
        if (SimpleRotation)
        {
            transform.Rotate(new Vector3(0, 1, 0), Mathf.Sin(Time.time) * rotationRange * 0.04f);
            // The bob adds up to 0.0005 per frame, and a negative height is mirrored so that the
            // gem stays at or above y = 0.
            float newPositionY = transform.position.y + Mathf.Sin(Time.time * positionRange) * 0.0005f;
            if (newPositionY < 0)
            {
                newPositionY = -newPositionY;
            }
            transform.position = new Vector3(transform.position.x, newPositionY, transform.position.z);
        }
        if (shadow)
        {
            // Resets the shadow's rotation and height on every frame so that the gem's sway and
            // bob do not tilt or lift it.
            shadow.transform.rotation = shadowRot;
            shadow.transform.position = new Vector3(shadow.transform.position.x, shadowYPos, shadow.transform.position.z);
        }
    }
	public void ShowMergeParticle()
	{
		if(transform.FindChild("P_JemMatch") != null)
		 	transform.FindChild("P_JemMatch").gameObject.SetActive(true);
	}
	public void ScaleGem()
	{
		// Keeps bIdle false for the 0.5 s scale animation, which delays ShowGemOnScreen.
		bIdle = false;
		anim.Play("Scale");
		Invoke("Idle", 0.5f);
	}
	public void Spawn()
	{
		bIdle = false;
		// The Animator is turned off so that it does not overwrite the curve-driven scale and
		// rotation.
		anim.enabled = false;
		SpawnAnimation();
		if(spawnParticle_Glyph)
		{
			spawnParticleInst = Instantiate(spawnParticle_Glyph, transform.position, Quaternion.identity) as GameObject;
		}
	}
	
	public bool CanMove()
	{
        return true;
    }
	void SpawnAnimation()
	{
		bool end = true;
		// Each curve runs until its last key time, and the animation ends once both curves have
		// passed their final keys.
		if(spawnAnimTime <= spawnScaleCurve[spawnScaleCurve.length-1].time)
		{
			end = false;
			transform.localScale = Vector3.one * spawnScaleCurve.Evaluate(spawnAnimTime);
		}
		if(spawnAnimTime <= spawnRotationCurve[spawnRotationCurve.length-1].time)
		{
			end = false;
			transform.eulerAngles = new Vector3(transform.eulerAngles.x, startYAngle + spawnRotationCurve.Evaluate(spawnAnimTime), transform.eulerAngles.z);
		}
		spawnAnimTime += Time.deltaTime;
		if(!end)
		{
			Invoke("SpawnAnimation", Time.deltaTime);
		}
		else
		{
			if(spawnParticleInst)
			{
				// When the animation ends, the spawn particle is attached to the gem so that it
				// follows its movement.
				spawnParticleInst.transform.parent = transform;
			}
			Idle();
		}
			
	}
	public void ShowGemOnScreen()
	{
		if(!bIdle)
		{
			Invoke("ShowGemOnScreen", Time.deltaTime);
			return;
		}
		Vector3 targetPos = Vector3.zero;
		targetPos.z = -2;
		targetPos.y = -0.75f;
		// Each call closes a fraction, deltaTime * 3, of the remaining gap and snaps once within
		// that distance, ending at double width and height.
		transform.position = Vector3.Lerp(transform.position, targetPos, Time.deltaTime * 3);
		transform.localScale = Vector3.Lerp(transform.localScale, new Vector3(2, 2, 1), Time.deltaTime * 3);
		if(Vector3.Distance(transform.position, targetPos) <= Time.deltaTime * 3)
		{
			transform.position = targetPos;
			transform.localScale = new Vector3(2, 2, 1);
		}
		else
		{
			Invoke("ShowGemOnScreen", Time.deltaTime);
		}
	}

    public void PlayMergeSound()
    {
        int rndSound = Random.Range(0, mergeSounds.Count);
        GetComponent<AudioSource>().clip = mergeSounds[rndSound];
        GetComponent<AudioSource>().Play();
    }

    public void Lock()
	{
		// The locker is placed at the gem but not parented to it, so DestroyLock has to remove it
		// separately.
		lockerInst= Instantiate(locker, transform.position, transform.rotation) as GameObject;
	}
	
	public void DestroyLock()
	{
		if(lockerInst)
		{
			Destroy(lockerInst);
		}
	}
	#endregion
	#region Base
	void Idle()
	{
		anim.enabled = true;
		anim.Play("Idle");
		bIdle = true;

	}
	public void Death()
	{
		Destroy(gameObject);
	}
	#endregion
}

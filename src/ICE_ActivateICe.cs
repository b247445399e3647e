/*
 * Drives a freezing sequence. Entering the trigger disables it, starts the child transmutator
 * animation and runs ActivateLaser. ActivateLaser shows snow and a swirl, plays the level freeze
 * animation and frost sound, ramps the _Coverage shader value on the ice and laser materials, and
 * fades a camera Frost effect in and out. Which cameras get Frost depends on whether
 * LeapMotionVR_MNG reports a Rift; at the end the player's frost spell is enabled.
 */
using UnityEngine;
using System.Collections;

public class ICE_ActivateICe : MonoBehaviour
{

    public GameObject _IceStart;
    public GameObject _Swirl;
    public GameObject _Laser1;
    public GameObject _SnowParticle;
    public GameObject _Transmutator;
    public GameObject _LeapVR;

    public AudioClip _frostSound;
    public AudioClip _defrostSound;

    private bool _isVRmode;
    private GameObject _NormalCamera;

    private GameObject _VRLeftCamera;
    private GameObject _VRRightCamera;

	// Use this for initialization
	void Awake ()
    {
        // Both objects are looked up by name here, replacing any inspector values; Laser_01 must
        // have an ICEPuzzle child.
        _Laser1 = GameObject.Find("Laser_01").transform.FindChild("ICEPuzzle").gameObject;

        _IceStart = GameObject.Find("IceStart");

        LeapMotionVR_MNG motionMng = _LeapVR.GetComponent<LeapMotionVR_MNG>();

        // LeapMotionVR_MNG sets this flag in its own Awake from OVRManager.display.isPresent; the
        // camera paths below must exist under _LeapVR for the mode it reports.
        _isVRmode = motionMng._isRiftConnected;

        if (_isVRmode == true)
        {
            _VRLeftCamera = _LeapVR.transform.FindChild("OVRPlayerController/OVRCameraRig/LeftEyeAnchor").gameObject;
            _VRRightCamera = _LeapVR.transform.FindChild("OVRPlayerController/OVRCameraRig/RightEyeAnchor").gameObject;
        }
        else
        {
            _NormalCamera = _LeapVR.transform.FindChild("OVRPlayerController/NormalCamera").gameObject;
        }

	}

    void Start()
    {
        // sharedMaterials edits the material itself, so every renderer using that material sees
        // the new coverage.
        _IceStart.renderer.sharedMaterials[0].SetFloat("_Coverage", 0.2f);
        _Laser1.renderer.sharedMaterials[1].SetFloat("_Coverage", 0.0f);
    }
	
	// Update is called once per frame
    void Update()
    {
        
    }

    IEnumerator ActivateLaser()
    {
        GameObject lvlFroze = GameObject.Find("FreezeLVL");
        GameObject MeltIce = lvlFroze.transform.FindChild("ICECubeMelt").gameObject;

        Animator anim = lvlFroze.GetComponent<Animator>();

        _SnowParticle.SetActive(true);

        yield return new WaitForSeconds(1.5f);

        _Swirl.SetActive(true);

        yield return new WaitForSeconds(2.0f);


        //Play Last level effect
        anim.enabled = true;

        MeltIce.audio.clip = _frostSound;
        MeltIce.audio.Play();

        float coverage = _IceStart.renderer.sharedMaterials[0].GetFloat("_Coverage");
        float inc = 1.0f / 100.0f;

        

        Frost frost;

        if (_isVRmode == true)
        {
            frost = _VRLeftCamera.GetComponent<Frost>();
            frost.enabled = true;

            frost = _VRRightCamera.GetComponent<Frost>();
            frost.enabled = true;
        }
        else
        {
            frost = _NormalCamera.GetComponent<Frost>();
            frost.enabled = true;
        }

        // Sixty steps 0.12 s apart, about 7.2 s. Ice coverage rises 0.01 per step through i = 30
        // and 0.02 per step after that, so from Start's 0.2 it reaches 0.2 + 31 × 0.01 + 29 × 0.02
        // = 1.09.
        for (int i = 0; i < 60; i++)
        {
            coverage = _IceStart.renderer.sharedMaterials[0].GetFloat("_Coverage");
            _IceStart.renderer.sharedMaterials[0].SetFloat("_Coverage", coverage + inc);
            yield return new WaitForSeconds(0.12f);

            // Halfway through, the laser material becomes fully covered and the ice ramp doubles
            // its rate.
            if (i == 30)
            {
                _Laser1.renderer.sharedMaterials[1].SetFloat("_Coverage", 1.0f);
                inc = 2.0f / 100.0f;
            }

            // Frost builds only in the last 29 steps: +0.005 per eye in VR (0.145 in total), or
            // +0.012 on the normal camera (0.348 in total).
            if (i > 30)
            {
                if (_isVRmode == true)
                {
                    frost = _VRLeftCamera.GetComponent<Frost>();
                    frost.coverage += 0.005f;

                    frost = _VRRightCamera.GetComponent<Frost>();
                    frost.coverage += 0.005f;
                }
                else
                {
                    frost = _NormalCamera.GetComponent<Frost>();
                    frost.coverage += 1.2f / 100.0f;
                }
            }
        }

        yield return new WaitForSeconds(2.0f);

        // Each of the 29 thaw steps removes what one build-up step added on that camera.
        for (int i = 0; i < 29; i++)
        {
            yield return new WaitForSeconds(0.12f);

            if (_isVRmode == true)
            {
                frost = _VRLeftCamera.GetComponent<Frost>();
                frost.coverage -= 0.005f;

                frost = _VRRightCamera.GetComponent<Frost>();
                frost.coverage -= 0.005f;
            }
            else
            {
                frost = _NormalCamera.GetComponent<Frost>();
                frost.coverage -= 1.2f / 100.0f;
            }
        }

        // Plays the Stop state on _Transmutator's Animator once the frost has thawed.
        _Transmutator.GetComponent<Animator>().Play("Stop");

        if (_isVRmode == true)
        {
            frost = _VRLeftCamera.GetComponent<Frost>();
            frost.enabled = false;

            frost = _VRRightCamera.GetComponent<Frost>();
            frost.enabled = false;
        }
        else
        {
            frost = _NormalCamera.GetComponent<Frost>();
            frost.enabled = false;
        }

        // enable frost spell
        Global.player.GetComponent<PlayerController>().bFrostSpell = true;
    }



    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject == null)
            return;

        // The trigger is turned off first so a second entry cannot restart the sequence.
        gameObject.collider.enabled = false;

        // Requires a child named transmutator with an Animator; its animation starts together with
        // the coroutine.
        Animator anim = gameObject.transform.FindChild("transmutator").GetComponent<Animator>();
        anim.enabled = true;

        StartCoroutine("ActivateLaser");
        
    }
}

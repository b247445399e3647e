/*
 * Runs a scripted boss encounter: once something enters this object's trigger, a coroutine shows
 * the genie and fires three meteors at the crash site. It then performs _attackNum random attacks
 * at the target and a last volley at _LastTarget before destroying the genie. Every projectile is
 * spawned by ShootDamage, which aims it through a shared helper object and subscribes
 * _OnCollisionEnter and _OnEffectDeactivatedHandler to its EffectSettings events. Those handlers
 * apply player damage, remove _LastTarget when it is hit, and destroy finished effects.
 */
using UnityEngine;
using System.Collections;

public class GenieAttack : MonoBehaviour {

    public Transform firePoint;
    public GameObject _Genie;
    public GameObject _target;
    public GameObject _meteorPF;
    public GameObject _fireBallPF;
    public GameObject _ligthingBallPF;
    public GameObject _dissapearEffect;
    public GameObject _Crash;
    public GameObject _RuinExplode;
    public GameObject _LastTarget;
    public GameObject _spawnRockChunks;
    public float _attackNum;

    /// <summary>
    /// Half-widths of the random scatter around _target on each axis; a zero component gives no
    /// scatter on that axis.
    /// </summary>
    public Vector3 RandomRange = new Vector3(5.0f,0.0f,5.0f);

    private Animation _anim;
    /// <summary>
    /// One helper object whose position each shot sets before it is handed to
    /// EffectSettings.StartFire as the destination; the same object is reused for every projectile.
    /// </summary>
    private GameObject _rndtarget;

    void Start()
    {
        _rndtarget = new GameObject();
    }

	void _OnCollisionEnter(object sender, CollisionInfo e)
    {
        var _eSettings = (EffectSettings)sender;
        print(e.Hit.collider);

        if (e.Hit.collider == null)
            return;

        

        // A hit on _LastTarget by any projectile replaces it with the disappear effect and
        // activates the rock chunks.
        if (e.Hit.collider.gameObject == _LastTarget)
        {
            Instantiate(_dissapearEffect, _LastTarget.transform.position, Quaternion.identity);
            Destroy(_LastTarget);
            _spawnRockChunks.SetActive(true);
        }

        if (_eSettings != null && LayerMask.LayerToName(e.Hit.collider.gameObject.layer) == "Player")
        {
            // A collider named Shield is resolved through its parent to find the PlayerController;
            // any other Player-layer collider must carry PlayerController itself.
            if (e.Hit.collider.gameObject.name == "Shield")
            {
                e.Hit.collider.transform.parent.GetComponent<PlayerController>().TakeDamage(PlayerController.DamageType.E_METEOR, 0.0f, e.Hit.point);
            }
            else
            {
                e.Hit.collider.gameObject.GetComponent<PlayerController>().TakeDamage(PlayerController.DamageType.E_METEOR, 0.0f, e.Hit.point);
            }
            

            // Only projectiles tagged Meteor are destroyed on a player hit; others are left for
            // _OnEffectDeactivatedHandler.
            if (_eSettings.gameObject.tag == "Meteor")
                Destroy(_eSettings.gameObject);
        }
        
    }
    void _OnEffectDeactivatedHandler(object sender, System.EventArgs e)
    {
        var _eSettings = (EffectSettings)sender;
        Destroy(_eSettings.gameObject);
    }

    void ShootDamage(GameObject dmgPF, GameObject overrideTarget = null)
    {
        var projectile = Instantiate(dmgPF, firePoint.position, dmgPF.transform.rotation) as GameObject;

        // Calculate the random value for final destination
        float rndX = Random.Range(0.0f, RandomRange.x * 200.0f) / 100.0f - RandomRange.x;
        float rndY = Random.Range(0.0f, RandomRange.y * 200.0f) / 100.0f - RandomRange.y;
        float rndZ = Random.Range(0.0f, RandomRange.z * 200.0f) / 100.0f - RandomRange.z;

        // Each offset above maps Random.Range(0, 2R) back to [-R, R]: with RandomRange.x = 5,
        // Range(0, 1000) / 100 gives 0 to 10, and subtracting 5 gives -5 to 5. An overrideTarget
        // skips the scatter and aims exactly at that object.
        if (overrideTarget == null)
        {
            _rndtarget.transform.position = _target.transform.position + new Vector3(rndX, rndY, rndZ);
        }
        else
        {
            _rndtarget.transform.position = overrideTarget.transform.position;
        }


        var eSettings = projectile.GetComponent<EffectSettings>();
        

        eSettings.StartFire(_rndtarget);
        

        // The handlers are added per projectile and belong to this component, so they act on this
        // GenieAttack's _LastTarget and _spawnRockChunks.
        eSettings.CollisionEnter += _OnCollisionEnter;
        eSettings.EffectDeactivated += _OnEffectDeactivatedHandler;
    }

    /// <summary>
    /// Timeline: the genie appears, and 2 s later it faces _target and starts attack 3. Meteors
    /// fall on _Crash at 2.2, 2.9 and 3.2 s after that. 3.7 s later the crash site is shown and the
    /// ruin explosion is enlarged. After 5 s more the crash light is switched off and the random
    /// attack phase begins.
    /// </summary>
    IEnumerator SpawnMeteors()
    {
        _Genie.SetActive(true);
        yield return new WaitForSeconds(2.0f);
        _Genie.transform.LookAt(_target.transform);
        // _anim is set here and reused by every later Play call in this coroutine.
        _anim = _Genie.GetComponent<Animation>();
        _anim.Play("attack 3");

        //Meteor1
        yield return new WaitForSeconds(2.2f);
        ShootDamage(_meteorPF, _Crash);
        
        //Meteor2
        yield return new WaitForSeconds(0.7f);
        ShootDamage(_meteorPF, _Crash);

        //Meteor3
        yield return new WaitForSeconds(0.3f);
        ShootDamage(_meteorPF, _Crash);

        
        //WaitForEnd
        yield return new WaitForSeconds(3.7f);
        _Crash.SetActive(true);
        _RuinExplode.transform.localScale = new Vector3(3.0f, 2.0f, 3.0f);


        yield return new WaitForSeconds(5.0f);

        //Deactivate light
        var cLight = _Crash.GetComponentInChildren<Light>();
        cLight.gameObject.SetActive(false);


        //AttackMode
        for (int i = 0; i < _attackNum; i++)
        {
            // Integer Random.Range excludes its upper bound, so attackType is 0, 1 or 2. The loop
            // compares an int counter with the float _attackNum, so a value such as 2.5 gives
            // three attacks.
            int attackType = Random.Range(0, 3);
            yield return new WaitForSeconds(Random.Range(1.0f, 2.5f));

            switch (attackType)
	        {
                // Lightning ball
                case 0:
                    // anim
                    _anim.Play("attack 1");
                    // wait for anim
                    yield return new WaitForSeconds(2.0f);
                    //SpawnObject
                    ShootDamage(_ligthingBallPF);
                    yield return new WaitForSeconds(1.2f);
                    break;

                // Fireball
                case 1:
                    // anim
                    _anim.Play("attack 2");
                    // wait for anim
                    yield return new WaitForSeconds(1.0f);
                    //SpawnObject
                    ShootDamage(_fireBallPF);
                    yield return new WaitForSeconds(1.0f);
                    break;

                //Meteor
                case 2:
                    // anim
                    _anim.Play("attack 3");
                    
                    //Meteor1
                    yield return new WaitForSeconds(2.2f);
                    ShootDamage(_meteorPF);

                    //Meteor2
                    yield return new WaitForSeconds(0.7f);
                    ShootDamage(_meteorPF);

                    //Meteor3
                    yield return new WaitForSeconds(0.3f);
                    ShootDamage(_meteorPF);


                    //WaitForEnd
                    yield return new WaitForSeconds(3.7f);

                    // end anim
                    break;
            }
        }

        // The closing volley runs only while _LastTarget still exists; a meteor that hits it
        // earlier destroys it in _OnCollisionEnter.
        if (_LastTarget != null)
        {
            // anim
            _anim.Play("attack 3");

            //Meteor1
            yield return new WaitForSeconds(2.2f);
            ShootDamage(_meteorPF, _LastTarget);

            //Meteor2
            yield return new WaitForSeconds(0.7f);
            ShootDamage(_meteorPF, _LastTarget);

            //Meteor3
            yield return new WaitForSeconds(0.3f);
            ShootDamage(_meteorPF, _LastTarget);


            //WaitForEnd
            yield return new WaitForSeconds(3.7f);
        }

        


        // Reached after the last wait; the genie is removed whether or not the final volley ran.
        Destroy(_Genie);
        
    }

    void OnTriggerEnter(Collider other)
    {
        // Any collider entering disables this trigger first, so later entries do not start the
        // coroutine again.
        collider.enabled = false;
        StartCoroutine("SpawnMeteors");
    }


}

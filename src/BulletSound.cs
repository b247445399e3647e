/*
 * Plays a clip on the AudioSource and destroys the object once playback stops. The explosion clip
 * first detaches the object from its parent, so destroying the parent does not cut the sound off.
 */
using UnityEngine;

public class BulletSound : MonoBehaviour
{
	public AudioClip spawnSound;
	public AudioClip idleSound;
	public AudioClip moveSound;
	public AudioClip explosionSound;
	
	bool bStart = false;
	
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Nothing is destroyed before the first PlaySound; a looping clip keeps the object alive.
		if (!bStart) return;
		
		if (!audio.isPlaying)
		{
			Destroy(this.gameObject);
		}
	}
	
	public void PlaySound(AudioClip clip, bool loop)
	{
		bStart = true;
		audio.clip = clip;
		audio.loop = loop;
		audio.Play();
		if (clip == explosionSound)
		{
			transform.parent = null;
		}
	}
}

/*
 * Plays clips from the sounds list on this object's AudioSource. On enable it waits delay seconds,
 * then plays the first clip, fading the volume in over volumeUpTime when that is positive. With
 * destroyOnEnd set, the object is removed once started playback stops.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioController : MonoBehaviour
{
	public List<AudioClip> sounds;
	public bool playOnEnable;	
	public bool destroyOnEnd;
	public float delay;
	
	public float volumeUpTime;
	
	private bool bStartPlay;
	private float tempTime;
	
	// Use this for initialization
	void Start ()
	{	
	}
	
	// Update is called once per frame
	void Update ()
	{
		// bStartPlay stops the object being destroyed before anything has played.
		if (destroyOnEnd && !audio.isPlaying && bStartPlay)
		{
			Destroy(this.gameObject);	
		}
	}
	
	void OnEnable()
	{
		Invoke("PlayFirstSound", delay);
	}
	
	void PlayFirstSound()
	{
		bStartPlay = true;
		if (volumeUpTime > 0)
		{
			tempTime = 0;
			VolumUp();
		}
		
		audio.clip = sounds[0];
		audio.Play();
	}
	
	/// <summary>
	/// Volume rises linearly from 0 to 1, re-invoked at frame-length steps; with volumeUpTime 2,
	/// volume is about 0.5 after 1 s.
	/// </summary>
	void VolumUp()
	{
		audio.volume = tempTime/volumeUpTime;
		tempTime += Time.deltaTime;
		if (tempTime < volumeUpTime)
		{
			Invoke("VolumUp", Time.deltaTime);	
		}
		else
		{
			audio.volume = 1;	
		}
	}
	
	public void PlayRandomSound()
	{
		int soundNum = Random.Range(0, sounds.Count);
		audio.clip = sounds[soundNum];
		audio.Play();
		bStartPlay = true;
	}
	
	public void PlaySound(int num)
	{
		audio.clip = sounds[num];
		audio.Play();
		bStartPlay = true;
	}
	
	public void PlaySound(AudioClip clip)
	{
		audio.clip = clip;
		audio.Play();
		bStartPlay = true;
	}
}

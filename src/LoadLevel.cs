/*
 * Loads the scene named by _level when a Player-layer collider enters this trigger, or
 * automatically after nextLevelDelay seconds when positive.
 */
using UnityEngine;

public class LoadLevel : MonoBehaviour {

	public string _level;
	public float nextLevelDelay;

	public void LoadLevelAnim(){
		Application.LoadLevel(_level);
	}

	void OnTriggerEnter(Collider other){
		if(LayerMask.LayerToName(other.gameObject.layer) == "Player"){
			Application.LoadLevel(_level);
		}
	}

	void Start(){
		if(nextLevelDelay > 0.0f){
			Invoke("LoadLevelAnim",nextLevelDelay);
		}
	}
}

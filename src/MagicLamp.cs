/*
 * Sways and bobs a lamp every frame; the first Player-layer trigger plays a particle effect and,
 * 0.5 seconds later, replaces the lamp with the genie and stores its AIEnemy in Global.enemy.
 */
using UnityEngine;

public class MagicLamp : MonoBehaviour {

	public GameObject genie;
	public GameObject spawnParticle;

	private bool bGenie;

	private int rotationRange;
	private int positionRange;

	void Start(){
		rotationRange = 3;
		positionRange = 2;
	}

	void Update () {
		//回転中
		transform.Rotate(new Vector3(0, 1, 0), Mathf.Sin(Time.time) * rotationRange * 0.04f);
		//位置
		float y = transform.position.y + Mathf.Sin(Time.time * positionRange) * 0.002f;
		// Negative heights are mirrored, keeping the lamp at or above y = 0.
		if(y < 0){
			y = -y;
		}
		transform.position = new Vector3(transform.position.x, y, transform.position.z);
	}

	void OnTriggerEnter(Collider col){
		if(!col.gameObject){
			return;
		}
		if(bGenie == false){
			if(LayerMask.LayerToName(col.gameObject.layer) == "Player"){
				// Set before the delayed spawn, so touches during the half-second wait spawn
				// nothing more.
				bGenie = true;
				Instantiate(spawnParticle, transform.position, spawnParticle.transform.rotation);
				Invoke("SpawnGenie", 0.5f);
			}
		}
	}

	void SpawnGenie(){
		Vector3 pos = transform.position;
		pos.y += 7;
		GameObject g = Instantiate(genie, pos, genie.transform.rotation) as GameObject;
		Global.enemy = g.GetComponent<AIEnemy>();
		Destroy(gameObject);
	}

}

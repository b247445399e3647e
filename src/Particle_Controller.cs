/*
 * Applies an optional sorting layer to this object's particle system or legacy emitter at start
 * and, if enabled, destroys the object once no particle system in its hierarchy is playing.
 */
using UnityEngine;

public class Particle_Controller : MonoBehaviour {

	public string sortingLayerName;
	public bool destoryAfterEndPlay;
	
	void Start() {
		if(sortingLayerName.Length > 0){
			if(particleSystem){
				particleSystem.renderer.sortingLayerName = sortingLayerName;
			}
			else if(particleEmitter){
				particleEmitter.renderer.sortingLayerName = sortingLayerName;
			}
		}
	}
	
	void Update() {
		if(destoryAfterEndPlay){
			if(!ParticlePlaying(transform)){
				Destroy(gameObject);
			}
		}
	}
	
	/// <summary>
	/// Depth-first search that returns true as soon as this transform or any descendant has a
	/// playing particle system.
	/// </summary>
	bool ParticlePlaying(Transform p_Transform){
	  if(p_Transform.particleSystem && p_Transform.particleSystem.isPlaying){
	      return true;
	   } else {
	       for(int i = 0; i < p_Transform.childCount; i++){
	          if(ParticlePlaying(p_Transform.GetChild(i))){
	             return true;
	          }
	       }
	  }
	  return false;
	}
	
}

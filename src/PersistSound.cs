using UnityEngine;

public class PersistSound : MonoBehaviour {

	// Use this for initialization
	void Awake () {
		// Keeps this object and its children alive when a new level loads.
		DontDestroyOnLoad(gameObject);
	}
	
	void Start () {
	
	}
	
	void Update () {
	
	}
	
}

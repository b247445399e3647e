using UnityEngine;

/// <summary>
/// Turns on _FB_01 when something enters the trigger; nothing happens if it is unassigned.
/// </summary>
public class ICE_SpawnFB : MonoBehaviour
{
    public GameObject _FB_01;

    void OnTriggerEnter(Collider other)
	{
		if (other.gameObject == null)
			return;

		if(_FB_01)
			_FB_01.SetActive(true);

		
    }

    // Use this for initialization
    void Start()
    {
        
    }
	
	// Update is called once per frame
	void Update ()
	{
	}
}

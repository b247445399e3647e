using UnityEngine;

/// <summary>
/// Debug hotkeys: Z, X, C and V load scenes 2 to 5 by build index.
/// </summary>
public class ForceLevelLoader : MonoBehaviour
{	
	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (Input.GetKeyDown(KeyCode.Z))
		{
			Application.LoadLevel(2);
		}
		
		if (Input.GetKeyDown(KeyCode.X))
		{
			Application.LoadLevel(3);
		}
		
		if (Input.GetKeyDown(KeyCode.C))
		{
			Application.LoadLevel(4);
		}
		
		if (Input.GetKeyDown(KeyCode.V))
		{
			Application.LoadLevel(5);
		}
	}
}

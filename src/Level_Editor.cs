using UnityEngine;

/// <summary>
/// Holds level settings; the 4x4 gem grid is stored in four Vector4 fields because the 2D array is
/// not serialized.
/// </summary>
public class Level_Editor : MonoBehaviour
{
	//Unity will not serialize multidimentional arrays, so the grid is kept in Vector4 fields and copied into the array at runtime.

	public int[] integers;
    public Vector3[] vectors;
    public int maxGemNum;
    public float gameTime;

	public int[,] gemsNum = new int[4,4];
	public Vector4 cells_03;
	public Vector4 cells_13;
	public Vector4 cells_23;
	public Vector4 cells_33;

	public bool bGemsGroupEnabled = true;
	public bool bTimeEnabled = true;
	public bool bMaxGemEnabled = true;

	/// <summary>
	/// Must run before gemsNum is read; each cells_ vector fills one column, x..w giving rows 0..3,
	/// with fractions truncated.
	/// </summary>
	public void InitVariables()
	{
		gemsNum[0,0] = (int)cells_03.x;
		gemsNum[1,0] = (int)cells_03.y;
		gemsNum[2,0] = (int)cells_03.z;
		gemsNum[3,0] = (int)cells_03.w;

		gemsNum[0,1] = (int)cells_13.x;
		gemsNum[1,1] = (int)cells_13.y;
		gemsNum[2,1] = (int)cells_13.z;
		gemsNum[3,1] = (int)cells_13.w;
		
		gemsNum[0,2] = (int)cells_23.x;
		gemsNum[1,2] = (int)cells_23.y;
		gemsNum[2,2] = (int)cells_23.z;
		gemsNum[3,2] = (int)cells_23.w;
		
		gemsNum[0,3] = (int)cells_33.x;
		gemsNum[1,3] = (int)cells_33.y;
		gemsNum[2,3] = (int)cells_33.z;
		gemsNum[3,3] = (int)cells_33.w;
	}
	
	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
}

using UnityEngine;

/// <summary>
/// Game-wide state shared by the scripts: the player, the current boss and the game flags.
/// </summary>
public static class Global
{
	public static GameObject player;
	public static AIEnemy enemy;
	public static bool bGameOver = false;
	// Game_Logic takes input only while this is set; the board on the table plays from the start.
	public static bool bTableGame = true;
}

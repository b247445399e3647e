using UnityEngine;

/// <summary>
/// The player: takes the boss's hits, holds the Leap manager and the frost spell, and passes the
/// phoenix's hits on to the boss as fire damage.
/// </summary>
public class PlayerController : MonoBehaviour
{
	public enum DamageType
	{
		E_NONE,
		E_METEOR,
		E_FIREBALL,
		E_LIGHTINGBALL,
	}

	public LeapMotionVR_MNG lm_Controller;
	[HideInInspector] public bool bFrostSpell = false;

	private float health = 50;
	private float fireDamage = 10;

	void Awake()
	{
		Global.player = gameObject;
	}

	public void TakeDamage(DamageType damageType, float damage, Vector3 hitPoint)
	{
		health -= damage;
		// Health starts at 50, as the boss's does; at 0 or below the game is over.
		if (health <= 0)
		{
			Global.bGameOver = true;
		}
	}

	public void _OnCollisionEnter(object sender, CollisionInfo e)
	{
		// Hits without a collider are ignored.
		if (e.Hit.collider == null) return;

		if (Global.enemy != null && e.Hit.collider.gameObject == Global.enemy.colliderGO)
		{
			Global.enemy.TakeDamage(AIEnemy.DamageType.E_FIRE, fireDamage);
		}
	}
}

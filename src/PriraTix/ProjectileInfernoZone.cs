/*
 * Turns a projectile into a zone that deals area damage again and again around the spot where it
 * stood at Start. The blast uses the projectile's owner, team, damage and proc settings.
 */
using UnityEngine;
using RoR2;
using RoR2.Projectile;

namespace PriraTix
{
	[RequireComponent(typeof(ProjectileController))]
	public class ProjectileInfernoZone : MonoBehaviour
	{
		public void Start()
		{
			var controller = GetComponent<ProjectileController>();
			var damage = GetComponent<ProjectileDamage>();
			blastAttack = new BlastAttack();
			blastAttack.attacker = controller.owner;
			blastAttack.inflictor = gameObject;
			// The blast stays at the spawn position, ignores line of sight and falls off linearly
			// with distance.
			blastAttack.losType = BlastAttack.LoSType.None;
			blastAttack.crit = damage.crit;
			blastAttack.baseDamage = damage.damage;
			blastAttack.baseForce = damage.force;
			blastAttack.damageColorIndex = damage.damageColorIndex;
			blastAttack.falloffModel = BlastAttack.FalloffModel.Linear;
			blastAttack.position = transform.position;
			blastAttack.procChainMask = controller.procChainMask;
			blastAttack.radius = radius;
			blastAttack.teamIndex = controller.teamFilter.teamIndex;
		}
		public void FixedUpdate()
		{
			stopwatch += Time.fixedDeltaTime;
			if (stopwatch >= interval)
			{
				// Subtracting keeps the remainder, so the average firing rate holds. At most one
				// blast fires per step; e.g. a 0.2 s interval with 0.02 s steps fires every tenth
				// step.
				stopwatch -= interval;
				blastAttack.Fire();
			}
		}
		public void OnDrawGizmos()
		{
			Gizmos.color = Color.red;
			Gizmos.DrawWireSphere(transform.position, radius);
		}
		
		public BlastAttack blastAttack;

		public float interval = 0.2f;
		public float radius = 10f;
		private float stopwatch;
	}
}

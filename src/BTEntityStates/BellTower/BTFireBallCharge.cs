/*
 * Server-side barrage state that drops one projectile 5 units above a target every fireDelay
 * seconds. OnEnter loads the prefab and collects every bullseye hurtbox within maxRange that is on
 * another team. It also collects own-team hurtboxes whose body name token contains BELL_BODY_NAME.
 * FixedUpdate fires at the targets in list order and removes each one after its shot. It returns
 * to the main state on the first tick that finds the list empty.
 */
using UnityEngine;
using UnityEngine.Networking;
using EntityStates;
using BellTowerCSharp;
using RoR2;
using RoR2.Projectile;
using System.Collections.Generic;
using PriraTix;

namespace BTEntityStates.BellTower
{
	public class BTFireBallCharge : BaseState
	{
		public override void OnEnter()
		{
			base.OnEnter();
			// The prefab is static, so the first entry loads it and later instances reuse it.
			if (!projectilePrefab)
			{
				projectilePrefab = VF2ContentPackProvider.projectileBTBallSimple;
			}

			TeamMask mask = TeamMask.all;
			mask.RemoveTeam(teamComponent.teamIndex);
			foreach (HurtBox h in HurtBox.readOnlyBullseyesList)
			{
				if (mask.HasTeam(h.teamIndex))
				{
					// Squared distances skip a square root. With maxRange 60, a hurtbox passes
					// when its squared distance is at most 3600.
					if (maxRange * maxRange >= (h.transform.position - base.transform.position).sqrMagnitude)
					{
						targets.Add(h);
					}
				} else if (h.healthComponent && h.healthComponent.body && h.healthComponent.body.baseNameToken.Contains("BELL_BODY_NAME") && maxRange * maxRange >= (h.transform.position - base.transform.position).sqrMagnitude)
				{
					targets.Add(h);
				}
			}
			if (!projectilePrefab)
            {
				this.outer.SetNextStateToMain();
            }
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			if (!NetworkServer.active)
			{
				return;
			}
			this.fireTimer -= Time.fixedDeltaTime;
			if (this.fireTimer <= 0f)
			{
				this.fireTimer = fireDelay;
				// Drops hurtboxes destroyed since OnEnter before targets[0] is read.
				targets.RemoveAll(t => !t);
				if (targets.Count > 0)
                {
					DelayedProjectileSimple.teamIndexGrab = teamComponent.teamIndex;
					FireProjectileInfo info = new FireProjectileInfo
					{
						projectilePrefab = projectilePrefab,
						position = targets[0].transform.position + new Vector3(0, 5, 0),
						rotation = Util.QuaternionSafeLookRotation(base.GetAimRay().direction),
						owner = base.characterBody.gameObject,
						damage = this.damageStat * damageCoef,
						force = damageCoef * 100,
						crit = Util.CheckRoll(this.critStat, base.characterBody.master),
						damageColorIndex = DamageColorIndex.Default
					};
					ProjectileManager.instance.FireProjectile(info);
					targets.RemoveAt(0);
                } else
                {
					this.outer.SetNextStateToMain();
				}
			}
		}

		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return InterruptPriority.PrioritySkill;
		}

		public static float maxRange = 60f;

		public static float damageCoef = 3.5f;


        public static float fireDelay = 0.3f;

		/// <summary>
		/// Starts at fireDelay, so the first shot comes 0.3 s after entry. For example, three
		/// targets are shot at 0.3, 0.6 and 0.9 s, and the state ends at 1.2 s.
		/// </summary>
		public float fireTimer =fireDelay;

		public static GameObject projectilePrefab;

		public List<HurtBox> targets = new List<HurtBox>();

	}
}

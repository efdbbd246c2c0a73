/*
 * Basic attack in which the bell tower fires projectiles on a timer. OnEnter collects the bullseye
 * hurtboxes within maxRange whose body name token contains BELL_BODY_NAME. On the server, each
 * time fireDelay runs out it drops one projectile 5 units above the next collected target, if any
 * is left. It also fires one projectile from the next muzzle in muzzleList and advances fireIndex.
 * Firing stops when the Count entry is reached, and the authority leaves the state after duration
 * divided by attack speed.
 */
using UnityEngine;
using UnityEngine.Networking;
using EntityStates;
using RoR2.Projectile;
using RoR2;
using System.Collections.Generic;
using BellTowerCSharp;
using PriraTix;

namespace BTEntityStates.BellTower
{
	public class BTFireBasic : BaseState
	{
		public override void OnEnter()
		{
			base.OnEnter();
			// The 7.5 s duration is passed with the attackspeed playback parameter.
			base.PlayAnimation("Gesture", "FireBalls", "attackspeed", 7.5f);
			if (!projectilePrefab)
			{
				projectilePrefab = VF2ContentPackProvider.projectileBTBallSimple;
			}
			TeamMask mask = TeamMask.all;
			mask.RemoveTeam(teamComponent.teamIndex);
			foreach (HurtBox h in HurtBox.readOnlyBullseyesList)
			{
				// Only the body name token is checked here, so matching bodies of any team are
				// collected.
				if (h.healthComponent && h.healthComponent.body && h.healthComponent.body.baseNameToken.Contains("BELL_BODY_NAME"))
				{
					if (maxRange * maxRange >= (h.transform.position - base.transform.position).sqrMagnitude)
					{
						targets.Add(h);
					}
				}
			}
		}

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (base.isAuthority)
            {
                // For example, at attack speed 2 the authority leaves after 2.5 s.
                if (base.fixedAge > duration / attackSpeedStat)
                {
                    outer.SetNextStateToMain();
                }
            }
            if (!NetworkServer.active)
            {
                return;
            }
            // Here fireDelay is a per-instance countdown measured with Time.deltaTime.
            fireDelay -= Time.deltaTime;
            if (fireDelay <= 0f)
            {
                targets.RemoveAll(t => !t);
                if (targets.Count > 0)
                {
                    DelayedProjectileSimple.teamIndexGrab = teamComponent.teamIndex;
                    FireProjectileInfo fireProjectileInfo = new FireProjectileInfo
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
                    ProjectileManager.instance.FireProjectile(fireProjectileInfo);
                    targets.RemoveAt(0);
                }

                // The delay is refilled after every volley and scales with attack speed, for
                // example 0.15 s at attack speed 2.
                fireDelay = fireDelayStatic / attackSpeedStat;

                string muzzleLabel = muzzleList[this.fireIndex];
                // Count is a marker, not a child name. A delay of 999999 s stops further volleys,
                // and returning before fireIndex++ keeps the index inside the array. The target
                // shot above still fires on that tick. At attack speed 1, the seven muzzle shots
                // land at 0.3 to 2.1 s and Count is reached at 2.4 s.
                if (muzzleLabel == "Count")
                {
                    fireDelay = 999999f;
                    return;
                }
                ChildLocator modelChildLocator = base.GetModelChildLocator();
                // A missing muzzle only logs an error. fireIndex still advances, so the next
                // volley tries the next muzzle.
                if (modelChildLocator.FindChild(muzzleLabel))
                {
                    DelayedProjectileSimple.teamIndexGrab = teamComponent.teamIndex;
                    FireProjectileInfo fireProjectileInfo = new FireProjectileInfo
                    {
                        projectilePrefab = projectilePrefab,
                        position = modelChildLocator.FindChild(muzzleLabel).position,
                        rotation = Util.QuaternionSafeLookRotation(base.GetAimRay().direction),
                        owner = base.characterBody.gameObject,
                        damage = this.damageStat * damageCoef,
                        force = damageCoef * 100,
                        crit = Util.CheckRoll(this.critStat, base.characterBody.master),
                        damageColorIndex = DamageColorIndex.Default
                    };
                    ProjectileManager.instance.FireProjectile(fireProjectileInfo);
                }
                else
                    Debug.LogError("[BTPlugin]: BTFireBasic - Failed to find child in ChildLocator");

                this.fireIndex++;
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }

        public float fireDelay = fireDelayStatic;

        /// <summary>
        /// Position in muzzleList of the next muzzle to fire from; starts at 0.
        /// </summary>
        public int fireIndex;

        public static GameObject projectilePrefab;

        public List<HurtBox> targets = new List<HurtBox>();

        public static float fireDelayStatic = 0.3f;
        public static float damageCoef = 4.5f;
        public static float duration = 5f;
        /// <summary>
        /// Muzzles are fired in this order, and the last entry ends the sequence.
        /// </summary>
        public static string[] muzzleList = new string[]
        {
            "MuzzleN",
            "MuzzleNW",
            "MuzzleSW",
            "MuzzleS",
            "MuzzleSE",
            "MuzzleNE",
            "MuzzleCenter",
            "Count"
        };
		public static float maxRange = 60f;

	}
}

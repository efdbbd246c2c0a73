/*
 * Makes a projectile hover and turn toward the nearest enemy bullseye for fireTimer seconds before
 * release. The code that spawns it can hand over a target, team and owner through static fields,
 * which Awake takes and clears. On release, the projectile either flies on at its stored speed
 * with gravity, or in laser mode fires one blast where a forward raycast hits and then becomes a
 * corpse.
 */
using RoR2;
using RoR2.Audio;
using RoR2.Projectile;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Networking;
using EntityStates;
using EntityStates.GolemMonster;
using BellTowerCSharp;
using PriraTix;
using VoidFuryResurrected;

namespace BellTowerCSharp
{
    public class DelayedProjectileSimple : ProjectileSimple
    {
        public float fireTimer = 3f;

        /// <summary>
        /// Awake copies teamIndexGrab only when it differs from this value, and resets it to this
        /// value after copying.
        /// </summary>
        private const TeamIndex unsetTeamIndexGrab = (TeamIndex)120;

        /// <summary>
        /// Set the Grab fields right before instantiating. Awake runs during Instantiate and clears
        /// them, so a later projectile doesn't inherit them.
        /// </summary>
        public static TeamIndex teamIndexGrab;

        public static HurtBox targetGrab;

        public static CharacterBody ownerGrab;

        private TeamIndex teamIndex;
        private CharacterBody owner;

        private HurtBox targetHurtbox;

        private bool fired;

        private float storedSpeed;

        public string releaseSound;

        public bool laserMode;

        public GameObject impactProjectile;

        public void Awake()
        {
            if (targetGrab != null)
            {
                targetHurtbox = targetGrab;
                targetGrab = null;
            }
            if (teamIndexGrab != unsetTeamIndexGrab)
            {
                teamIndex = teamIndexGrab;
                teamIndexGrab = unsetTeamIndexGrab;
            }
            if (ownerGrab != null)
            {
                owner = ownerGrab;
                ownerGrab = null;
            }

            GetComponent<Rigidbody>().useGravity = false;
            // Outside laser mode the forward speed is zeroed so the projectile holds still, and
            // storedSpeed keeps the value to restore on release.
            storedSpeed = desiredForwardSpeed;
            if(!laserMode)
                this.desiredForwardSpeed = 0f;
            base.Awake();
            if (!targetHurtbox)
            {
                LocateNearestHurtBox();
            }
        }

        public void FixedUpdate()
        {
            if (!this.fired)
            {
                // While waiting, base.FixedUpdate isn't called and the base stopwatch is held at
                // zero, so the base class starts counting only after release.
                stopwatch = 0f;
                if (!targetHurtbox)
                {
                    LocateNearestHurtBox();
                }
                if (targetHurtbox)
                {
                    transform.LookAt(targetHurtbox.transform, Vector3.up);
                }

                // With the default fireTimer of 3, release comes after about 3 s of fixed steps.
                this.fireTimer -= Time.deltaTime;
                if (this.fireTimer <= 0f)
                {
                    this.fired = true;
                    if (!laserMode)
                    {
                        this.desiredForwardSpeed = storedSpeed;
                        this.SetForwardSpeed(this.desiredForwardSpeed);
                        PointSoundManager.EmitSoundLocal(releaseSound, transform.position);
                        GetComponent<Rigidbody>().useGravity = true;
                    }
                    else
                    {
                        // The blast lands where a 1000-unit ray cast forward first hits world,
                        // default or precise-entity geometry, or 1000 units ahead if it hits
                        // nothing.
                        float range = 1000f;
                        Vector3 forward = base.transform.forward;
                        Vector3 aimOriginPoint = transform.position + forward * range;
                        RaycastHit raycastHit;
                        if (Physics.Raycast(transform.position, forward, out raycastHit, range, LayerIndex.world.mask | LayerIndex.defaultLayer.mask | LayerIndex.entityPrecise.mask))
                        {
                            aimOriginPoint = raycastHit.point;
                        }

                        // Damage is the owner's damage stat times FireLaser.damageCoefficient,
                        // with SweetSpot falloff over FireLaser.blastRadius.
                        new BlastAttack
                        {
                            attacker = base.gameObject,
                            inflictor = base.gameObject,
                            teamIndex = TeamComponent.GetObjectTeam(base.gameObject),
                            baseDamage = owner.damage * FireLaser.damageCoefficient,
                            baseForce = FireLaser.force * 0.2f,
                            position = aimOriginPoint,
                            radius = FireLaser.blastRadius,
                            falloffModel = BlastAttack.FalloffModel.SweetSpot,
                            bonusForce = FireLaser.force * forward,
                        }.Fire();

                        // After the laser shot the projectile becomes a corpse, beginning a
                        // ragdoll first when it has a RagdollController.
                        RagdollController ragdollController = base.GetComponent<RagdollController>();
                        if(ragdollController)
                        {
                            ragdollController.BeginRagdoll(Vector3.zero);
                        }
                        base.gameObject.AddComponent<Corpse>();
                    }
                }
            } else
            {
                // Once fired, each step hands the work to ProjectileSimple.
                base.FixedUpdate();
            }
        }

        /// <summary>
        /// Picks the closest bullseye hurt box on any team except its own. minimumDistance starts
        /// at 999999 and is compared with squared distances, so only hurt boxes within about 1000
        /// units qualify. If none qualify, targetHurtbox stays as it was.
        /// </summary>
        public void LocateNearestHurtBox()
        {
            TeamMask teamMask = TeamMask.all;
            teamMask.RemoveTeam(teamIndex);
            float minimumDistance = 999999f;
            foreach (HurtBox victim in HurtBox.readOnlyBullseyesList)
            {
                if (teamMask.HasTeam(victim.teamIndex) && minimumDistance > (victim.transform.position - transform.position).sqrMagnitude)
                {
                    minimumDistance = (victim.transform.position - transform.position).sqrMagnitude;
                    targetHurtbox = (victim);
                }
            }
        }

        /// <summary>
        /// Spawns impactProjectile at this projectile's position and rotation, passing on its
        /// owner, damage and crit. Force is damage * 100, so 20 damage gives 2000 force.
        /// </summary>
        public void FireImpactProjectile()
        {
            ProjectileController projectileController = base.GetComponent<ProjectileController>();
            ProjectileDamage projectileDamage = base.GetComponent<ProjectileDamage>();

            FireProjectileInfo info = new FireProjectileInfo
            {
                projectilePrefab = impactProjectile,
                position = gameObject.transform.position,
                rotation = gameObject.transform.rotation,
                owner = projectileController.owner,
                damage = projectileDamage.damage,
                force = projectileDamage.damage * 100f,
                crit = projectileDamage.crit,
                damageColorIndex = DamageColorIndex.Default,
            };
            ProjectileManager.instance.FireProjectile(info);
        }
    }
}

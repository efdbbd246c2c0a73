/*
 * A projectile that hangs in place aiming at the nearest enemy hurt box. After fireTimer seconds
 * it either launches forward under gravity or, in laser mode, blasts the point its forward ray
 * hits and falls as a ragdoll corpse. The spawner passes target, team and owner through the static
 * grab fields, which Awake consumes and resets. Until firing, FixedUpdate skips the base
 * projectile update entirely, and afterwards it only runs the base update.
 */
using UnityEngine;
using RoR2.Projectile;
using RoR2;
using RoR2.Audio;
using EntityStates.GolemMonster;

namespace BellTowerCSharp
{
    public class DelayedProjectileSimple : ProjectileSimple
    {
        /// <summary>
        /// One-shot handoff to the next projectile's Awake, which copies each set value and then
        /// clears it.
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
        /// <summary>
        /// Seconds of hold before firing, counted down with Time.deltaTime; at the default of 3 the
        /// projectile waits three seconds.
        /// </summary>
        public float fireTimer = 3f;

        public GameObject impactProjectile;

        public void Awake()
		{
            if (targetGrab != null)
            {
                targetHurtbox = targetGrab;
                targetGrab = null;
            }

            // The team is taken only when the static differs from (TeamIndex)120, and the static
            // is put back to that value after it is read.
            if (teamIndexGrab != (TeamIndex)120)
            {
                teamIndex = teamIndexGrab;
                teamIndexGrab = (TeamIndex)120;
            }

            if (ownerGrab != null)
            {
                owner = ownerGrab;
                ownerGrab = null;
            }

            GetComponent<Rigidbody>().useGravity = false;
            // The configured speed is saved before it is zeroed and before base.Awake, so firing
            // can restore it; laser mode keeps its speed unchanged.
            storedSpeed = this.desiredForwardSpeed;
            if (!laserMode)
            {
                this.desiredForwardSpeed = 0f;
            }

            base.Awake();

            // Without a handed-in target, the nearest enemy is searched for now, and again on each
            // held tick until one is found.
            if (!targetHurtbox)
            {
                LocateNearestHurtBox();
            }
        }

        public void FixedUpdate()
        {
            if (!fired)
            {
                // The inherited stopwatch is held at zero during the wait, so the hold does not
                // count toward it.
                this.stopwatch = 0f;
                if (!targetHurtbox)
                {
                    LocateNearestHurtBox();
                }

                if (targetHurtbox)
                {
                    this.transform.LookAt(targetHurtbox.transform, Vector3.up);
                }

                fireTimer -= Time.deltaTime;
                if (fireTimer <= 0f)
                {
                    fired = true;
                    if (!laserMode)
                    {
                        this.desiredForwardSpeed = storedSpeed;
                        this.SetForwardSpeed(this.desiredForwardSpeed);
                        PointSoundManager.EmitSoundLocal(releaseSound, this.transform.position);
                        GetComponent<Rigidbody>().useGravity = true;
                    } else {
                        // The ray reaches 1000 units, and with no hit the blast lands at that
                        // distance along the aim.
                        float maxDistance = 1000f;
                        Vector3 direction = this.transform.forward;
                        Vector3 endPoint = base.transform.position + direction * maxDistance;

                        RaycastHit raycastHit;
                        if (Physics.Raycast(base.transform.position, direction, out raycastHit, maxDistance, LayerIndex.world.mask | LayerIndex.defaultLayer.mask | LayerIndex.entityPrecise.mask))
                        {
                            endPoint = raycastHit.point;
                        }

                        // Damage is the handed-in owner's damage times FireLaser's coefficient;
                        // the push runs along the aim with FireLaser's force, plus a fifth of it
                        // as base force.
                        BlastAttack blastAttack = new BlastAttack
                        {
                            attacker = base.gameObject,
                            inflictor = base.gameObject,
                            teamIndex = TeamComponent.GetObjectTeam(base.gameObject),
                            baseDamage = this.owner.damage * FireLaser.damageCoefficient,
                            baseForce = FireLaser.force * 0.2f,
                            position = endPoint,
                            radius = FireLaser.blastRadius,
                            falloffModel = BlastAttack.FalloffModel.SweetSpot,
                            bonusForce = FireLaser.force * direction
                        };
                        blastAttack.Fire();

                        // After firing, the laser projectile drops as a ragdoll and becomes a
                        // corpse.
                        RagdollController ragdoll = GetComponent<RagdollController>();
                        if (ragdoll)
                        {
                            ragdoll.BeginRagdoll(Vector3.zero);
                        }
                        base.gameObject.AddComponent<Corpse>();
                    }
                }
            } else
            {
                base.FixedUpdate();
            }
        }

        public void LocateNearestHurtBox()
        {
            TeamMask teamMask = TeamMask.all;
            teamMask.RemoveTeam(teamIndex);
            // The start value is a squared distance, so only bullseyes within about 1000 units
            // count; if none is closer, targetHurtbox is left as it was.
            float minimumDistance = 999999f;

            foreach (HurtBox bullseye in HurtBox.readOnlyBullseyesList)
            {
                if (teamMask.HasTeam(bullseye.teamIndex) && minimumDistance > Vector3.SqrMagnitude(bullseye.transform.position - this.transform.position))
                {
                    minimumDistance = Vector3.SqrMagnitude(bullseye.transform.position - this.transform.position);
                    targetHurtbox = bullseye;
                }
            }
        }

        public void FireImpactProjectile()
        {
            ProjectileController projectileController = base.GetComponent<ProjectileController>();
            ProjectileDamage projectileDamage = base.GetComponent<ProjectileDamage>();
            // The follow-up shares this projectile's owner, damage and crit, and its force is 100
            // times the damage: 20 damage pushes with 2000.
            FireProjectileInfo fireProjectileInfo = new FireProjectileInfo
            {
                projectilePrefab = impactProjectile,
                position = base.gameObject.transform.position,
                rotation = base.gameObject.transform.rotation,
                owner = projectileController.owner,
                damage = projectileDamage.damage,
                force = projectileDamage.damage * 100f,
                crit = projectileDamage.crit,
                damageColorIndex = DamageColorIndex.Default
            };
            ProjectileManager.instance.FireProjectile(fireProjectileInfo);
        }
    }
}

/*
 * Fires one projectile from each cannon muzzle along the aim ray and returns to the main state
 * after 2 seconds divided by attack speed. On entry it takes the projectile from
 * VF2ContentPackProvider and borrows the muzzle flash from a fresh FireCannons state out of the
 * catalog. It flashes both muzzles on every peer and plays the fire animation. Only the authority
 * fires the projectiles.
 */
using EntityStates;
using BribeVel;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace VF2PortEntityStates.SanctumWisp
{
    public class SanctumWispFireCannons : EntityStates.BaseState
    {
        [SerializeField]
        public GameObject projectilePrefab;

        [SerializeField]
        public GameObject effectPrefab;

        [SerializeField]
        public float damageCoefficient = 3f;

        [SerializeField]
        public float force = 20f;

        private float duration;

        public static float baseDuration = 2f;

        public override void OnEnter()
        {
            // The FireCannons instance is only read for its effectPrefab field and is not entered.
            EntityStates.ArchWispMonster.FireCannons fireCannons = EntityStateCatalog.InstantiateState(typeof(EntityStates.ArchWispMonster.FireCannons)) as EntityStates.ArchWispMonster.FireCannons;
            projectilePrefab = VF2ContentPackProvider.SanctumWispProjectile;
            effectPrefab = fireCannons.effectPrefab;
            base.OnEnter();
            Ray aimRay = GetAimRay();
            // Attack speed 2 gives 2 / 2 = 1 s before returning to main.
            duration = 2f / base.characterBody.attackSpeed;
            if (effectPrefab)
            {
                // transmit is false because every peer runs OnEnter and shows its own flash.
                EffectManager.SimpleMuzzleFlash(effectPrefab, base.gameObject, "MuzzleLeft", transmit: false);
                EffectManager.SimpleMuzzleFlash(effectPrefab, base.gameObject, "MuzzleRight", transmit: false);
            }
            PlayAnimation("Body", "FireCannons", "FireCannons.playbackRate", duration);
            // Projectiles are fired only on the authority, so each shot is created once.
            if (base.isAuthority && base.modelLocator && base.modelLocator.modelTransform)
            {
                ChildLocator childLocator = base.modelLocator.modelTransform.GetComponent<ChildLocator>();
                if (childLocator)
                {
                    int childIndexLeft = childLocator.FindChildIndex("MuzzleLeft");
                    int childIndexRight = childLocator.FindChildIndex("MuzzleRight");
                    Transform muzzleLeft = childLocator.FindChild(childIndexLeft);
                    Transform muzzleRight = childLocator.FindChild(childIndexRight);
                    if (muzzleLeft)
                    {
                        // Both shots follow the aim direction rather than the muzzle's facing, and
                        // each rolls crit separately.
                        ProjectileManager.instance.FireProjectile(projectilePrefab, muzzleLeft.position, Util.QuaternionSafeLookRotation(aimRay.direction), base.gameObject, damageStat * damageCoefficient, force, Util.CheckRoll(critStat, base.characterBody.master));
                    }
                    if (muzzleRight)
                    {
                        ProjectileManager.instance.FireProjectile(projectilePrefab, muzzleRight.position, Util.QuaternionSafeLookRotation(aimRay.direction), base.gameObject, damageStat * damageCoefficient, force, Util.CheckRoll(critStat, base.characterBody.master));
                    }
                }
            }
        }

        public override void OnExit()
        {
            base.OnExit();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (base.fixedAge >= duration && base.isAuthority)
            {
                outer.SetNextStateToMain();
                return;
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}

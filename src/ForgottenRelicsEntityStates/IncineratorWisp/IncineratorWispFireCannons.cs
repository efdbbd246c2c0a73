/*
 * Firing step of the incinerator wisp's twin cannons. OnEnter takes the muzzle flash effect from a
 * catalog instance of the arch wisp FireCannons state and the projectile from the content pack. It
 * flashes both muzzles, and the authority fires one projectile from each muzzle it finds, along
 * the aim ray. The authority returns to the main state after 2 divided by attack speed seconds.
 */
using EntityStates;
using RoR2;
using R2API;
using UnityEngine;

using RoR2.Projectile;
using PriraTix;

namespace ForgottenRelicsEntityStates.IncineratorWisp
{
    public class IncineratorWispFireCannons : BaseState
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
            // Both prefab fields are overwritten on every entry, before base.OnEnter, whatever
            // they held before. The catalog instance is read only for its effectPrefab.
            EntityStates.ArchWispMonster.FireCannons originalState = EntityStateCatalog.InstantiateState(typeof(EntityStates.ArchWispMonster.FireCannons)) as EntityStates.ArchWispMonster.FireCannons;
            projectilePrefab = PriraTix.VF2ContentPackProvider.SanctumWispProjectile;
            effectPrefab = originalState.effectPrefab;


            base.OnEnter();
            Ray aimRay = base.GetAimRay();
            // Uses a fixed 2 s base, for example 1 s at attack speed 2.
            this.duration = 2f / base.characterBody.attackSpeed;
            if (effectPrefab)
            {
                EffectManager.SimpleMuzzleFlash(effectPrefab, base.gameObject, "MuzzleLeft", false);
                EffectManager.SimpleMuzzleFlash(effectPrefab, base.gameObject, "MuzzleRight", false);
            }
            base.PlayAnimation("Body", "FireCannons", "FireCannons.playbackRate", this.duration);
            if (base.isAuthority && base.modelLocator && base.modelLocator.modelTransform)
            {
                ChildLocator childLocator = base.modelLocator.modelTransform.GetComponent<ChildLocator>();
                if (childLocator)
                {
                    // Each muzzle is checked on its own, so one cannon still fires if the other
                    // child is missing.
                    int childIndexLeft = childLocator.FindChildIndex("MuzzleLeft");
                    int childIndexRight = childLocator.FindChildIndex("MuzzleRight");
                    Transform muzzleLeft = childLocator.FindChild(childIndexLeft);
                    Transform muzzleRight = childLocator.FindChild(childIndexRight);
                    if (muzzleLeft)
                    {
                        // Crit is rolled separately for each projectile, so one can crit without
                        // the other. With the defaults, damage is damageStat × 3 (for example 36
                        // at 12 damage) and force is 20.
                        ProjectileManager.instance.FireProjectile(this.projectilePrefab, muzzleLeft.position, Util.QuaternionSafeLookRotation(aimRay.direction), base.gameObject, this.damageStat * this.damageCoefficient, this.force, Util.CheckRoll(this.critStat, base.characterBody.master), DamageColorIndex.Default, null, -1f, null);
                    }
                    if (muzzleRight)
                    {        
                        ProjectileManager.instance.FireProjectile(this.projectilePrefab, muzzleRight.position, Util.QuaternionSafeLookRotation(aimRay.direction), base.gameObject, this.damageStat * this.damageCoefficient, this.force, Util.CheckRoll(this.critStat, base.characterBody.master), DamageColorIndex.Default, null, -1f, null);   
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
            if (base.fixedAge >= this.duration && base.isAuthority)
            {
                this.outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}

/*
 * Firing step of the incinerator wisp's inferno. Like the cannon fire state, it borrows the arch
 * wisp muzzle flash and uses the content pack projectile. It flashes and fires from MuzzleMain
 * only, and the authority sends one projectile along the aim ray. The authority returns to the
 * main state after 2 divided by attack speed seconds.
 */
using EntityStates;
using RoR2;
using R2API;
using UnityEngine;

using RoR2.Projectile;
using PriraTix;
namespace ForgottenRelicsEntityStates.IncineratorWisp
{
    public class IncineratorWispFireInferno : BaseState
    {
        [SerializeField]
        public GameObject projectilePrefab;
        [SerializeField]
        public float damageCoefficient = 3f;
        [SerializeField]
        public float force = 20f;
        [SerializeField]
        public GameObject effectPrefab;
        private float duration;

        public static float baseDuration = 1f;

        public override void OnEnter()
        {
            EntityStates.ArchWispMonster.FireCannons originalState = EntityStateCatalog.InstantiateState(typeof(EntityStates.ArchWispMonster.FireCannons)) as EntityStates.ArchWispMonster.FireCannons;
            projectilePrefab = PriraTix.VF2ContentPackProvider.SanctumWispProjectile;
            effectPrefab = originalState.effectPrefab;
            base.OnEnter();
            Ray aimRay = base.GetAimRay();
            // Uses a fixed 2 s base, as in the cannon fire state, for example 1.6 s at attack
            // speed 1.25.
            this.duration = 2f / base.characterBody.attackSpeed;
            if (effectPrefab)
            {
                EffectManager.SimpleMuzzleFlash(effectPrefab, base.gameObject, "MuzzleMain", false);
            }
            base.PlayAnimation("Body", "FireCannons", "FireCannons.playbackRate", this.duration);
            if (base.isAuthority && base.modelLocator && base.modelLocator.modelTransform)
            {
                ChildLocator childLocator = base.modelLocator.modelTransform.GetComponent<ChildLocator>();
                if (childLocator)
                {
                    // If MuzzleMain is missing nothing is fired, but the state still runs its full
                    // duration.
                    int childIndex = childLocator.FindChildIndex("MuzzleMain");
                    Transform muzzleMain = childLocator.FindChild(childIndex);
                    if (muzzleMain)
                    {
                        // With the defaults, damage is damageStat × 3 (for example 45 at 15
                        // damage) and force is 20. Crit is rolled from critStat.
                        ProjectileManager.instance.FireProjectile(this.projectilePrefab, muzzleMain.position, Util.QuaternionSafeLookRotation(aimRay.direction), base.gameObject, this.damageStat * this.damageCoefficient, this.force, Util.CheckRoll(this.critStat, base.characterBody.master), DamageColorIndex.Default, null, -1f, null);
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

/*
 * Charge step of the frost wisp's pillar attack. It plays the charge sound and the FireReady
 * animation for baseDuration divided by attack speed, for example 1 s at attack speed 1.5.
 * FireProjectile then places the pillar and hands over to FrostPillarRecover.
 */
using UnityEngine;
using EntityStates;
using RoR2.Projectile;
using RoR2;
using PriraTix;

namespace ForgottenRelicsEntityStates.FrostWisp
{
    public class FrostPillarCharge : BaseState
    {
        public float duration;


        public static float damageCoefficient = 2f;
		public static float baseDuration = 1.5f;

        public override void OnEnter()
        {
            base.OnEnter();
            Util.PlaySound("Play_mage_m2_iceSpear_charge", base.gameObject);
            duration = baseDuration / attackSpeedStat;

			base.PlayAnimation("Gesture, Additive", "FireReady", "FireReady.playbackRate", this.attackSpeedStat);
		}

        public override void FixedUpdate()
        {

            base.FixedUpdate();
            if (base.fixedAge >= duration)
            {
                FireProjectile();
            }
        }


        public override void OnExit()
        {
            base.OnExit();
        }

        private void FireProjectile()
        {
            if (base.isAuthority)
            {
                Transform muzzle = base.GetModelChildLocator().FindChild("Muzzle");
                RaycastHit raycastHit = default(RaycastHit);
                // The authority casts the aim ray up to 2000 units against world geometry. The
                // pillar spawns 1 unit above the hit point, facing along the surface normal, with
                // no force. If nothing is hit, no pillar spawns, but the sound, the state change
                // and the Idle animation below still run.
                if (Physics.Raycast(base.GetAimRay(), out raycastHit, 2000f, LayerIndex.world.mask))
                {

                    ProjectileManager.instance.FireProjectile(VF2ContentPackProvider.frostBlastProjectile, raycastHit.point + Vector3.up, Util.QuaternionSafeLookRotation(raycastHit.normal), base.gameObject, this.damageStat * FrostPillarCharge.damageCoefficient, 0f, Util.CheckRoll(this.critStat, base.characterBody.master), DamageColorIndex.Default, null, -1f, null);
                }
            }

            Util.PlaySound("Play_mage_shift_wall_build", base.gameObject);
            outer.SetNextState(new FrostPillarRecover());
            base.PlayAnimation("Body", "Idle");
        }
    }
}

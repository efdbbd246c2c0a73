/*
 * Charge step of an attack. It plays a charge sound and animation and waits baseDuration divided
 * by attack speed. Then, on the authority, it casts a ray from the model's Muzzle child against
 * world geometry and fires a projectile at the hit point. Whether or not the ray hit, it plays a
 * build sound, moves to FrostPillarRecover and plays the idle body animation.
 */
using EntityStates;
using BribeVel;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace VF2PortEntityStates.FrostWisp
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
            // Higher attack speed shortens the wait: 1.5 / 2 = 0.75 s.
            duration = baseDuration / attackSpeedStat;
            PlayAnimation("Gesture, Additive", "FireReady", "FireReady.playbackRate", attackSpeedStat);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (base.fixedAge >= duration)
            {
                if (base.isAuthority)
                {
                    RaycastHit hitInfo = default(RaycastHit);
                    // The ray follows the muzzle's up axis for up to 2000 units and hits only the
                    // world layer. If nothing is hit, no projectile is fired.
                    if (Physics.Raycast(GetModelChildLocator().FindChild("Muzzle").position, GetModelChildLocator().FindChild("Muzzle").up, out hitInfo, 2000f, LayerIndex.world.mask))
                    {
                        // The projectile spawns one unit above the hit point, facing along the
                        // surface normal. It deals damageStat × 2 with zero force and rolls crit
                        // from critStat.
                        ProjectileManager.instance.FireProjectile(VF2ContentPackProvider.frostBlastProjectile,hitInfo.point + Vector3.up, Util.QuaternionSafeLookRotation(hitInfo.normal), base.gameObject, damageStat * FrostPillarCharge.damageCoefficient, 0f, Util.CheckRoll(critStat, base.characterBody.master));
                    }
                }
                Util.PlaySound("Play_mage_shift_wall_build", base.gameObject);
                outer.SetNextState(new FrostPillarRecover());
                PlayAnimation("Body", "Idle");
            }
        }
    }
}

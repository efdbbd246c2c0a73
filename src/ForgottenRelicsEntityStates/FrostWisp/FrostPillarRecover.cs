/*
 * Recovery step after the frost pillar. It shows the muzzle flash at Muzzle and plays the recoil
 * animation, then returns to the main state after baseDuration divided by attack speed, for
 * example 0.75 s at attack speed 2.
 */
using EntityStates;
using RoR2.Projectile;
using RoR2;
using PriraTix;

namespace ForgottenRelicsEntityStates.FrostWisp
{
    public class FrostPillarRecover : BaseState
    {
        public float duration;

        public static float baseDuration = 1.5f;

        public override void OnEnter()
        {
            base.OnEnter();
            this.duration = FrostPillarRecover.baseDuration / this.attackSpeedStat;
            EffectManager.SimpleMuzzleFlash(VF2ContentPackProvider.frostWispMuzzleflash, base.gameObject, "Muzzle", false);


            base.PlayAnimation("Gesture, Additive", "FireRecoil", "FireRecoil.playbackRate", this.attackSpeedStat);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (base.fixedAge >= this.duration)
            {
                this.outer.SetNextStateToMain();
            }
        }
    }
}

/*
 * Recovery after the pillar charge. Plays the recoil animation at attack speed and returns to the
 * main state after baseDuration divided by attack speed: 1.5 / 1.5 = 1 s.
 */
using EntityStates;
using RoR2;
using UnityEngine;

namespace VF2PortEntityStates.FrostWisp
{
    public class FrostPillarRecover : BaseState
    {
        public float duration;
        public static float baseDuration = 1.5f;
        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / attackSpeedStat;
            PlayAnimation("Gesture, Additive", "FireRecoil", "FireRecoil.playbackRate", attackSpeedStat);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (base.fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }
    }
}

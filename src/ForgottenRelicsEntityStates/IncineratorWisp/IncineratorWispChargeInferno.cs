/*
 * Charge step of the incinerator wisp's single inferno shot. It plays the attack sound, the
 * ChargeCannons animation and the MuzzleMain particles, and holds the aim for baseDuration divided
 * by attack speed, for example 2.5 s at attack speed 2. The authority then moves on to
 * IncineratorWispFireInferno. Unlike the cannon charge, it grants no barrier and has no stun exit.
 * OnExit stops the sound if the state ends early, returns to Idle and stops emission.
 */
using EntityStates;
using RoR2;
using EntityStates.GreaterWispMonster;

using UnityEngine;

namespace ForgottenRelicsEntityStates.IncineratorWisp
{
    public class IncineratorWispChargeInferno : BaseState
    {
        [SerializeField]
        public float baseDuration = 5f;
        [SerializeField]
        public string attackString = "Play_greater_wisp_attack";

        public float duration = 5f;
        private const float soundDuration = 5f;
        
        private uint soundID;

        public override void OnEnter()
        {
            base.OnEnter();
            // The sound rate uses 2 / baseDuration: 0.4 at attack speed 1 and 0.8 at attack speed
            // 2.
            this.soundID = Util.PlayAttackSpeedSound(attackString, base.gameObject, base.characterBody.attackSpeed * (2f / baseDuration));
            this.duration = baseDuration / base.characterBody.attackSpeed;
            Transform modelTransform = base.GetModelTransform();
            Animator modelAnimator = base.GetModelAnimator();


            base.PlayAnimation("Body", "ChargeCannons", "ChargeCannons.playbackRate", this.duration);
            
            if (modelTransform)
            {
                ChildLocator childLocator = modelTransform.GetComponent<ChildLocator>();
                if (childLocator)
                {
                    Transform muzzleMain = childLocator.FindChild("MuzzleMain");
                    if (muzzleMain)
                    {
                        muzzleMain.GetComponent<ParticleSystem>().Play();
                    }
                }
            }
            if (base.characterBody)
            {
                base.characterBody.SetAimTimer(this.duration);
            }
        }

        public override void OnExit()
        {
            // The sound is stopped only when another state replaces this one more than 0.1 s
            // before the charge completes.
            if (base.fixedAge < this.duration - 0.1f)
            {
                AkSoundEngine.StopPlayingID(this.soundID);
            }
            base.PlayAnimation("Body", "Idle");
            base.OnExit();
            Transform modelTransform = base.GetModelTransform();
            if (modelTransform)
            {
                ChildLocator childLocator = modelTransform.GetComponent<ChildLocator>();
                if (childLocator)
                {
                    Transform muzzleMain = childLocator.FindChild("MuzzleMain");
                    if (muzzleMain)
                    {
                        muzzleMain.GetComponent<ParticleSystem>().Stop(false, ParticleSystemStopBehavior.StopEmitting);

                    }
                }
            }
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (base.fixedAge >= this.duration)
            {
                if (base.isAuthority)
                {
                    this.outer.SetNextState(new IncineratorWispFireInferno());

                }
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}

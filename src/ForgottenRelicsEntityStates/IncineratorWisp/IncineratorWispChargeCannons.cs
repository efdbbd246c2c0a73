/*
 * Charge step of the incinerator wisp's twin cannon attack. On entry the authority gains a barrier
 * worth half its full combined health. The attack sound, ChargeCannons animation, muzzle particles
 * and aim timer all run for baseDuration divided by attack speed. If the barrier runs out first,
 * the wisp is stunned; otherwise the authority moves on to IncineratorWispFireCannons. OnExit cuts
 * the sound short when the state ends early, returns the body to Idle and stops the muzzle
 * particles from emitting.
 */
using EntityStates;
using RoR2;
using EntityStates.GreaterWispMonster;

using UnityEngine;

namespace ForgottenRelicsEntityStates.IncineratorWisp
{
    public class IncineratorWispChargeCannons : BaseState
    {
        [SerializeField]
        public float baseDuration = 2f;
        [SerializeField]
        public string attackString = "Play_greater_wisp_attack";
        private const float soundDuration = 2f;

        public float duration = 2f;

        private uint soundID;

        public override void OnEnter()
        {
            base.OnEnter();

            if (base.isAuthority)
            {
                // For example, with 1000 full combined health the barrier is 500.
                base.healthComponent.AddBarrierAuthority(base.healthComponent.fullCombinedHealth/2);

            }

            // The sound rate is attackSpeed × soundDuration / baseDuration, which is attackSpeed ×
            // 1 with the defaults. This makes the 2 s sound span the charge, which lasts 2 /
            // attackSpeed, for example 1 s at attack speed 2.
            this.soundID = Util.PlayAttackSpeedSound(attackString, base.gameObject, base.characterBody.attackSpeed * (soundDuration / baseDuration));
            this.duration = baseDuration / base.characterBody.attackSpeed;
            Transform modelTransform = base.GetModelTransform();
            Animator modelAnimator = base.GetModelAnimator();



            base.PlayAnimation("Body", "ChargeCannons", "ChargeCannons.playbackRate", this.duration);
            if (modelTransform)
            {
                ChildLocator childLocator = modelTransform.GetComponent<ChildLocator>();
                if (childLocator)
                {
                    Transform muzzleLeft = childLocator.FindChild("MuzzleLeft");
                    if (muzzleLeft)
                    {
                        muzzleLeft.GetComponent<ParticleSystem>().Play();
                    }
                    Transform muzzleRight = childLocator.FindChild("MuzzleRight");
                    if (muzzleRight)
                    {
                        muzzleRight.GetComponent<ParticleSystem>().Play();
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
            // The sound is stopped only if the state ends more than 0.1 s before its full
            // duration, for example through the stun. Near the end it is left to finish.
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
                    Transform muzzleLeft = childLocator.FindChild("MuzzleLeft");
                    if (muzzleLeft)
                    {
                        // StopEmitting lets particles already in flight fade out instead of
                        // clearing them.
                        muzzleLeft.GetComponent<ParticleSystem>().Stop(false, ParticleSystemStopBehavior.StopEmitting);
                    }
                    Transform muzzleRight = childLocator.FindChild("MuzzleRight");
                    if (muzzleRight)
                    {
                        muzzleRight.GetComponent<ParticleSystem>().Stop(false, ParticleSystemStopBehavior.StopEmitting);
                    }
                }
            }
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Only the authority, which granted the barrier, checks it. Breaking the barrier
            // mid-charge interrupts the attack with a 3 second stun.
            if (base.isAuthority && base.healthComponent.barrier <= 0f)
            {
                // The state change is requested without returning, so the duration check below
                // still runs on the same tick.
                this.outer.SetNextState(new StunState
                {
                    duration = 3f
                });
            }
            if (base.fixedAge >= this.duration)
            {
                if (base.isAuthority)
                {
                    this.outer.SetNextState(new IncineratorWispFireCannons());

                }
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}

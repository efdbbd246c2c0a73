/*
 * Charge step before SanctumWispFireCannons. It starts an attack sound tied to attack speed, plays
 * the charge animation and both muzzle particle systems, and holds the aim for the charge time.
 * Once that time has passed, the authority moves to SanctumWispFireCannons. On exit it stops the
 * muzzle particles and returns the body to idle. It also cuts the sound if the state ended early.
 */
using UnityEngine;
using UnityEngine.Networking;
using EntityStates;
using EntityStates.ArchWispMonster;
using EntityStates.GreaterWispMonster;
using RoR2;
using RoR2.Projectile;
using VF2PortEntityStates.SanctumWisp;
using BribeVel;

namespace VF2PortEntityStates.SanctumWisp
{
    public class SanctumWispChargeCannons : BaseState
    {
        [SerializeField]
        public float baseDuration = 2f;

        [SerializeField]
        public string attackString = "Play_greater_wisp_attack";

        public float duration = 2f;
        private const float soundDuration = 2f;
        private uint soundID;

        public override void OnEnter()
        {
            base.OnEnter();
            // The value passed is attack speed × soundDuration / baseDuration: 1.5 × 2 / 2 = 1.5,
            // matching a charge of 2 / 1.5 ≈ 1.33 s.
            soundID = Util.PlayAttackSpeedSound(attackString, gameObject, base.characterBody.attackSpeed * (soundDuration / baseDuration));
            duration = baseDuration / base.characterBody.attackSpeed;
            Transform modelTransform = GetModelTransform();
            GetModelAnimator();
            // The charge animation is fitted to the charge duration computed above.
            PlayAnimation("Body", "ChargeCannons", "ChargeCannons.playbackRate", duration);
            if (modelTransform)
            {
                ChildLocator childLocator = modelTransform.GetComponent<ChildLocator>();
                if (childLocator)
                {
                    Transform muzzleLeft = childLocator.FindChild("MuzzleLeft");
                    Transform muzzleRight = childLocator.FindChild("MuzzleRight");
                    if (muzzleLeft)
                    {
                        muzzleLeft.GetComponent<ParticleSystem>().Play();
                    }
                    if (muzzleRight)
                    {
                        muzzleRight.GetComponent<ParticleSystem>().Play();
                    }
                }
            }
            if (characterBody)
            {
                // Keeps the body aiming for the whole charge.
                characterBody.SetAimTimer(duration);
            }
        }

        public override void OnExit()
        {
            // A state that ends more than 0.1 s before its charge time has been cut short, so its
            // sound is stopped. An exit at full time lets the sound finish.
            if (base.fixedAge < duration - 0.1f)
            {
                AkSoundEngine.StopPlayingID(soundID);
            }
            PlayAnimation("Body", "Idle");
            base.OnExit();
            Transform modelTransform = GetModelTransform();
            if (modelTransform)
            {
                ChildLocator childLocator = modelTransform.GetComponent<ChildLocator>();
                if (childLocator)
                {
                    Transform muzzleLeft = childLocator.FindChild("MuzzleLeft");
                    Transform muzzleRight = childLocator.FindChild("MuzzleRight");
                    if (muzzleLeft)
                    {
                        // StopEmitting lets particles already emitted play out instead of removing
                        // them at once.
                        muzzleLeft.GetComponent<ParticleSystem>().Stop(withChildren: false, ParticleSystemStopBehavior.StopEmitting);
                    }
                    if (muzzleRight)
                    {
                        muzzleRight.GetComponent<ParticleSystem>().Stop(withChildren: false, ParticleSystemStopBehavior.StopEmitting);
                    }
                }
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // The move to the fire state is made only where this state has authority.
            if (base.fixedAge >= duration && base.isAuthority)
            {
                outer.SetNextState(new SanctumWispFireCannons());
                return;
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // An interrupt at Skill priority or higher can end the charge early; OnExit then stops
            // the sound.
            return InterruptPriority.Skill;
        }
    }
}

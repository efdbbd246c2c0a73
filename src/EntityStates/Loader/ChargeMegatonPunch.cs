/*
 * Charges the Loader's megaton punch while the skill key is held, then hands the charge it reached
 * to SwingMegatonPunch. OnEnter scales the charge time by attack speed and starts a looping sound.
 * Each FixedUpdate turns elapsed time into a 0–1 charge that drives that sound and the spread
 * bloom. Once the charge passes the BaseChargeFist threshold, the same step adds the charge VFX,
 * crosshair override, intro animation and walk-speed change. On authority, releasing the key moves
 * the state machine to the swing, and OnExit removes what the threshold step created and restores
 * walk speed.
 */
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates.Loader
{
    public class ChargeMegatonPunch : BaseSkillState
    {
        [SerializeField]
        public float baseChargeDuration = 2.5f;

        private CrosshairUtils.OverrideRequest crosshairOverrideRequest;

        public float chargeDuration { get; set; }

        public float charge { get; set; }

        private Transform chargeVfxInstanceTransform;

        private uint soundID;

        public static float walkSpeedCoefficient = 1.15f;

        public override void OnEnter()
        {
            base.OnEnter();

            // Faster attack speed shortens the charge: at attackSpeedStat 1.25 the 2.5 s base
            // becomes 2 s.
            chargeDuration = baseChargeDuration / attackSpeedStat;

            RoR2.Util.PlaySound(BaseChargeFist.enterSFXString, base.gameObject);
            // The playing ID is kept so FixedUpdate can feed the charge amount into this loop's
            // RTPC.
            soundID = RoR2.Util.PlaySound(BaseChargeFist.startChargeLoopSFXString, base.gameObject);
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }

        public override void OnExit()
        {
            // The gesture reset and crosshair disposal sit inside this check, so they only run if
            // the charge passed the VFX threshold.
            if (chargeVfxInstanceTransform)
            {
                Destroy(chargeVfxInstanceTransform.gameObject);
                base.PlayAnimation("Gesture, Additive", "Empty");
                base.PlayAnimation("Gesture, Override", "Empty");
                crosshairOverrideRequest?.Dispose();
                chargeVfxInstanceTransform = null;
            }

            // Reset on every exit, since FixedUpdate raises the coefficient once the VFX exists.
            characterMotor.walkSpeedPenaltyCoefficient = 1f;
            RoR2.Util.PlaySound(BaseChargeFist.endChargeLoopSFXString, base.gameObject);
            base.OnExit();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // With chargeDuration 2 s, a fixedAge of 1 s gives charge 0.5 and an RTPC value of 50;
            // from 2 s on the charge stays at 1.
            charge = Mathf.Clamp01(base.fixedAge / chargeDuration);
            AkSoundEngine.SetRTPCValueByPlayingID("loaderShift_chargeAmount", charge * 100f, soundID);
            base.characterBody.SetSpreadBloom(charge);
            // Refreshed every tick so the body keeps aiming for the whole charge.
            base.characterBody.SetAimTimer(3f);
            // A missing VFX instance is what marks the threshold as not yet crossed.
            if (!chargeVfxInstanceTransform && charge >= BaseChargeFist.minChargeForChargedAttack && BaseChargeFist.chargeVfxPrefab)
            {
                if (BaseChargeFist.crosshairOverridePrefab && crosshairOverrideRequest == null)
                {
                    crosshairOverrideRequest = CrosshairUtils.RequestOverrideForBody(base.characterBody, BaseChargeFist.crosshairOverridePrefab, CrosshairUtils.OverridePriority.Skill);
                }

                Transform chargeVfxParent = FindModelChild(BaseChargeFist.chargeVfxChildLocatorName);
                if (chargeVfxParent)
                {
                    chargeVfxInstanceTransform = UnityEngine.Object.Instantiate(BaseChargeFist.chargeVfxPrefab, chargeVfxParent).transform;
                    ScaleParticleSystemDuration scaleParticleSystemDuration = chargeVfxInstanceTransform.GetComponent<ScaleParticleSystemDuration>();
                    if (scaleParticleSystemDuration)
                    {
                        // Sizes the particle effect to the time left between reaching the
                        // threshold and full charge.
                        scaleParticleSystemDuration.newDuration = (1f - BaseChargeFist.minChargeForChargedAttack) * chargeDuration;
                    }
                }
                PlayCrossfade("Gesture, Additive", "ChargePunchIntro", "ChargePunchIntro.playbackRate", chargeDuration, 0.1f);
                PlayCrossfade("Gesture, Override", "ChargePunchIntro", "ChargePunchIntro.playbackRate", chargeDuration, 0.1f);
            }

            if (chargeVfxInstanceTransform)
            {
                characterMotor.walkSpeedPenaltyCoefficient = walkSpeedCoefficient;
            }
            
            // Only the owning client reads input and decides when to leave the state.
            if (base.isAuthority)
            {
                AuthorityFixedUpdate();
            }
        }

        public override void Update()
        {
            base.Update();
            Mathf.Clamp01(base.age / chargeDuration);
        }

        private void AuthorityFixedUpdate()
        {
            if (!ShouldKeepChargingAuthority())
            {
                outer.SetNextState(GetNextStateAuthority());
            }
        }

        protected virtual bool ShouldKeepChargingAuthority()
        {
            return IsKeyDownAuthority();
        }

        /// <summary>
        /// Carries the reached charge so the swing can scale its knockback.
        /// </summary>
        protected virtual EntityState GetNextStateAuthority()
        {
            return new SwingMegatonPunch
            {
                charge = charge
            };
        }
    }
}

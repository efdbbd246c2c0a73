// Stand-in for the game (EntityStates.BasicMeleeAttack and the Loader's fist states): a melee
// swing that fires an OverlapAttack from the named hit box group every fixed step of its
// duration (the game fires while the animation's hit box is active; there is no animation here),
// pausing the mover briefly on a hit. The Loader's charge/swing values are the game's state
// configuration: the stand-in's numbers are given below, its prefabs and sounds are null unless a
// stand-in asset is loaded. Not the game (see README).
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace EntityStates
{
    public class BasicMeleeAttack : BaseState
    {
        [SerializeField] public float baseDuration = 0.5f;
        [SerializeField] public float damageCoefficient = 1f;
        [SerializeField] public string hitBoxGroupName;
        [SerializeField] public GameObject hitEffectPrefab;
        [SerializeField] public float procCoefficient = 1f;
        [SerializeField] public float pushAwayForce;
        [SerializeField] public Vector3 forceVector;
        [SerializeField] public float hitPauseDuration = 0.05f;
        [SerializeField] public string beginStateSoundString;

        protected float duration;
        protected HitBoxGroup hitBoxGroup;
        protected OverlapAttack overlapAttack;
        protected readonly List<HurtBox> hitResults = new List<HurtBox>();
        protected bool authorityInHitPause { get; private set; }
        float hitPauseTimer;
        Vector3 storedVelocity;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = CalcDuration();
            hitBoxGroup = string.IsNullOrEmpty(hitBoxGroupName) ? null : FindHitBoxGroup(hitBoxGroupName);
            Util.PlaySound(beginStateSoundString, gameObject);
            PlayAnimation();
            if (isAuthority)
            {
                overlapAttack = new OverlapAttack
                {
                    attacker = gameObject,
                    inflictor = gameObject,
                    teamIndex = teamComponent ? teamComponent.teamIndex : TeamIndex.None,
                    damage = damageCoefficient * damageStat,
                    isCrit = RollCrit(),
                    procCoefficient = procCoefficient,
                    hitEffectPrefab = hitEffectPrefab,
                    forceVector = forceVector,
                    pushAwayForce = pushAwayForce,
                    hitBoxGroup = hitBoxGroup,
                };
            }
        }

        /// <summary>The swing's length: baseDuration, shorter with attack speed.</summary>
        public virtual float CalcDuration() => baseDuration / attackSpeedStat;

        /// <summary>Starts the swing's animation (none by default).</summary>
        public virtual void PlayAnimation() { }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority) AuthorityFixedUpdate();
        }

        /// <summary>Counts down a hit pause, else fires the attack; ends the state after its duration.</summary>
        public virtual void AuthorityFixedUpdate()
        {
            if (authorityInHitPause)
            {
                hitPauseTimer -= Time.fixedDeltaTime;
                if (hitPauseTimer <= 0f) AuthorityExitHitPause();
                return;
            }
            if (overlapAttack != null)
            {
                AuthorityModifyOverlapAttack(overlapAttack);
                hitResults.Clear();
                if (overlapAttack.Fire(hitResults)) AuthorityOnHit();
            }
            if (fixedAge >= duration) outer.SetNextStateToMain();
        }

        /// <summary>Changes the attack before each time it fires.</summary>
        public virtual void AuthorityModifyOverlapAttack(OverlapAttack overlapAttack) { }

        /// <summary>The attack hit something this step.</summary>
        public virtual void OnMeleeHitAuthority() { }

        void AuthorityOnHit()
        {
            OnMeleeHitAuthority();
            if (hitPauseDuration <= 0f) return;
            authorityInHitPause = true;
            hitPauseTimer = hitPauseDuration;
            if (characterMotor)
            {
                storedVelocity = characterMotor.velocity;
                characterMotor.velocity = Vector3.zero;
            }
        }

        void AuthorityExitHitPause()
        {
            authorityInHitPause = false;
            if (characterMotor) characterMotor.velocity = storedVelocity;
        }

        public override void OnExit()
        {
            if (authorityInHitPause) AuthorityExitHitPause();
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;
    }
}

namespace EntityStates.Loader
{
    /// <summary>The Loader's punches; they hit with the model's "Punch" hit box group.</summary>
    public class LoaderMeleeAttack : BasicMeleeAttack
    {
        public LoaderMeleeAttack() { hitBoxGroupName = "Punch"; }
    }

    /// <summary>The Loader's charged punch: extra damage per unit of speed at launch.</summary>
    public class BaseSwingChargedFist : LoaderMeleeAttack
    {
        public static float velocityDamageCoefficient = 0.3f;
    }

    /// <summary>The Loader's charge-up: its sounds, charge effect and the charge a charged attack needs.</summary>
    public class BaseChargeFist : BaseSkillState
    {
        public static string enterSFXString;
        public static string startChargeLoopSFXString;
        public static string endChargeLoopSFXString;
        public static float minChargeForChargedAttack = 0.2f;
        public static GameObject chargeVfxPrefab;
        public static string chargeVfxChildLocatorName;
        public static GameObject crosshairOverridePrefab;
    }
}

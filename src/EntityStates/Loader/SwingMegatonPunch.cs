/*
 * Performs the released megaton punch as a short melee dash. On entry the authority captures the
 * motor's current velocity and re-applies it on every tick that is not in hit pause. Meanwhile the
 * overlap attack deals flat plus speed-scaled damage and charge-scaled knockback. Each authority
 * hit is broadcast through a static event.
 */
using RoR2;
using System;
using UnityEngine;

namespace EntityStates.Loader
{
	public class SwingMegatonPunch : LoaderMeleeAttack
	{
		public static float baseDuration = 0.3f;

		public static float damageCoef = 30f;

		public static float minPunchForce = 500f;

		public static float maxPunchForce = 1500f;

		public static event Action<SwingMegatonPunch> onHitAuthorityGlobal;

		public float punchSpeed { get; private set; }

		public float charge;

		protected Vector3 punchVelocity;

		private float bonusDamage;

		public override void OnEnter()
		{
			base.OnEnter();
			if (base.isAuthority)
			{
				base.characterMotor.Motor.ForceUnground();
				punchVelocity = base.characterMotor.velocity;
				base.characterDirection.forward = base.characterMotor.velocity.normalized;
				// Bonus damage grows with entry speed; it is only set on authority, where the
				// overlap attack is built.
				bonusDamage = punchVelocity.magnitude * (BaseSwingChargedFist.velocityDamageCoefficient * damageStat);
			}
		}

		public override float CalcDuration()
		{
			return 0.3f;
		}

		public override void PlayAnimation()
		{
			base.PlayAnimation();
			base.PlayAnimation("FullBody, Override", "ChargePunch", "ChargePunch.playbackRate", duration);
		}

		public override void AuthorityFixedUpdate()
		{
			base.AuthorityFixedUpdate();
			if (!base.authorityInHitPause)
			{
				// Re-applying the captured velocity keeps the dash at its entry velocity for the
				// whole swing.
				base.characterMotor.velocity = punchVelocity;
				base.characterDirection.forward = punchVelocity;
				base.characterBody.isSprinting = true;
			}
		}

		public override void AuthorityModifyOverlapAttack(OverlapAttack overlapAttack)
		{
			base.AuthorityModifyOverlapAttack(overlapAttack);
			ModifyDamage(overlapAttack);
			// Knockback is the current velocity plus the aim direction times a charge-interpolated
			// force, so charge 0.5 gives 1000.
			overlapAttack.forceVector = base.characterMotor.velocity + GetAimRay().direction * Mathf.Lerp(minPunchForce, maxPunchForce, charge);

			// On the last fixed tick before duration ends, the hit box group switches to
			// PunchLollypop if the model has one.
			if(base.fixedAge + Time.fixedDeltaTime >= duration)
			{
                HitBoxGroup hitBoxGroup = FindHitBoxGroup("PunchLollypop");
                if (hitBoxGroup)
                {
                    this.hitBoxGroup = hitBoxGroup;
                    overlapAttack.hitBoxGroup = hitBoxGroup;
                }
            }

		}

		public void ModifyDamage(OverlapAttack overlapAttack)
		{
			overlapAttack.damage = CalcDamage();
		}

		public float CalcDamage()
		{
			// With damageStat 12 the flat part is 360, and bonusDamage is added on top.
			return damageCoef * damageStat + bonusDamage;
		}

		public override void OnMeleeHitAuthority()
		{
			base.OnMeleeHitAuthority();
			SwingMegatonPunch.onHitAuthorityGlobal?.Invoke(this);
		}

		public override void OnExit()
		{
			base.OnExit();
		}

		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return InterruptPriority.PrioritySkill;
		}
	}
}

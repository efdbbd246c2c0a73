/*
 * Death state for the bell tower body. On entry it plays the death animation, clears the gesture
 * layer and spawns death particles at the feet, then calls PlayDeathAnimation once after a short
 * countdown.
 */
using UnityEngine;
using UnityEngine.Networking;
using EntityStates;
using RoR2;
using PriraTix;

namespace BTEntityStates.BellTower
{
	public class BTDeath : GenericCharacterDeath
	{
		/// <summary>
		/// Countdown in seconds before PlayDeathAnimation. FixedUpdate then sets it to -1 to mark
		/// that the call has happened, so the call is not repeated.
		/// </summary>
		private float timer = 0.1f;

		public override void OnEnter()
		{
			base.OnEnter();

			base.PlayAnimation("Main", "Death");
			base.PlayAnimation("Gesture", "Empty");
			EffectManager.SimpleEffect(VF2ContentPackProvider.brassMonolithDeathParticles, base.characterBody.footPosition, Quaternion.identity, true);
        }

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			if (timer > 0)
			{
				timer -= Time.deltaTime;
				return;
			}
			if (timer != -1f)
			{
				timer = -1f;
				PlayDeathAnimation();
			}
		}

		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return InterruptPriority.Death;
		}
	}
}

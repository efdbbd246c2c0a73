/*
 * Spawn state for the frost wisp. It plays the spawn animation, sound and effect, then moves to
 * the main state after a fixed delay.
 */
using EntityStates;
using BribeVel;
using RoR2;
using UnityEngine;

namespace VF2PortEntityStates.FrostWisp
{
	public class FrostWispSpawn : BaseState
	{
		public override void OnEnter()
		{
			base.OnEnter();
			base.PlayAnimation("Body", "Spawn");
			Util.PlaySound("Play_wisp_spawn", base.gameObject);
			// Transmit is false, so this effect is not sent over the network.
			EffectManager.SpawnEffect(VF2ContentPackProvider.frostWispSpawnEffect, new EffectData
			{
				origin = base.gameObject.transform.position,
				rotation = base.gameObject.transform.rotation
			}, false);
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			// Only the authority switches state. At a 0.02 fixed step, 3.5 seconds is about 175
			// ticks.
			if (base.fixedAge >= FrostWispSpawn.duration && base.isAuthority)
			{
				this.outer.SetNextStateToMain();
			}
		}

		public override InterruptPriority GetMinimumInterruptPriority()
		{
			// Only interruptions of Vehicle priority or higher can cut the spawn short.
			return InterruptPriority.Vehicle;
		}

		public static float duration = 3.5f;
	}
}

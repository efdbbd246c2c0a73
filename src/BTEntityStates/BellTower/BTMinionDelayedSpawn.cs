/*
 * Holding state for a summoned minion while it recovers. On entry it draws a beam from its main
 * hurtbox to the owner's Portal child. On the server it lowers its health and applies Pulverized
 * for 4 s, and the authority halts its movement. Each server tick heals it. The state ends after
 * 10 s for a bell body and 5 s for any other body, or as soon as the owner is missing, bodiless or
 * dead. OnExit destroys the beam.
 */
using UnityEngine;
using UnityEngine.Networking;
using EntityStates;
using RoR2;
using BellTowerCSharp;
using PriraTix;

namespace BTEntityStates.BellTower
{
	public class BTMinionDelayedSpawn : BaseState
	{
		public static float duration = 10f;

		public GameObject beamEffect;

		public bool isBell;

		public CharacterMaster owner;

		public override void OnEnter()
		{
			base.OnEnter();
			this.owner = base.characterBody.master.minionOwnership.ownerMaster;
			if (this.owner)
			{
				CharacterBody ownerBody = this.owner.GetBody();
				if (ownerBody && ownerBody.modelLocator)
				{
					ChildLocator childLocator = ownerBody.modelLocator.modelBaseTransform.GetComponent<ChildLocator>();
					if (childLocator)
					{
						Transform portal = childLocator.FindChild("Portal");
						if (portal)
                        {
							beamEffect = GameObject.Instantiate(VF2ContentPackProvider.beamEffect, base.characterBody.mainHurtBox.transform);
							// The beam's end point copies the Portal transform, so the beam
							// follows the owner as it moves.
							beamEffect.GetComponentInChildren<BeamController>().endPoint.GetComponent<CopyTransform>().target = portal.gameObject;

						}
					}
				}
			}
			if (NetworkServer.active)
			{
				this.isBell = base.characterBody.baseNameToken.Contains("BELL_BODY_NAME");
				if (base.healthComponent)
				{
					// A bell body drops to 1 health; any other body keeps half its current health.
					if (isBell)
                    {
						base.healthComponent.health = 1f;
					} else
                    {
						base.healthComponent.health /= 2f;
					}
				}
				if (base.characterBody)
				{
					base.characterBody.isSprinting = false;
					base.characterBody.AddTimedBuff(RoR2Content.Buffs.Pulverized, 4f);
				}
			}
			if (base.isAuthority)
			{

				if (base.characterDirection)
				{
					base.characterDirection.moveVector = base.characterDirection.forward;
				}
				if (base.rigidbodyMotor)
				{
					base.rigidbodyMotor.moveVector = Vector3.zero;
				}
			}
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			if (!NetworkServer.active)
			{
				return;
			}

			// The main state is requested without returning, so healing below still runs on this
			// tick.
			if (!owner || !owner.GetBody() || !owner.GetBody().healthComponent.alive)
			{
				outer.SetNextStateToMain();

			}

			if (base.healthComponent)
			{
				// A bell heals Time.deltaTime / 10 of max health per tick, about 100% over its 10
				// s. Others heal deltaTime / 20 per tick, about 25% over their 5 s.
				if (isBell)
				{
					base.healthComponent.HealFraction(Time.deltaTime / BTMinionDelayedSpawn.duration, default(ProcChainMask));
				}
				else
				{
					base.healthComponent.HealFraction(Time.deltaTime / BTMinionDelayedSpawn.duration / 2, default(ProcChainMask));
				}
			}
			if (BTMinionDelayedSpawn.duration <= base.fixedAge || (!isBell && (BTMinionDelayedSpawn.duration / 2) <= base.fixedAge))
			{
				this.outer.SetNextStateToMain();
			}
		}

        public override void OnExit()
        {
            base.OnExit();
			Object.Destroy(beamEffect);
		}

        public override InterruptPriority GetMinimumInterruptPriority()
		{
			return InterruptPriority.Death;
		}
	}
}

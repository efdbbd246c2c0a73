/*
 * Animation clips call these event hooks to play spawn dust, fire a stomp attack and run Sanctum
 * Wisp death and channel effects on the model's object. Most handlers find named children through
 * the ChildLocator on the same object and return when the locator or child is missing. Stomp
 * damage is dealt only on the server, but its particles spawn on every peer, so each client sees
 * the effect.
 */
using System;
using BTEntityStates.BellTower;
using RoR2;
using RoR2.EntityLogic;
using UnityEngine;
using UnityEngine.Networking;

namespace PriraTix
{
	public class VF2AnimationEvents : MonoBehaviour
	{
		public void BellTowerSpawnEffectEnable(AnimationEvent animationEvent)
		{
			ChildLocator childLocator = base.GetComponent<ChildLocator>();
			if (childLocator)
			{
				Transform spawnDust = childLocator.FindChild("SpawnDust");
				if (spawnDust)
				{
					spawnDust.GetComponent<ParticleSystem>().Play(true);
					// The camera shake starts together with the dust, so the shake and the visuals
					// share one trigger.
					spawnDust.GetComponent<ShakeEmitter>().StartShake();
				}
			}
		}

		public void BellTowerSpawnEffectDisable(AnimationEvent animationEvent)
		{
			ChildLocator childLocator = base.GetComponent<ChildLocator>();
			if (childLocator)
			{
				Transform spawnDust = childLocator.FindChild("SpawnDust");
				if (spawnDust)
				{
					// StopEmitting halts new dust but lets live particles fade out, so the cloud
					// does not vanish abruptly.
					spawnDust.GetComponent<ParticleSystem>().Stop(true, ParticleSystemStopBehavior.StopEmitting);
				}
			}
		}

		public void BellTowerStomp(AnimationEvent animationEvent)
		{
			ChildLocator childLocator = base.GetComponent<ChildLocator>();
			if (!childLocator)
			{
				return;
			}
			Transform stomp = childLocator.FindChild("Stomp");
			if (stomp)
			{
				CharacterBody body = base.GetComponent<CharacterModel>().body;
				// Only the server fires the blast, so damage is applied once rather than once per
				// client.
				if (NetworkServer.active && body)
				{
					new BlastAttack
					{
						// There is no falloff, so anything within the radius takes full damage;
						// with body damage 20 and a coefficient of 2, each target would take 40
						// before crits.
						radius = 10f,
						procCoefficient = 1.5f,
						position = stomp.position,
						attacker = base.gameObject,
						crit = Util.CheckRoll(body.crit, body.master),
						baseDamage = body.damage * BTStomp.damageCoef,
						falloffModel = BlastAttack.FalloffModel.None,
						damageType = DamageType.Stun1s,
						baseForce = 500f,
						teamIndex = TeamComponent.GetObjectTeam(body.gameObject),
						attackerFiltering = AttackerFiltering.NeverHitSelf
					}.Fire();
				}
				// The particles are parented to the Stomp child, and they are spawned whether or
				// not the blast fired.
				UnityEngine.Object.Instantiate<GameObject>(VF2ContentPackProvider.brassMonolithStompParticles, stomp);
			}
		}

		public void SanctumWispDeath(AnimationEvent animationEvent)
		{
			ChildLocator childLocator = base.GetComponent<ChildLocator>();
			if (childLocator)
			{
				ParticleSystem deathFire = childLocator.FindChild("DeathFire").GetComponent<ParticleSystem>();
				if (deathFire)
				{
					// Stopping before playing restarts the fire burst even if it is still running.
					deathFire.Stop(true, ParticleSystemStopBehavior.StopEmitting);
					deathFire.Play(true);
				}
			}
		}

		public void SanctumWispCorpse(AnimationEvent animationEvent)
		{
			// The effect spawns in this object's local space to copy the wisp's pose. It is then
			// detached while keeping its world position, so it survives the Destroy on the next
			// line.
			UnityEngine.Object.Instantiate<GameObject>(VF2ContentPackProvider.bundle.LoadAsset<GameObject>("SanctumWispDeathEffect"), base.transform, false).transform.SetParent(null, true);
			UnityEngine.Object.Destroy(base.gameObject);
		}

		public void SanctumWispChannel(AnimationEvent animationEvent)
		{
			ChildLocator childLocator = base.GetComponent<ChildLocator>();
			if (!childLocator)
			{
				return;
			}
			GameObject muzzleLeft = childLocator.FindChild("MuzzleLeft").gameObject;
			GameObject muzzleRight = childLocator.FindChild("MuzzleRight").gameObject;
			if (muzzleLeft && muzzleRight)
			{
				// Play(false) starts only the muzzle systems themselves, not their children.
				muzzleLeft.GetComponent<ParticleSystem>().Play(false);
				muzzleRight.GetComponent<ParticleSystem>().Play(false);
				muzzleLeft.GetComponent<DelayedEvent>().CallDelayed(0.1f);
				muzzleRight.GetComponent<DelayedEvent>().CallDelayed(0.1f);
			}
			GameObject channelEffect = childLocator.FindChild("ChannelEffect").gameObject;
			if (!channelEffect)
			{
				return;
			}
			// Every particle system under the channel effect is restarted, not just the root.
			foreach (ParticleSystem particleSystem in channelEffect.GetComponentsInChildren<ParticleSystem>())
			{
				particleSystem.Stop(true, ParticleSystemStopBehavior.StopEmitting);
				particleSystem.Play(true);
			}
		}
	}
}

/*
 * Spawn state for the bell tower. It plays the spawn animation and sound and starts the SpawnDust
 * particles and screen shake. It returns to the main state after a 7 s countdown. A missing
 * ChildLocator or SpawnDust child only logs a warning.
 */
using EntityStates;
using UnityEngine;
using UnityEngine.Networking;
using RoR2;

namespace BTEntityStates.BellTower
{
	public class BTSpawn : BaseState
	{
		public float timer = 7f;

		public bool stoppedParticle;
		public override void OnEnter()
		{


			base.OnEnter();
			base.PlayAnimation("Main", "Spawn");
			AkSoundEngine.PostEvent("BRASSMONOLITH_SPAWN", base.gameObject);
			ChildLocator modelChildLocator = base.GetModelChildLocator();
			if (modelChildLocator)
			{
				Transform spawnDust = modelChildLocator.FindChild("SpawnDust");
				if (spawnDust)
				{
					spawnDust.GetComponent<ParticleSystem>().Play(true);
					spawnDust.GetComponent<ShakeEmitter>().StartShake();
				}
				else
				{
					Debug.LogWarning("[BTPlugin]: Couldn't find SpawnDust!");
				}
			}
			else
			{
				Debug.LogWarning("[BTPlugin]: Couldn't find ChildLocator!");
			}
		}


		public override void FixedUpdate()
		{
			base.FixedUpdate();
			// Counted with Time.deltaTime rather than fixedAge. The main state is requested on
			// every tick once the countdown reaches zero.
			timer -= Time.deltaTime;
			if (timer <= 0f)
			{
				this.outer.SetNextStateToMain();
			}
		}
		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return InterruptPriority.Death;
		}
	}
}

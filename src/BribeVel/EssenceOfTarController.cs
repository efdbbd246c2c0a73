/*
 * Keeps a master alive through the essence item: each new body is given the item if missing and
 * slowed with ClayGoo. The master is killed outright once the item is gone, and it can respawn
 * after a countdown.
 */
using System;
using RoR2;
using UnityEngine;

namespace BribeVel
{
	public class EssenceOfTarController : MonoBehaviour
	{
		public void Start()
		{
			// Runs every time the master's body starts, so every respawn gets the item check and 2
			// seconds of ClayGoo.
			this.target.onBodyStart += delegate (CharacterBody body)
			{
				if (this.target.inventory.GetItemCount(VF2ContentPackProvider.essenceOfTarDef) <= 0)
				{
					this.target.inventory.GiveItem(VF2ContentPackProvider.essenceOfTarDef, 1);
				}
				body.AddTimedBuff(RoR2Content.Buffs.ClayGoo, 2f);
			};
		}
		public void FixedUpdate()
		{
			if (this.doRespawn)
			{
				// Inside FixedUpdate, deltaTime is the fixed step. With the default 0.02 step, a
				// timer of 3 fires after about 150 ticks, exactly once, because doRespawn is
				// cleared.
				this.respawnTimer -= Time.deltaTime;
				if (this.respawnTimer <= 0f)
				{
					this.respawnTimer = 0f;
					this.doRespawn = false;
					this.RespawnTarBorn();
				}
			}
			// Checked every tick, so removing the last essence item kills the master within one
			// step.
			if (this.target.inventory.GetItemCount(VF2ContentPackProvider.essenceOfTarDef) <= 0)
			{
				this.target.TrueKill(null, null, DamageType.ClayGoo);
			}
		}
		/// <summary>
		/// Clears the hidden corruption stack, then respawns at the death foot position with a
		/// random yaw. A death in an unsafe area uses a safe teleport destination instead, or falls
		/// back to the death position if none is found.
		/// </summary>
		public void RespawnTarBorn()
		{
			if (this.target.inventory && this.target.inventory.GetItemCount(VF2ContentPackProvider.tarCorruptionHiddenDef) > 0)
			{
				this.target.inventory.ResetItem(VF2ContentPackProvider.tarCorruptionHiddenDef);
			}
			Vector3 position = this.target.deathFootPosition;
			if (this.target.killedByUnsafeArea)
			{
				Vector3? pos = TeleportHelper.FindSafeTeleportDestination(this.target.deathFootPosition, this.target.bodyPrefab.GetComponent<CharacterBody>(), RoR2Application.rng);
				position = ((pos == null) ? this.target.deathFootPosition : pos.Value);
			}
			this.target.Respawn(position, Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f));
			if (this.target.bodyInstanceObject)
			{
				GameObject clayBruiserSpawnEffect = Resources.Load<GameObject>("prefabs/effects/ClayBruiserSpawnEffect");
				Util.PlaySound("Play_clayBruiser_spawn", this.target.bodyInstanceObject);
				EntityStateMachine[] stateMachines = this.target.bodyInstanceObject.GetComponents<EntityStateMachine>();
				for (int i = 0; i < stateMachines.Length; i++)
				{
					stateMachines[i].initialStateType = stateMachines[i].mainStateType;
				}
				// The spawn effect is sent over the network at the respawn position with the new
				// body's rotation.
				if (clayBruiserSpawnEffect)
				{
					EffectManager.SpawnEffect(clayBruiserSpawnEffect, new EffectData
					{
						origin = position,
						rotation = this.target.bodyInstanceObject.transform.rotation
					}, true);
				}
			}
		}

		public CharacterMaster target;

		public float respawnTimer;

		public bool doRespawn;


	}
}

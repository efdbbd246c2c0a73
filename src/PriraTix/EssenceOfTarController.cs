/*
 * Keeps a character master tied to the essence-of-tar item. Each body it spawns gets the item (if
 * it has none) and a short ClayGoo buff. Every fixed tick, the master is killed for good once the
 * item count drops to zero. When doRespawn is set, respawnTimer counts down in FixedUpdate, and at
 * zero RespawnTarBorn revives the master. The revived body appears at its death spot, or at a safe
 * spot if it died in an unsafe area, with a spawn sound and effect.
 */
using RoR2;
using System;
using UnityEngine;
using Random = UnityEngine.Random;
using UnityEngine.Networking;
using KinematicCharacterController;
using EntityStates;

namespace PriraTix
{
    public class EssenceOfTarController : MonoBehaviour
    {
        public CharacterMaster target;
        public float respawnTimer;
        public bool doRespawn;
        public void Start()
        {
            // Runs for each new body of the master, including bodies from RespawnTarBorn, so every
            // body starts with at least one essence item. Each body also gets a 2-second ClayGoo
            // buff.
            target.onBodyStart += delegate (CharacterBody body)
            {
                if (!(target.inventory.GetItemCountEffective(VF2ContentPackProvider.essenceOfTarDef) > 0))
                {
                    target.inventory.GiveItemPermanent(VF2ContentPackProvider.essenceOfTarDef, 1);
                }
                body.AddTimedBuff(RoR2Content.Buffs.ClayGoo, 2f);
            };
        }
        public void FixedUpdate()
        {
            // Time.deltaTime inside FixedUpdate is the fixed step, so a timer of 3 with a 0.02
            // step fires after about 150 ticks. At that point it is set to 0 and the flag is
            // cleared, so the respawn happens once.
            if (doRespawn)
            {
                respawnTimer -= Time.deltaTime;
                if (respawnTimer <= 0f)
                {
                    respawnTimer = 0f;
                    doRespawn = false;
                    RespawnTarBorn();
                }
            }
            // Checked every tick, after any respawn: as soon as the effective essence count is
            // zero, the master is killed for good with the ClayGoo damage type.
            if (!(target.inventory.GetItemCountEffective(VF2ContentPackProvider.essenceOfTarDef) > 0))
            {
                target.TrueKill(null, null, DamageType.ClayGoo);
            }
        }
        public void RespawnTarBorn()
        {
            // The hidden corruption item is reset only if the inventory exists and holds it
            // permanently.
            if (target.inventory && target.inventory.GetItemCountPermanent(VF2ContentPackProvider.tarCorruptionHiddenDef) > 0)
            {
                target.inventory.ResetItemPermanent(VF2ContentPackProvider.tarCorruptionHiddenDef);
            }
            Vector3 position = target.deathFootPosition;

            // For a death in an unsafe area, a safe destination is searched near the death spot.
            // If the search returns null, the death spot is used anyway.
            if (target.killedByUnsafeArea)
            {
                position = TeleportHelper.FindSafeTeleportDestination(target.deathFootPosition, target.bodyPrefab.GetComponent<CharacterBody>(), RoR2Application.rng) ?? target.deathFootPosition;
            }

            // The new body faces a random yaw between 0 and 360 degrees.
            target.Respawn(position, Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f), false);
            if (target.bodyInstanceObject)
            {
                GameObject clayBruiserSpawnEffect = Resources.Load<GameObject>("prefabs/effects/ClayBruiserSpawnEffect");
                Util.PlaySound("Play_clayBruiser_spawn", target.bodyInstanceObject);
                EntityStateMachine[] stateMachines = target.bodyInstanceObject.GetComponents<EntityStateMachine>();
                for (int i = 0; i < stateMachines.Length; i++)
                {
                    // Each state machine of the new body is given its main state as its initial
                    // state, so the body begins in its main state.
                    stateMachines[i].initialStateType = stateMachines[i].mainStateType;
                }
                // If the effect prefab fails to load, only the effect is skipped; the sound has
                // already played. The effect is sent to clients with the respawn position and the
                // body's rotation.
                if (clayBruiserSpawnEffect)
                {
                    EffectManager.SpawnEffect(clayBruiserSpawnEffect, new EffectData
                    {
                        origin = position,
                        rotation = target.bodyInstanceObject.transform.rotation
                    }, true);
                }
            }
        }
    }
}

/*
 * Keeps a master tied to the essence item. Every body it spawns is given the item if missing and a
 * two-second ClayGoo buff, and the master is killed once its effective count of the item drops to
 * zero. While doRespawn is set, FixedUpdate counts respawnTimer down and then calls
 * RespawnTarBorn, which respawns the master with a spawn sound and effect.
 */
using RoR2;
using System;
using UnityEngine;
namespace PriraTix
{
    public class EssenceOfTarController : MonoBehaviour
    {
        public CharacterMaster target;
        public float respawnTimer = 0;
        public bool doRespawn = false;
        public void Start()
        {
            // Subscribing to onBodyStart covers every body the master starts, including the ones
            // created by RespawnTarBorn.
            target.onBodyStart += delegate (CharacterBody body)
            {
                if (target.inventory.GetItemCountEffective(VF2ContentPackProvider.essenceOfTarDef) <= 0)
                {
                    target.inventory.GiveItemPermanent(VF2ContentPackProvider.essenceOfTarDef);
                }
                body.AddTimedBuff(RoR2Content.Buffs.ClayGoo, 2f);
            };
        }

        public void FixedUpdate()
        {
            if (doRespawn)
            {
                // Inside FixedUpdate, deltaTime gives the fixed step: with respawnTimer at 3 and a
                // 0.02 s step, the respawn fires after 150 steps.
                respawnTimer -= Time.deltaTime;
                if (respawnTimer <= 0)
                {
                    // Clearing both fields first makes the respawn fire once per arming.
                    respawnTimer = 0;
                    doRespawn = false;
                    RespawnTarBorn();
                }
            }
            // Checked every physics step, so once the item's last effective stack is gone the
            // master is killed on the next step.
            if (target.inventory.GetItemCountEffective(VF2ContentPackProvider.essenceOfTarDef) <= 0)
            {
                target.TrueKill(null, null, DamageType.BleedOnHit);
            }
        }

        public void RespawnTarBorn()
        {
            // Permanent stacks of the hidden corruption item are reset before the body returns.
            if (target.inventory && target.inventory.GetItemCountPermanent(VF2ContentPackProvider.tarCorruptionHiddenDef) > 0)
            {
                target.inventory.ResetItemPermanent(VF2ContentPackProvider.tarCorruptionHiddenDef);
            }
            Vector3 position = target.deathFootPosition;

            if (target.killedByUnsafeArea)
            {
                // After an unsafe-area kill, the death spot is swapped for a safe teleport
                // destination, falling back to the death position when none is found.
                position = TeleportHelper.FindSafeTeleportDestination(target.deathFootPosition, target.bodyPrefab.GetComponent<CharacterBody>(), RoR2Application.rng) ?? target.deathFootPosition;
            }
            target.Respawn(position, Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f));

            if (target.bodyInstanceObject)
            {
                var clayBruiserSpawnEffect = Resources.Load<GameObject>("prefabs/effects/ClayBruiserSpawnEffect");
                Util.PlaySound("Play_clayBruiser_spawn", target.bodyInstanceObject);
                var stateMachines = target.bodyInstanceObject.GetComponents<EntityStateMachine>();
                foreach (var stateMachine in stateMachines)
                {
                    // Makes each state machine start in its main state instead of its configured
                    // initial one.
                    stateMachine.initialStateType = stateMachine.mainStateType;
                }
                // The effect is skipped when the prefab fails to load, while the sound plays
                // regardless.
                if (clayBruiserSpawnEffect) EffectManager.SpawnEffect(clayBruiserSpawnEffect, new EffectData { origin = position, rotation = target.bodyInstanceObject.transform.rotation }, true);
            }
        }
    }
}

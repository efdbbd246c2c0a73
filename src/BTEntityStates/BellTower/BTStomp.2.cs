/*
 * Runs the monolith's stomp as an entity state. Entering plays the Stomp gesture, FixedUpdate
 * returns to the main state once the attack-speed-scaled duration has passed, and the attack
 * itself lands on exit. The shockwave projectile is fired only on the server, while the particle
 * effect is spawned on every instance under the model's Stomp child.
 */
using UnityEngine;
using EntityStates;
using UnityEngine.Networking;
using UnityEngine.Events;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using RoR2.Audio;
using RoR2.Projectile;
using RoR2.Mecanim;
using RoR2.CharacterAI;
using BepInEx.Configuration;
using On.EntityStates.Missions.BrotherEncounter;
using RoR2.UI;
using System;

namespace BTEntityStates.BellTower
{
    public class BTStomp : BaseState
    {
        public static float duration = 4f;
        public static float damageCoef = 6.5f;

        public override void OnEnter()
        {
            base.OnEnter();
            // The clip is stretched to duration * 2.15 / attack speed, so at attack speed 1 it
            // spans 8.6 s while the state ends after 4 s.
            PlayAnimation("Gesture", "Stomp", "attackspeed", duration * 2.15f / attackSpeedStat);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // At attack speed 2 the state lasts 4 / 2 = 2 s.
            if(base.fixedAge >= BTStomp.duration / attackSpeedStat)
            {
                this.outer.SetNextStateToMain();
            }
        }

        /// <summary>
        /// The stomp lands here, so it fires on any exit, whether the timer ran out or an interrupt
        /// of PrioritySkill or higher ended the state early.
        /// </summary>
        public override void OnExit()
        {
            base.OnExit();
            ChildLocator modelChildLocator = GetModelChildLocator();
            if(modelChildLocator)
            {
                Transform child = modelChildLocator.FindChild("Stomp");
                if(child)
                {
                    CharacterBody body = characterBody;
                    if(NetworkServer.active && body)
                    {
                        HitBoxGroup hitBoxGroup = FindHitBoxGroup("Stomp");
                        // Damage is damage stat * 6.5 and force is 6.5 * 100 = 650. Crit is rolled
                        // from critStat with the master's luck.
                        FireProjectileInfo fireProjectileInfo = new FireProjectileInfo
                        {
                            projectilePrefab = PriraTix.VF2ContentPackProvider.projectileBTShockwaveLarge,
                            position = characterBody.footPosition,
                            rotation = Util.QuaternionSafeLookRotation(GetAimRay().direction),
                            owner = characterBody.gameObject,
                            damage = damageStat * damageCoef,
                            force = damageCoef * 100f,
                            crit = Util.CheckRoll(critStat, characterBody.master),
                            damageColorIndex = DamageColorIndex.Default
                        };
                        ProjectileManager.instance.FireProjectile(fireProjectileInfo);
                    }
                    // This runs outside the server check, so every instance shows the particles,
                    // parented to the Stomp child.
                    UnityEngine.Object.Instantiate(PriraTix.VF2ContentPackProvider.brassMonolithStompParticles, child);
                }
                else Debug.LogWarning("[BTPlugin]: Couldn't find Stomp child!");
            }
            else Debug.LogWarning("[BTPlugin]: Couldn't find ChildLocator!");
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}

/*
 * An attack state that plays a stomp gesture, waits out a time scaled by attack speed, and
 * delivers the hit when it exits. OnEnter starts the animation, and FixedUpdate returns the
 * machine to its main state once time is up. OnExit fires a shockwave projectile on the server and
 * spawns particles at the model's Stomp child on every peer.
 */
using EntityStates;
using RoR2;
using RoR2.Projectile;
using PriraTix;
using UnityEngine;
using UnityEngine.Networking;

namespace BTEntityStates.BellTower {
    public class BTStomp : BaseState {
        public static float duration = 4f;
        public static float damageCoef = 6.5f;

        public override void OnEnter() {
            base.OnEnter();
            // The animation gets 2.15 times the state length: at attack speed 1 that is 8.6
            // seconds against a 4 second state, and at attack speed 2 it is 4.3 against 2.
            base.PlayAnimation("Gesture", "Stomp", "attackspeed", (BTStomp.duration * 2.15f) / this.attackSpeedStat);
        }

        public override void FixedUpdate() {
            base.FixedUpdate();

            if (base.fixedAge >= BTStomp.duration / this.attackSpeedStat) {
                this.outer.SetNextStateToMain();
            }
        }

        public override void OnExit() {
            // The hit lives in OnExit, so it fires whenever the state ends, an interruption
            // included.
            base.OnExit();
            ChildLocator modelChildLocator = base.GetModelChildLocator();

            if (modelChildLocator) {
                Transform child = modelChildLocator.FindChild("Stomp");
                if (child) {
                    CharacterBody body = base.characterBody;

                    if (NetworkServer.active && body) {
                        HitBoxGroup stomp = base.FindHitBoxGroup("Stomp");
                        // With damage 10 the shockwave deals 65, while force stays at 650 whatever
                        // the damage; crit rolls against the body's crit chance.
                        FireProjectileInfo fireProjectileInfo = new FireProjectileInfo {
                            projectilePrefab = VF2ContentPackProvider.projectileBTShockwaveLarge,
                            position = base.characterBody.footPosition,
                            rotation = Util.QuaternionSafeLookRotation(base.GetAimRay().direction),
                            owner = base.characterBody.gameObject,
                            damage = this.damageStat * BTStomp.damageCoef,
                            force = BTStomp.damageCoef * 100f,
                            crit = Util.CheckRoll(this.critStat, base.characterBody.master),
                            damageColorIndex = DamageColorIndex.Default
                        };
                        RoR2.Projectile.ProjectileManager.instance.FireProjectile(fireProjectileInfo);
                    }

                    UnityEngine.Object.Instantiate(VF2ContentPackProvider.brassMonolithStompParticles, child);
                } else {
                    Debug.LogWarning("[BTPlugin]: Couldn't find Stomp child!");
                }
            } else {
                Debug.LogWarning("[BTPlugin]: Couldn't find ChildLocator!");
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority() {
            return InterruptPriority.PrioritySkill;
        }
    }
}

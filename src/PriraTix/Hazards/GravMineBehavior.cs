/*
 * Server-side hazard that blasts any character body entering its trigger, then stays disarmed for
 * a fixed cooldown. OnTriggerStay disarms the mine and calls Trigger. Trigger fires the blast and
 * starts the timer. FixedUpdate counts the timer down while the mine is disarmed, then re-arms it
 * and shows its effect again.
 */
using System;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using EntityStates.Engi.Mine;

namespace PriraTix.Hazards
{
    public class GravMineBehavior : MonoBehaviour
    {
        /// <summary>
        /// Seconds the mine stays disarmed after a blast; at a 0.02 s physics step that is 250
        /// FixedUpdate calls.
        /// </summary>
        public static float cooldownAmount = 5;

        private bool canTrigger = true;
        public float cooldownTimer;
        public GameObject activeEffect;

        public void FixedUpdate()
        {
            if (NetworkServer.active && !canTrigger)
            {
                cooldownTimer -= Time.fixedDeltaTime;
                if (cooldownTimer <= 0)
                {
                    this.canTrigger = true;
                    
                    activeEffect.gameObject.SetActive(true);
                    
                }
            }
        }

        public void OnTriggerStay(Collider other)
        {
            if (NetworkServer.active && this.canTrigger)
            {
                if (other.GetComponent<CharacterBody>())
                {
                    // Cleared before firing, so further stay callbacks from the same or other
                    // bodies do nothing until the cooldown ends.
                    canTrigger = false;
                    Trigger();
                }
            }
        }

        public void Trigger()
        {
            // Damage scales with run difficulty: 15 at coefficient 1, 30 at coefficient 2. It has
            // no falloff and no line-of-sight check across the 15-unit radius, and adds a strong
            // upward push.
            new BlastAttack()
            {
                attacker = base.gameObject,
                baseDamage = (15f) * Run.instance.difficultyCoefficient,
                baseForce = 1000f,
                bonusForce = Vector3.up * 6000f,
                crit = false,
                damageType = (DamageType.NonLethal | DamageType.Stun1s | DamageType.AOE),
                falloffModel = BlastAttack.FalloffModel.None,
                losType = BlastAttack.LoSType.None,
                position = base.gameObject.transform.position,
                procCoefficient = 2f,
                radius = 15f,
                teamIndex = TeamIndex.Count,
                impactEffect = EffectCatalog.FindEffectIndexFromPrefab(Resources.Load<GameObject>("prefabs/effects/impacteffects/engimineexplosion"))
            }.Fire();
            Util.PlaySound("Play_item_proc_fallboots_impact", base.gameObject);
            EffectManager.SpawnEffect(Detonate.explosionEffectPrefab, new EffectData()
            {
                origin = base.transform.position,
                rotation = base.transform.rotation,
                scale = 15f
            }, true);
            // Trigger only sets the countdown; FixedUpdate runs it only while canTrigger is false,
            // so a direct caller must clear that flag as OnTriggerStay does.
            cooldownTimer = cooldownAmount;
            if (activeEffect)
                activeEffect.SetActive(false);
        }

        
    }
}

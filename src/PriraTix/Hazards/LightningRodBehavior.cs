/*
 * Server-driven hazard that alternates between charging and an armed state, then strikes once with
 * a stunning blast. On the server, FixedUpdate runs two countdowns: when the charge cooldown ends,
 * the rod arms, shows its visuals and schedules a timed discharge. Discharge, reached by that
 * timer or early through OnTriggerStay and Trigger, disarms the rod and restarts the cooldown.
 * Clients never run the timers and only mirror the networkShouldBeActive SyncVar onto the particle
 * effect and range indicator.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using EntityStates.Engi.Mine;

namespace PriraTix.Hazards
{
    public partial class LightningRodBehavior : NetworkBehaviour
    {
        [HideInInspector]
        public float cooldownTimer = 15;
        public float timeToDischarge = 0.5f;

        public float damage = 45;

        [HideInInspector]
        public bool readyToFire;

        public float minTimeToCharge = 15;
        public float maxTimeToCharge = 30;

        /// <summary>
        /// Starts parked at a huge value, so nothing discharges before the first charge. At this
        /// size a float cannot register a 0.02 s subtraction, so the value stays put until it is
        /// reassigned.
        /// </summary>
        [HideInInspector]
        public float dischargeTimer = 100000000000;

        public float minTimeToDischarge = 10;

        public float maxTimeToDischarge = 15;

        //networking is paramount in this
        [SyncVar]
        public bool networkShouldBeActive;
        /// <summary>
        /// Client-side copy of the last applied SyncVar value, so visuals are switched only when
        /// the synced value changes, not every step.
        /// </summary>
        public bool localShouldBeActive;

        public GameObject activeEffect;

        public GameObject rangeIndicator;

        public Transform defaultTarget;

        public void FixedUpdate()
        {
            if (NetworkServer.active)
            {
                cooldownTimer -= Time.fixedDeltaTime;
                dischargeTimer -= Time.fixedDeltaTime;
                if (cooldownTimer <= 0f)
                {
                    readyToFire = true;
                    cooldownTimer = 100000000000; // downtime  should be long enough
                    // Setting the SyncVar here is what makes clients turn on their own effect and
                    // indicator.
                    networkShouldBeActive = true;
                    activeEffect.GetComponent<ParticleSystem>().Play();
                    rangeIndicator.SetActive(true);
                    //roundabout way of letting people know that the thing only fires once
                    EffectData vfx = new EffectData();
                    vfx.scale = 2;
                    vfx.origin = defaultTarget.position;
                    vfx.genericFloat = timeToDischarge;
                    EffectManager.SpawnEffect(LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/OrbEffects/LightningStrikeOrbEffect"),vfx,true); ;
                    // A uniform pick between 10 and 15 s by default; for floats Random.Range can
                    // return either end.
                    dischargeTimer = Random.Range(minTimeToDischarge, maxTimeToDischarge);
                }

                if (dischargeTimer <= 0f)
                {
                    Discharge();
                }
            }
            else
            {
                // A host is also a server, so it takes the branch above and sets its visuals
                // directly there.
                if (localShouldBeActive!=networkShouldBeActive)
                {
                    localShouldBeActive = networkShouldBeActive;
                    if (networkShouldBeActive)
                    {
                        activeEffect.GetComponent<ParticleSystem>().Play();
                        rangeIndicator.SetActive(true);
                    }
                    else
                    {
                        activeEffect.GetComponent<ParticleSystem>().Stop(true,ParticleSystemStopBehavior.StopEmitting);
                        rangeIndicator.SetActive(false);
                    }
                }
            }
        }

        public void OnTriggerStay(Collider other)
        {
            if (NetworkServer.active && this.readyToFire)
            {
                CharacterBody body = other.GetComponent<CharacterBody>();
                // Bodies without a main hurtbox are ignored, because Trigger needs its transform
                // as the strike point.
                if (body && body.mainHurtBox)
                {
                    Trigger(body.mainHurtBox);
                }
            }
        }

        public void Discharge()
        {
            readyToFire = false;
            dischargeTimer = 100000000000; // downtime  should be long enough
            EffectManager.SpawnEffect(RoR2.LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/ImpactEffects/LightningStrikeImpact"), new EffectData()
            {
                scale = 4f,
                origin = defaultTarget.position
            }, true);
            // Deals half of damage, scaled by difficulty: with the default 45 and coefficient 2
            // that is 45 ÷ 2 × 2 = 45. There is no falloff inside 12 units, and bodies are pushed
            // downward.
            new BlastAttack()
            {
                attacker = base.gameObject,
                baseDamage = damage/2 * Run.instance.difficultyCoefficient,
                baseForce = 0f,
                bonusForce = Vector3.down * 3000,
                crit = false,
                damageColorIndex = DamageColorIndex.Item,
                damageType = DamageType.Stun1s,
                falloffModel = BlastAttack.FalloffModel.None,
                inflictor = null,
                position = defaultTarget.position,
                procCoefficient = 1f,
                radius = 12f,
                teamIndex = TeamIndex.Count
            }.Fire();
            // Starts the next charge cycle, 15 to 30 s away by default.
            cooldownTimer = Random.Range(minTimeToCharge, maxTimeToCharge);
            if (activeEffect)
            {
                networkShouldBeActive = false; // fire once
                activeEffect.GetComponent<ParticleSystem>().Stop(true, ParticleSystemStopBehavior.StopEmitting);
                rangeIndicator.SetActive(false);
            }
        }

        /// <summary>
        /// Discharges early onto a body in range: the strike falls on its hurtbox instead of the
        /// default target.
        /// </summary>
        public void Trigger(HurtBox hurtBox)
        {
            // Discharge reads the target for both the impact effect and the blast position. It is
            // swapped only for that call and then restored, so later timed strikes land at the
            // usual spot.
            Transform target = defaultTarget;
            defaultTarget = hurtBox.transform;
            Discharge();
            defaultTarget = target;
        }
    }
}

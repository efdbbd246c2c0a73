/*
 * Works as a re-arming trap. On the server, a character body in its trigger sets off a blast
 * attack and an explosion effect. The trap then disarms for cooldownAmount seconds. Trigger clears
 * canTrigger, loads cooldownTimer and hides activeEffect. FixedUpdate counts cooldownTimer down
 * and, once it reaches zero, sets canTrigger again and shows activeEffect.
 */
using EntityStates.Engi.Mine;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

public class GravMineBehavior : MonoBehaviour
{
    /// <summary>
    /// Shared by every mine. Trigger copies it into cooldownTimer, so a change here only affects
    /// later detonations.
    /// </summary>
    public static float cooldownAmount = 5f;

    public float cooldownTimer;

    public GameObject activeEffect;

    private bool canTrigger = true;

    public void FixedUpdate()
    {
        if (!canTrigger)
        {
            // The timer only counts down while the mine is disarmed. With the default 5 seconds
            // and a 0.02 s fixed step, re-arming takes 250 steps.
            cooldownTimer -= Time.fixedDeltaTime;
            if (cooldownTimer <= 0f)
            {
                canTrigger = true;
                activeEffect.gameObject.SetActive(true);
            }
        }
    }

    public void OnTriggerStay(Collider other)
    {
        // Blasts are created only on the server. canTrigger stops a body standing in the trigger
        // from firing the mine again on every physics step.
        if (NetworkServer.active && canTrigger &&
            other.GetComponent<CharacterBody>())
        {
            Trigger();
        }
    }

    public void Trigger()
    {
        // Damage scales with the run difficulty: a coefficient of 2 gives 15 × 2 = 30. With no
        // falloff and no line-of-sight check, everything within 15 units takes the full amount.
        // The team is set to TeamIndex.Count, the enum's count value rather than one of its teams.
        new BlastAttack
        {
            attacker = gameObject,
            baseDamage = 15f * Run.instance.difficultyCoefficient,
            baseForce = 1000f,
            bonusForce = Vector3.up * 7000f,
            crit = false,
            damageType = DamageType.ResetCooldownsOnKill | DamageType.ClayGoo | DamageType.AOE,
            falloffModel = BlastAttack.FalloffModel.None,
            losType = BlastAttack.LoSType.None,
            position = gameObject.transform.position,
            procCoefficient = 2f,
            radius = 15f,
            teamIndex = TeamIndex.Count,
            impactEffect = EffectCatalog.FindEffectIndexFromPrefab(Resources.Load<GameObject>("prefabs/effects/impacteffects/engimineexplosion"))
        }.Fire();
        // The visible explosion is spawned apart from the blast's impactEffect and is transmitted
        // to clients.
        EffectManager.SpawnEffect(Detonate.explosionEffectPrefab, new EffectData
        {
            origin = base.transform.position,
            rotation = base.transform.rotation,
            scale = 15f
        }, transmit: true);
        // The mine disarms only after the blast, and FixedUpdate starts counting down from
        // cooldownAmount on the next step.
        cooldownTimer = cooldownAmount;
        canTrigger = false;
        if (activeEffect)
        {
            activeEffect.SetActive(false);
        }
    }
}

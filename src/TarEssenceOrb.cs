/*
 * An orb that flies to a hurt box target with a goo effect and, on arrival, converts an eligible
 * character: it gives two items permanently, kills the body, and attaches an
 * EssenceOfTarController to its master. Begin sets the travel time that the orb base class uses
 * before OnArrival runs.
 */
using RoR2;
using RoR2.Orbs;
using PriraTix;
using UnityEngine;

public class TarEssenceOrb : Orb
{
    public ProcChainMask procChainMask;
    private float speed = 60f;

    public override void Begin()
    {
        speed = 5f;
        GameObject effectPrefab = Resources.Load<GameObject>("Prefabs/Effects/OrbEffects/ClayGooOrbEffect");
        // Travel time is distance over speed, so a target 50 units away takes 50 / 5 = 10 seconds.
        duration = distanceToTarget / speed;
        // The effect receives the travel time through genericFloat and is tied to the target hurt
        // box below.
        EffectData effectData = new EffectData
        {
            origin = origin,
            genericFloat = duration
        };
        effectData.SetHurtBoxReference(target);
        EffectManager.SpawnEffect(effectPrefab, effectData, true);
    }

    public override void OnArrival()
    {
        if (target)
        {
            HealthComponent healthComponent = target.healthComponent;
            // A master is required because the controller is added to the master's game object,
            // and an inventory is required for the items.
            if (healthComponent && healthComponent.body && healthComponent.body.master && healthComponent.body.inventory)
            {
                //Give the item if we don't have it yet, and we don't have tar corruption
                if (healthComponent.body.inventory.GetItemCountEffective(VF2ContentPackProvider.essenceOfTarDef) <= 0 && healthComponent.body.inventory.GetItemCountPermanent(VF2ContentPackProvider.tarCorruptionHiddenDef) <= 0)
                {
                    healthComponent.body.inventory.GiveItemPermanent(VF2ContentPackProvider.essenceOfTarDef, 1);
                    //...that shit hidden though
                    healthComponent.body.inventory.GiveItemPermanent(VF2ContentPackProvider.tarCorruptionHiddenDef, 1);
                    //Kill 'em
                    DamageInfo damageInfo = new DamageInfo();
                    // The damage equals the whole combined health pool, and the armor, block and
                    // one-shot protection bypasses keep any of them from reducing this hit.
                    damageInfo.damage = healthComponent.combinedHealth;
                    damageInfo.attacker = null;
                    damageInfo.inflictor = null;
                    damageInfo.force = Vector3.zero;
                    damageInfo.crit = false;
                    damageInfo.procChainMask = procChainMask;
                    damageInfo.procCoefficient = 10f;
                    damageInfo.position = target.transform.position;
                    damageInfo.damageColorIndex = DamageColorIndex.Default;
                    damageInfo.damageType = DamageType.BypassArmor | DamageType.BypassOneShotProtection | DamageType.BypassBlock;
                    healthComponent.TakeDamage(damageInfo);
                    // Suicide runs after the hit whether or not the damage was enough to kill.
                    healthComponent.Suicide(null, null);

                    //Start the corruption coroutine
                    healthComponent.body.master.gameObject.AddComponent<EssenceOfTarController>().target = healthComponent.body.master;
                }
            }
        }
    }
}

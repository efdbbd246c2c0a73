/*
 * Carries an effect from its origin to a target hurtbox and converts that target on arrival. Begin
 * derives the flight time from distance and speed, then spawns the matching visual. OnArrival goes
 * on only for a target that has a health component, body, master and inventory, and whose
 * inventory holds neither of two items. It then grants both items permanently, hits the target for
 * its combined health, kills it and attaches a controller to its master.
 */
using HG;
using R2API.Networking.Interfaces;
using R2API.Utils;
using RoR2;
using RoR2.Orbs;
using PriraTix;
using UnityEngine;
using UnityEngine.Networking;

namespace BribeVel
{
    public class TarEssenceOrb : Orb
    {
		private float speed = 60f;

        public ProcChainMask procChainMask;

        public override void Begin()
		{
			this.speed = 5f;
			GameObject effectPrefab = Resources.Load<GameObject>("Prefabs/Effects/OrbEffects/ClayGooOrbEffect");
			// Flight time is distance over speed: a target 20 units away at speed 5 is reached
			// after 4 seconds, and genericFloat hands that time to the effect.
			this.duration = this.distanceToTarget / this.speed;
			EffectData effectData = new EffectData
			{
				origin = this.origin,
				genericFloat = this.duration
			};
			effectData.SetHurtBoxReference(this.target);
			EffectManager.SpawnEffect(effectPrefab, effectData, true);
		}

		public override void OnArrival()
		{
			if (!this.target)
			{
				return;
			}

			HealthComponent healthComponent = this.target.healthComponent;
			// If either item is already present the call ends here, so a body is converted at most
			// once.
			if (!healthComponent || 
                !healthComponent.body || 
                !healthComponent.body.master ||
                !healthComponent.body.inventory ||
                healthComponent.body.inventory.GetItemCountEffective(VF2ContentPackProvider.essenceOfTarDef) > 0 ||
                healthComponent.body.inventory.GetItemCountPermanent(VF2ContentPackProvider.tarCorruptionHiddenDef) > 0)
            {
				return;
            }

            healthComponent.body.inventory.GiveItemPermanent(VF2ContentPackProvider.essenceOfTarDef, 1);
            healthComponent.body.inventory.GiveItemPermanent(VF2ContentPackProvider.tarCorruptionHiddenDef, 1);

            DamageInfo instakillDamageInfo = new DamageInfo();
            instakillDamageInfo.damage = healthComponent.combinedHealth;
            instakillDamageInfo.attacker = null;
            instakillDamageInfo.inflictor = null;
            instakillDamageInfo.force = Vector3.zero;
            instakillDamageInfo.crit = false;
            instakillDamageInfo.procChainMask = procChainMask;
            instakillDamageInfo.procCoefficient = 10f;
            instakillDamageInfo.position = this.target.transform.position;
            instakillDamageInfo.damageColorIndex = DamageColorIndex.Default;
            instakillDamageInfo.damageType = (DamageType.BleedOnHit | DamageType.CrippleOnHit | DamageType.BypassArmor);

            healthComponent.TakeDamage(instakillDamageInfo);
            healthComponent.Suicide();

            // The controller goes on the master rather than the dying body, and its target is set
            // back to that same master.
            healthComponent.body.master.gameObject.AddComponent<EssenceOfTarController>().target = healthComponent.body.master;
		}
	}
}

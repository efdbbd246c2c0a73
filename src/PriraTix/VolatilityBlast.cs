/*
 * Entity state that makes a body burst: on entry it swaps the model's visuals for an explosion and
 * fires one area blast scaled from the body's damage.
 */
using UnityEngine;
using EntityStates;
using RoR2;

namespace PriraTix
{
    public class VolatilityBlast : BaseCharacterMain
    {
        public float exitTimer = 5f;
        public static float damageCoificient = 3f;

        public override void OnEnter()
        {
            base.OnEnter();
            ChildLocator childLocator = outer.gameObject.GetComponent<ChildLocator>();
            // Each child is looked up by name and skipped if absent, so a model missing any of
            // them still gets the blast.
            if (childLocator && childLocator.FindChild("ExplosionEffect"))
            {
                childLocator.FindChild("ExplosionEffect").gameObject.SetActive(true);
            }

            if (childLocator && childLocator.FindChild("MainEffect"))
            {
                childLocator.FindChild("MainEffect").GetComponent<ParticleSystem>()
                    .Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }

            if (childLocator && childLocator.FindChild("Model"))
            {
                // The model object is destroyed outright rather than hidden.
                Object.Destroy(childLocator.FindChild("Model").gameObject);
            }

            new BlastAttack()
            {
                attacker = base.characterBody.gameObject,
                inflictor = base.characterBody.gameObject,
                teamIndex = TeamComponent.GetObjectTeam(base.characterBody.gameObject),
                position = outer.gameObject.transform.position,
                procCoefficient = 3f,
                radius = 15f,
                baseForce = 200f,
                bonusForce = Vector3.zero,
                baseDamage = base.characterBody.damage * VolatilityBlast.damageCoificient,
                falloffModel = BlastAttack.FalloffModel.Linear,
                crit = Util.CheckRoll(base.characterBody.crit, base.characterBody.master),
                damageColorIndex = DamageColorIndex.Default,
                attackerFiltering = AttackerFiltering.AlwaysHit
            }.Fire();
        }
    }
}

/*
 * Variant of WormBodyPositions2 that swaps in its own burrow and impact effect prefabs and carries
 * its own impact blast. Awake sets both prefabs before calling the base Awake. The networking
 * overrides defer wholly to the base, so this type adds no synced state of its own.
 */
using UnityEngine;
using UnityEngine.Networking;
using RoR2;
using RoR2.Networking;


namespace PriraTix
{
    public class WormBodyPositions3 : WormBodyPositions2
    {
      

        private void FireImpactBlastAttack(Vector3 impactPosition)
        {
            // All values come from inherited fields: with a coefficient of 2 and body damage 20,
            // the base damage is 40, using sweet-spot falloff over the blast radius.
            BlastAttack blastAttack = new BlastAttack
            {
                baseDamage = this.characterBody.damage * this.blastAttackDamageCoefficient,
                procCoefficient = this.blastAttackProcCoefficient,
                baseForce = this.blastAttackForce,
                bonusForce = Vector3.up * this.blastAttackBonusVerticalForce,
                crit = Util.CheckRoll(this.characterBody.crit, this.characterBody.master),
                radius = this.blastAttackRadius,
                damageType = DamageType.Stun1s,
                falloffModel = BlastAttack.FalloffModel.SweetSpot,
                attacker = base.gameObject
            };
            // The team is read from the worm's own object, so the blast follows whatever team the
            // body is on.
            blastAttack.teamIndex = TeamComponent.GetObjectTeam(blastAttack.attacker);
            blastAttack.position = impactPosition;
            blastAttack.attackerFiltering = AttackerFiltering.AlwaysHitSelf;
            blastAttack.Fire();
            if (NetworkServer.active)
            {
                EffectManager.SpawnEffect(this.blastAttackEffect, new EffectData
                {
                    origin = impactPosition,
                    scale = this.blastAttackRadius
                }, true);
            }
        }

        public new void Awake()
        {
            // Assigned before base.Awake, so the base setup already sees the replacement prefabs.
            this.burrowEffectPrefab = VF2ContentPackProvider.coilGolemBurrow;
            this.blastAttackEffect = VF2ContentPackProvider.coilGolemImpactExplosion;
            base.Awake();
        }

        private void UNetVersion()
        {
        }

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            return base.OnSerialize(writer, forceAll);
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
        }

        public override void PreStartClient()
        {
            base.PreStartClient();
        }
    }
}

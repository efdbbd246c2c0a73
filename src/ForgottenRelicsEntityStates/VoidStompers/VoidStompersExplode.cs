using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace ForgottenRelicsEntityStates.VoidStompers
{
    /// <summary>
    /// A shockwave around the wearer's feet whose damage grows with the charge, from the minimum
    /// to the maximum coefficient of the wearer's damage; then the braces cool down.
    /// </summary>
    public class VoidStompersExplode : BaseVoidStompersState
    {
        public static float minimumDamageCoefficient = 10f;
        public static float maximumDamageCoefficient = 100f;
        public static float radius = 10f;

        public float charge;

        public override void OnEnter()
        {
            base.OnEnter();
            if (NetworkServer.active && this.body)
            {
                new BlastAttack
                {
                    attacker = this.body.gameObject,
                    inflictor = base.gameObject,
                    teamIndex = TeamComponent.GetObjectTeam(this.body.gameObject),
                    position = this.body.footPosition,
                    radius = radius,
                    baseDamage = this.body.damage * Mathf.Lerp(minimumDamageCoefficient, maximumDamageCoefficient, this.charge),
                    crit = this.body.RollCrit(),
                    procCoefficient = 1f,
                    falloffModel = BlastAttack.FalloffModel.None,
                    attackerFiltering = AttackerFiltering.NeverHitSelf
                }.Fire();
            }
            if (base.isAuthority)
            {
                this.outer.SetNextState(new VoidStompersCooldown());
            }
        }
    }
}

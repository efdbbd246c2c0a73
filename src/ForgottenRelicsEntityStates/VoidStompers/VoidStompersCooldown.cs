/*
 * Holds the braces idle after a shockwave for baseDuration divided by the wearer's item count, and
 * then the authority sends them back to charging. For example, with 4 items the wait is 10 / 4 =
 * 2.5 seconds.
 */
using UnityEngine;

namespace ForgottenRelicsEntityStates.VoidStompers
{
    /// <summary>
    /// Waits baseDuration divided by the wearer's stack count, then the braces charge again.
    /// </summary>
    public class VoidStompersCooldown : BaseVoidStompersState
    {
        public static float baseDuration = 10f;

        private float duration;

        public override void OnEnter()
        {
            base.OnEnter();
            // With no body or inventory the count is taken as one, and Max stops a count of zero
            // from dividing by zero.
            int count = this.body && this.body.inventory ? this.body.inventory.GetItemCountEffective(PriraTix.VF2ContentPackProvider.voidStompersDef) : 1;
            this.duration = baseDuration / Mathf.Max(count, 1);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (base.isAuthority && base.fixedAge >= this.duration)
            {
                this.outer.SetNextState(new VoidStompersCharge());
            }
        }
    }
}

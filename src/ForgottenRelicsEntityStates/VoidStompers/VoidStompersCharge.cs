using UnityEngine;

namespace ForgottenRelicsEntityStates.VoidStompers
{
    /// <summary>
    /// Charges while the wearer holds jump, up to maxChargeDuration; letting go after charging
    /// sets off the shockwave.
    /// </summary>
    public class VoidStompersCharge : BaseVoidStompersState
    {
        public static float maxChargeDuration = 2f;

        public float inputStopwatch;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!base.isAuthority || !this.body || !this.body.inputBank)
            {
                return;
            }
            if (this.body.inputBank.jump.down)
            {
                this.inputStopwatch = Mathf.Min(this.inputStopwatch + Time.fixedDeltaTime, maxChargeDuration);
            }
            else if (this.inputStopwatch > 0f)
            {
                this.outer.SetNextState(new VoidStompersExplode { charge = this.inputStopwatch / maxChargeDuration });
            }
        }
    }
}

using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using PriraTix;

namespace ForgottenRelicsEntityStates.CoilGolem
{
    /// <summary>
    /// Extends the vanilla worm death and also ragdolls the model and disables its firing segments.
    /// </summary>
    public class DeathState : EntityStates.MagmaWorm.DeathState
    {
        public float duration = 5f;

        public override void OnEnter()
        {
            base.OnEnter();
            if (base.cachedModelTransform)
            {
				RagdollController component = base.cachedModelTransform.GetComponent<RagdollController>();
				if (component)
				{
					// Zero force makes the body go limp without being flung.
					component.BeginRagdoll(Vector3.zero);
				}
				WormFiringSegment[] components = base.cachedModelTransform.GetComponentsInChildren<WormFiringSegment>();
				foreach (WormFiringSegment wormBoy in components)
				{
					// Disabling the segments stops their WormFiringSegment behaviour on the
					// corpse.
					wormBoy.enabled = false;
				}

			}
        }
    }
}

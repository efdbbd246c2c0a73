/*
 * Death state for the coil golem. It runs the magma worm death behaviour first, then switches the
 * model to a ragdoll with no starting force and disables every WormFiringSegment under the model.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using PriraTix;

namespace ForgottenRelicsEntityStates.CoilGolem
{
    public class DeathState : EntityStates.MagmaWorm.DeathState
    {
        public float duration = 5f;

        public override void OnEnter()
        {
            base.OnEnter();
            if (base.cachedModelTransform)
            {
				RagdollController ragdollController = base.cachedModelTransform.GetComponent<RagdollController>();
				if (ragdollController)
				{
					ragdollController.BeginRagdoll(Vector3.zero);
				}
				WormFiringSegment[] firingSegments = base.cachedModelTransform.GetComponentsInChildren<WormFiringSegment>();
				foreach (WormFiringSegment firingSegment in firingSegments)
				{
					firingSegment.enabled = false;
				}

			}
        }
    }
}

/*
 * Death state that extends the magma worm's. After the base entry, a cached model starts
 * ragdolling with no force and every WormFiringSegment in it is disabled.
 */
using RoR2;
using UnityEngine;
using EntityStates.MagmaWorm;


namespace VF2PortEntityStates.CoilGolem
{
	public class DeathState : EntityStates.MagmaWorm.DeathState
	{
		public override void OnEnter()
		{
			base.OnEnter();
			if (this.cachedModelTransform)
			{
				RagdollController ragdollController = this.cachedModelTransform.GetComponent<RagdollController>();
				if (ragdollController)
				{
					ragdollController.BeginRagdoll(Vector3.zero);
				}
				WormFiringSegment[] firingSegments = this.cachedModelTransform.GetComponentsInChildren<WormFiringSegment>();
				for (int i = 0; i < firingSegments.Length; i++)
				{
					firingSegments[i].enabled = false;
				}
			}
		}

		public float duration = 5f;

	}

}

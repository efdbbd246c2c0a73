/*
 * Objective panel line showing how many items the source container holds out of maxRequired; the
 * container is fetched lazily from the source descriptor, and the line is dirty whenever required
 * differs from batteriesRequired.
 */
using RoR2;
using RoR2.UI;
using UnityEngine;

namespace PriraTix
{
	public class BatteryObjectiveTracker : ObjectivePanelController.ObjectiveTracker
	{
		public int batteriesRequired;
		private BatteryContainerInteraction container;

		public override string GenerateString()
		{
			if (!container)
			{
				container = (BatteryContainerInteraction)this.sourceDescriptor.source;
			}
			return Language.GetStringFormatted("OBJECTIVE_BATTERIES_INSERTED_TOKEN", Mathf.Abs((container.required - BatteryContainerInteraction.maxRequired)), BatteryContainerInteraction.maxRequired);
		}

		public override bool IsDirty()
		{
			if (!container)
			{
				container = (BatteryContainerInteraction)this.sourceDescriptor.source;
			}
			return container.required != batteriesRequired;
		}
	}
}

/*
 * An objective panel line for the fuel bank. It resolves the bank from its source descriptor on
 * first use and formats the inserted count against maxRequired.
 */
using RoR2;
using RoR2.UI;
using UnityEngine;

namespace BribeVel
{
	public class BatteryObjectiveTracker : ObjectivePanelController.ObjectiveTracker
	{
        public override string GenerateString()
		{
			if (!container)
			{
				container = (BatteryContainerInteraction)sourceDescriptor.source;
			}
			return string.Format(Language.GetString("OBJECTIVE_BATTERIES_INSERTED_TOKEN"), Mathf.Abs((container.required - BatteryContainerInteraction.maxRequired)), BatteryContainerInteraction.maxRequired );
		}

		public override bool IsDirty()
		{
			if (!container)
			{
				container = (BatteryContainerInteraction)sourceDescriptor.source;
			}
			// Reports dirty whenever the bank's required differs from batteriesRequired.
			return container.required != batteriesRequired;
		}

		public int batteriesRequired;

		private BatteryContainerInteraction container;

	}
}

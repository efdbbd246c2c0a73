/*
 * Objective-panel line showing how many batteries the source container has received out of
 * maxRequired. The container is read lazily from the descriptor's source, and IsDirty asks for a
 * redraw whenever its required differs from batteriesRequired.
 */
using System.Text;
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
                container = (BatteryContainerInteraction)sourceDescriptor.source;
            }
            return string.Format(Language.GetString("OBJECTIVE_BATTERIES_INSERTED_TOKEN"), Mathf.Abs(container.required - BatteryContainerInteraction.maxRequired), BatteryContainerInteraction.maxRequired);
        }

        public override bool IsDirty()
        {
            if (!container)
            {
                container = (BatteryContainerInteraction)sourceDescriptor.source;
            }
            return container.required != batteriesRequired;
        }
    }
}

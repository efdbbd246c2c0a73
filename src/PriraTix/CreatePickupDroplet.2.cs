/*
 * Spawns one pickup droplet on the server, choosing the pickup from dropType and launching it from
 * dropTarget with dropForce turned into world space. Begin is hooked to the OnBegin event while
 * the component is enabled, so raising OnBegin spawns the drop.
 */
using MonoMod.Cil;
using System;
using UnityEngine;
using UnityEngine.Networking;
namespace PriraTix
{
    public class CreatePickupDroplet : MonoBehaviour
    {
        public DropletTypes dropType = DropletTypes.None;

        public Transform dropTarget;

        public Vector3 dropForce = new Vector3(0, 20, 7);

        public event Action<bool> OnBegin;

        public void Begin(bool b)
        {
            // Clients do nothing here; only the server creates the droplet.
            if (NetworkServer.active)
            {

                RoR2.PickupIndex pickupIndex;

                switch (dropType)
                {
                    case DropletTypes.Relic:
                        pickupIndex = RoR2.PickupCatalog.FindPickupIndex(VF2ContentPackProvider.relicOfVolatilityDef.itemIndex);
                        break;
                    case DropletTypes.FuelCell:
                        pickupIndex = RoR2.PickupCatalog.FindPickupIndex(RoR2.RoR2Content.Items.EquipmentMagazine.itemIndex);
                        break;
                    case DropletTypes.RelicEmpty:
                        pickupIndex = RoR2.PickupCatalog.FindPickupIndex(VF2ContentPackProvider.emptyRelicDef.itemIndex);
                        break;
                    case DropletTypes.SagesBook:
                        pickupIndex = RoR2.PickupCatalog.FindPickupIndex(VF2ContentPackProvider.sagesBookDef.itemIndex);
                        break;

                    default:
                        // None, and any value without a case, maps to PickupIndex.none.
                        pickupIndex = RoR2.PickupIndex.none;
                        break;
                }

                // TransformVector applies the object's rotation and scale. With no rotation and
                // unit scale, the default (0, 20, 7) pushes 20 along local y and 7 along forward.
                // dropTarget must be assigned for its position to be read.
                RoR2.PickupDropletController.CreatePickupDroplet(new RoR2.UniquePickup(pickupIndex), dropTarget.position, transform.TransformVector(dropForce));
            }
        }

        public void OnEnable()
        {
            // Adding in OnEnable and removing in OnDisable keeps a single subscription per enable,
            // so a re-enabled component does not run Begin twice.
            OnBegin += Begin;
        }

        public void OnDisable()
        {
            OnBegin -= Begin;
        }
    }
}

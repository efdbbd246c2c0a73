/*
 * On the server, spawns a pickup droplet at dropTarget, choosing the pickup from dropType and
 * launching it with dropForce rotated and scaled by this object's transform; Begin is attached to
 * the OnBegin event while the component is enabled.
 */
using RoR2;
using System;
using UnityEngine;
using Random = UnityEngine.Random;
using UnityEngine.Networking;
using KinematicCharacterController;

namespace PriraTix
{
    public class CreatePickupDroplet : MonoBehaviour
    {
        public Transform dropTarget;
        public DropletTypes dropType = DropletTypes.None;
        /// <summary>
        /// Expressed in this object's local space; Begin converts it to world space before use.
        /// </summary>
        public Vector3 dropForce = new Vector3(0, 20, 7);

        public event Action<bool> OnBegin;
        public void Begin(bool b)
        {
            // Droplets are created only on the server; on clients Begin does nothing.
            if (NetworkServer.active)
            {
                RoR2.PickupIndex index;
                // Maps each droplet type to a pickup index from its item def; any other value,
                // including None, falls to PickupIndex.none.
                switch (dropType)
                {
                    case DropletTypes.Relic:
                        index = PickupCatalog.FindPickupIndex(VF2ContentPackProvider.relicOfVolatilityDef.itemIndex);
                        break;
                    case DropletTypes.FuelCell:
                        index = PickupCatalog.FindPickupIndex(RoR2Content.Items.EquipmentMagazine.itemIndex);
                        break;
                    case DropletTypes.RelicEmpty:
                        index = PickupCatalog.FindPickupIndex(VF2ContentPackProvider.emptyRelicDef.itemIndex);
                        break;
                    case DropletTypes.SagesBook:
                        index = PickupCatalog.FindPickupIndex(VF2ContentPackProvider.sagesBookDef.itemIndex);
                        break;
                    default:
                        index = RoR2.PickupIndex.none;
                        break;
                }

                // TransformVector applies rotation and scale: with an unrotated transform of scale
                // 2, the default force (0, 20, 7) becomes (0, 40, 14).
                RoR2.PickupDropletController.CreatePickupDroplet(new UniquePickup(index), dropTarget.position, this.transform.TransformVector(dropForce), false);
            }
            
        }

        public void OnEnable()
        {
            // Paired with OnDisable, so Begin is attached to OnBegin only while this component is
            // enabled.
            this.OnBegin += this.Begin;
        }

        public void OnDisable()
        {
            this.OnBegin -= this.Begin;
        }
    }

}

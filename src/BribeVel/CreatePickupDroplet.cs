/*
 * Spawns one pickup droplet at dropTarget, moving upward at dropForce, with the pickup chosen by
 * dropType.
 */
using System;
using UnityEngine;
using RoR2;


namespace BribeVel
{
	public class CreatePickupDroplet : MonoBehaviour
	{
		public event Action<bool> onBegin;

		public void Begin(bool b)
		{
			PickupIndex pickupIndex = PickupIndex.none;
			switch (this.dropType)
			{
				// None leaves PickupIndex.none, which is still passed to the droplet call.
				case CreatePickupDroplet.DropletTypes.None:
					break;
				case CreatePickupDroplet.DropletTypes.FuelCell:
					pickupIndex = PickupCatalog.FindPickupIndex(RoR2Content.Items.EquipmentMagazine.itemIndex);
					break;
				case CreatePickupDroplet.DropletTypes.Relic:
					pickupIndex = PickupCatalog.FindPickupIndex(VF2ContentPackProvider.relicOfVolatilityDef.itemIndex);
					break;
			}
			// With the default dropForce of 20 the launch velocity is (0, 20, 0).
			PickupDropletController.CreatePickupDroplet(pickupIndex, this.dropTarget.position, Vector3.up * this.dropForce);
		}
		public void OnEnable()
		{
			// While enabled, raising onBegin spawns a droplet; OnDisable removes the handler.
			this.onBegin += this.Begin;
		}

		public void OnDisable()
		{
			this.onBegin -= this.Begin;
		}



		public CreatePickupDroplet.DropletTypes dropType = CreatePickupDroplet.DropletTypes.None;

		public Transform dropTarget;

		public float dropForce = 20f;


	}
}

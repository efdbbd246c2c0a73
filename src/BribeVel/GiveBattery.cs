/*
 * Feeds one fuel cell into the target bank, or hands off to the onBegin UnityEvent.
 */
using EntityStates;
using UnityEngine;
using RoR2;
using UnityEngine.Networking;
using UnityEngine.Events;

namespace BribeVel
{
	public class GiveBattery : MonoBehaviour
	{
		public void Begin()
		{
			// With the share flag set and more than one player, the cell goes straight in: one
			// cell taken, then Begin or a cycle sound, plus an orb from this object to the bank.
			if(VF2Plugin.isInstalledShareSuite == true && PlayerCharacterMasterController.instances.Count > 1)
			{
				target.required--;
				if (target.required <= 0)
				{
					target.Begin();
				}
				else
				{
					Util.PlaySound("Play_env_hiddenLab_laptop_button_cycle", target.gameObject);
				}

				PurchaseInteraction.CreateItemTakenOrb(this.gameObject.transform.position, target.gameObject, RoR2Content.Items.EquipmentMagazine.itemIndex);
			}
            else
            {
				// If no onBegin event is assigned, it logs a warning and returns without inserting
				// anything.
				if (onBegin == null)
				{
					Debug.LogWarning("[VF2Plugin]: GiveBattery.Begin(): onBegin event is null!");
					return;
				}
				this.onBegin.Invoke();
			}
			
		}
		public void PlayActivateSound()
		{
			Util.PlaySound("Play_env_teleporter_active_button", gameObject);
		}
		public UnityEvent onBegin;

		public BatteryContainerInteraction target;
	}
}

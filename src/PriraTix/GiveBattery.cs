using RoR2;
using UnityEngine;

namespace PriraTix
{
	public class GiveBattery : MonoBehaviour
	{
		public UnityEngine.Events.UnityEvent onBegin;

		//for interacting with sharesuite
		public BatteryContainerInteraction target;

		/// <summary>
		/// With ShareSuite installed and more than one player, each hand-in counts down the target
		/// directly instead of raising onBegin; a full (activated) target takes no more.
		/// </summary>
		public void Begin()
		{
			if(ForgottenRelics.Main.isInstalledShareSuite && PlayerCharacterMasterController.instances.Count>1)
			{
				if (target.activated) return;
				target.Networkrequired = target.required - 1;
				// required is read after the decrement. For example, 1 becomes 0 and starts the
				// target, while 3 becomes 2 and only plays the cycle sound.
				if(target.required>0)
				{
					Util.PlaySound("Play_env_hiddenLab_laptop_button_cycle", target.gameObject);
				}
				else
				{
					target.Begin();
				}

				// The orb is a visual flight from this object to the target, shown on every
				// hand-in.
				PurchaseInteraction.CreateItemTakenOrb(gameObject.transform.position, target.gameObject, RoR2Content.Items.EquipmentMagazine.itemIndex);
			}
			else
			{
				if (onBegin == null)
				{
					Debug.LogWarning("[VF2Plugin]: GiveBattery.Begin(): onBegin event is null!");
					return;
				}
				onBegin.Invoke();
			}
		}

		public void PlayActivateSound()
		{
			Util.PlaySound("Play_env_teleporter_active_button", this.gameObject);
		}
	}
}

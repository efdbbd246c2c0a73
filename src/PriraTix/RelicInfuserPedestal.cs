using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace PriraTix;
/// <summary>
/// Individual Relic Infuser pedestal controlled by the larger RelicInfuser object.<br/>
/// Mostly used to assist with producing the pickup selector.<br/>
/// </summary>
public class RelicInfuserPedestal : PickupPickerController, IDisplayNameProvider, IInteractable
{
	public ItemIndex placedItem = ItemIndex.None;
	public RelicInfuser mainComponent;
	
	/// <summary>
	/// An empty pedestal opens the picker; an occupied one drops its item upward as a pickup and
	/// becomes empty.
	/// </summary>
	public new void OnInteractionBegin(Interactor activator)
	{
		if (placedItem == ItemIndex.None)
		{
			base.OnInteractionBegin(activator);
			return;
		}
		UniquePickup infuserItem = new UniquePickup(PickupCatalog.FindPickupIndex(placedItem));
		PickupDropletController.CreatePickupDroplet(infuserItem, base.transform.position, Vector3.up * 10f, false);
		placedItem = ItemIndex.None;
	}
	
	public string GetDisplayName()
	{
		return "Infuser Pedestal";
	}
}

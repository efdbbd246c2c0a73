using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace PriraTix;
/// <summary>
/// Main controller for the Relic Infuser.<br/>
/// Coordinates its pedestals and begins the infusion.<br/>
/// </summary>
public class RelicInfuser : RelicInfuserPedestal, IInteractable, IDisplayNameProvider
{
	public RelicInfuserPedestal[] pedestals = new RelicInfuserPedestal[0];
	/// <summary>
	/// If any linked pedestal or this one is empty, this behaves like an ordinary pedestal;
	/// infusion starts only when every pedestal, including this one, holds an item.
	/// </summary>
	public new void OnInteractionBegin(Interactor activator)
	{
		foreach (RelicInfuserPedestal otherPedestal in pedestals)
		{
			if (otherPedestal.placedItem == ItemIndex.None)
			{
				base.OnInteractionBegin(activator);
				return;
			}
		}
		if (placedItem == ItemIndex.None)
		{
			base.OnInteractionBegin(activator);
			return;
		}
		
		BeginInfusion();
	}
	
	public void BeginInfusion()
	{
	}

	public string GetDisplayName()
	{
		return "Relic Infuser";
	}
}

/*
 * Watches from the server side and broadcasts a chat message once at least four registered
 * pedestals report activated, then disables itself.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;
using System.Collections.Generic;

namespace PriraTix;
/// <summary>
/// Controller for the Terminus event, coordinates the pedestals.<br/>
/// </summary>
public class SatelliteEventController : NetworkBehaviour
{
	/// <summary>
	/// Filled from outside, e.g. by RandomIslandController when it spawns a pedestal.
	/// </summary>
	public List<SlumberingPedestalInteraction> pedestals = new List<SlumberingPedestalInteraction>();

	public UnityEvent actionActivatedServer;

	public UnityEvent actionActivatedClient;

	private void FixedUpdate()
	{
		if (!NetworkServer.active)
		{
			return;
		}
		
		int activatedCount = 0;
		// Counts the activated pedestals.
		foreach (SlumberingPedestalInteraction slumberingPedestalInteraction in pedestals)
		{
			if (slumberingPedestalInteraction.syncActivated)
			{
				activatedCount++;
			}
		}
		if (activatedCount >= 4)
		{
			Chat.SendBroadcastChat(new Chat.SimpleChatMessage
			{
				baseToken = "FORGOTTENRELICS_WIPMESSAGE"
			});
			// Disabling stops FixedUpdate, so the message is sent only once.
			base.enabled = false;
		}
	}
}

/*
 * Gives any CharacterBody inside the trigger a one-second ClayGoo buff, renewed on every physics
 * step while it stays.
 */
using UnityEngine;
using RoR2;

namespace PriraTix
{
	public class GoolakeDOTZone : MonoBehaviour
	{
		private void OnTriggerStay(Collider other)
		{
			CharacterBody body = other.GetComponent<CharacterBody>();
			if (body)
			{
				body.AddTimedBuff(RoR2Content.Buffs.ClayGoo, 1f);
			}
		}
	}
}

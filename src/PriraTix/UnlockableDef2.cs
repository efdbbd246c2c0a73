/*
 * Adds an asset-menu entry that creates UnlockableDef assets with no extra members.
 */
using RoR2;
using UnityEngine;

namespace PriraTix
{
	[CreateAssetMenu(menuName = "SyneRel/UnlockableDef2", fileName = "UnlockableDef2", order = 1)]
	public class UnlockableDef2 : UnlockableDef
	{
	}
}

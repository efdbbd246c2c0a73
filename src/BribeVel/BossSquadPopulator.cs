/*
 * Adds combat director credit and spawns a charge effect for a boss encounter.
 */
using EntityStates;
using UnityEngine;
using RoR2;
using UnityEngine.Networking;
using RoR2.Navigation;

namespace BribeVel
{
	[RequireComponent(typeof(CreatePickupDroplet))]
	public class BossSquadPopulator : MonoBehaviour
	{

		public void Begin()
		{
			// Credit grows with the square root of difficulty. A coefficient of 4 gives 600 × 2 =
			// 1200 credits added to target.
			target.monsterCredit += (int)(600f * Mathf.Pow(RoR2.Run.instance.compensatedDifficultyCoefficient, 0.5f));
		}
		public void End()
		{
			// Clones a child object of the lunar teleporter prefab and parents it at effectBase.
			GameObject chargeEffect = UnityEngine.GameObject.Instantiate<GameObject>(Resources.Load<GameObject>("prefabs/networkedobjects/teleporters/LunarTeleporter Variant").transform.GetChild(0).GetChild(6).GetChild(8).gameObject);
			chargeEffect.transform.SetParent(effectBase);
			chargeEffect.transform.localPosition = Vector3.zero;
			chargeEffect.transform.localRotation = Quaternion.identity;
			chargeEffect.SetActive(true);
		}

		public CombatDirector target;

		public Transform effectBase;


	}
}

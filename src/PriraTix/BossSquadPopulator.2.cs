/*
 * Adds monster credit to the target CombatDirector when Begin runs and plays a completion sound at
 * End; Unity requires a CreatePickupDroplet on the same object.
 */
using MonoMod.Cil;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
namespace PriraTix
{
    [RequireComponent(typeof(CreatePickupDroplet))]
    public class BossSquadPopulator : MonoBehaviour
    {
        public CombatDirector target;

        public Transform effectBase;

        public void Begin()
        {
            // Credit scales with the square root of the difficulty coefficient and is truncated to
            // an int: a coefficient of 4 gives 600 × 2 = 1200.
            target.monsterCredit += (int)(600f * Mathf.Pow(Run.instance.compensatedDifficultyCoefficient, 0.5f));
        }

        public void End()
        {
            Util.PlaySound("Play_UI_teleporter_event_complete", gameObject);
        }
    }
}

/*
 * Adds monster credit to the assigned combat director when Begin is called, scaled by the run's
 * compensated difficulty, and plays a completion sound on End; Unity requires a
 * CreatePickupDroplet on the same object.
 */
using RoR2;
using System;
using UnityEngine;
using Random = UnityEngine.Random;
using UnityEngine.Networking;
using KinematicCharacterController;

namespace PriraTix
{
    [RequireComponent(typeof(CreatePickupDroplet))]
    public class BossSquadPopulator : MonoBehaviour
    {
        public CombatDirector target;
        public Transform effectBase;

        public void Begin()
        {
            // Credit is 600 times the square root of the coefficient, truncated to int: a
            // coefficient of 4 gives 1200, and 2.25 gives 900.
            target.monsterCredit += (int)(600f * Mathf.Pow(Run.instance.compensatedDifficultyCoefficient, 0.5f));
        }

        public void End()
        {
            Util.PlaySound("Play_UI_teleporter_event_complete", this.gameObject);
        }
    }
}

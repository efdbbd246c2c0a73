/*
 * An AI ownership that adopts a new owner when it has none or its owner is out of lives. Before
 * the base update runs, it picks the nearest living team member whose body name token is
 * BRASSMONOLITH_BODY_NAME.
 */
using MonoMod.Cil;
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;

namespace BellTowerCSharp
{
    public class BellAutomaticAIOwnership : AIOwnership
    {
        public new void FixedUpdate()
        {
            if ((!this.ownerMaster || this.ownerMaster.IsDeadAndOutOfLivesServer()) && base.GetComponent<CharacterMaster>())
            {
                CharacterMaster characterMaster = base.GetComponent<CharacterMaster>();
                GameObject bodyObject = characterMaster.GetBodyObject();
                // Distance is measured from the body if there is one, and otherwise from the
                // master's own transform; squared distances rank the same without a square root.
                Vector3 position = bodyObject ? bodyObject.transform.position : base.transform.position;
                float bestDistanceSqr = float.PositiveInfinity;
                foreach (TeamComponent teamComponent in TeamComponent.GetTeamMembers(characterMaster.teamIndex))
                {
                    if (teamComponent.body && teamComponent.body.baseNameToken == "BRASSMONOLITH_BODY_NAME" && teamComponent.body.master && !teamComponent.body.master.IsDeadAndOutOfLivesServer())
                    {
                        float distanceSqr = Vector3.SqrMagnitude(teamComponent.gameObject.transform.position - position);
                        if (distanceSqr < bestDistanceSqr)
                        {
                            bestDistanceSqr = distanceSqr;
                            ownerMaster = teamComponent.body.master;
                        }
                    }
                }
            }
            base.FixedUpdate();
        }
    }
}

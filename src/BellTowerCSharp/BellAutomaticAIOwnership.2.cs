/*
 * Keeps an AI-owned master tied to a living monolith. While ownerMaster is missing or dead with no
 * lives left, each fixed step scans its own team for bodies named BRASSMONOLITH_BODY_NAME whose
 * master still lives, takes the nearest one as owner, and then runs the base AIOwnership step.
 */
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;
using UnityEngine.Networking;

namespace BellTowerCSharp
{
    public class BellAutomaticAIOwnership : AIOwnership
    {
        public void FixedUpdate()
        {
            if (!ownerMaster || ownerMaster.IsDeadAndOutOfLivesServer())
            {
                if (GetComponent<CharacterMaster>())
                {
                    CharacterMaster self = GetComponent<CharacterMaster>();

                    GameObject body = self.GetBodyObject();
                    // Distances are measured from the master's body, or from the master's own
                    // transform when it has no body.
                    Vector3 origin = body ? body.transform.position : transform.position;
                    float bestDistanceSqr = float.PositiveInfinity;

                    foreach(TeamComponent teamComponent in TeamComponent.GetTeamMembers(self.teamIndex))
                    {
                        if(teamComponent.body && teamComponent.body.baseNameToken == "BRASSMONOLITH_BODY_NAME" && teamComponent.body.master && !teamComponent.body.master.IsDeadAndOutOfLivesServer())
                        {
                            // Squared distances keep the same order as real ones. If no monolith
                            // qualifies, ownerMaster keeps its old value.
                            float distanceSqr = Vector3.SqrMagnitude(teamComponent.gameObject.transform.position - origin);
                            if(distanceSqr < bestDistanceSqr)
                            {
                                bestDistanceSqr = distanceSqr;
                                ownerMaster = teamComponent.body.master;
                            }
                        }
                    }
                }
            }
            base.FixedUpdate();
        }
    }
}

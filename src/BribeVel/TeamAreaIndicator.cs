/*
 * Replaces each indicator's team materials with one shared table. The table is built from a loaded
 * projectile prefab's indicator the first time any instance wakes, and later instances reuse the
 * same array.
 */
using UnityEngine;
using RoR2;

namespace BribeVel
{
    public class TeamAreaIndicator : RoR2.TeamAreaIndicator
    {
        public static TeamMaterialPair[] defaultPairs;

        public void Awake()
        {
            // Because of this static null check, the prefab is loaded only while the shared table
            // is still unset.
            if (defaultPairs == null)
            {
                RoR2.TeamAreaIndicator referenceTeamAreaIndicator = Resources.Load<GameObject>("prefabs/projectiles/titanprefistprojectile").transform.GetChild(0).GetComponent<RoR2.TeamAreaIndicator>();
                // Only Player gets the reference's second material; Monster, Lunar and Void all
                // share its first.
                defaultPairs = new TeamMaterialPair[4]
                {
                    new TeamMaterialPair() { teamIndex = TeamIndex.Monster, sharedMaterial = referenceTeamAreaIndicator.teamMaterialPairs[0].sharedMaterial },
                    new TeamMaterialPair() { teamIndex = TeamIndex.Player, sharedMaterial = referenceTeamAreaIndicator.teamMaterialPairs[1].sharedMaterial },
                    new TeamMaterialPair() { teamIndex = TeamIndex.Lunar, sharedMaterial = referenceTeamAreaIndicator.teamMaterialPairs[0].sharedMaterial },
                    new TeamMaterialPair() { teamIndex = TeamIndex.Void, sharedMaterial = referenceTeamAreaIndicator.teamMaterialPairs[0].sharedMaterial },
                };
            }
            this.teamMaterialPairs = defaultPairs;
        }
    }
}

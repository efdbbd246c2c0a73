/*
 * Replaces a team area indicator's team materials with one shared table. The table is built on the
 * first Awake from a projectile prefab's indicator: Player uses its second material, and Monster,
 * Lunar and Void use its first.
 */
using System;
using System.Linq;
using RoR2;
using UnityEngine;

public class TeamAreaIndicator : RoR2.TeamAreaIndicator
{
    public static TeamMaterialPair[] defaultPairs;

    /// <summary>
    /// Declared with new, so this Awake hides the base class's Awake.
    /// </summary>
    public new void Awake()
    {
        //Load the defaults from the Titan fist projectile
        if(defaultPairs == null)
        {
            // Expects the prefab's first child to carry an indicator with at least two material
            // pairs.
            RoR2.TeamAreaIndicator teamAreaIndicator = Resources.Load<GameObject>("prefabs/projectiles/titanprefistprojectile").transform.GetChild(0).GetComponent<RoR2.TeamAreaIndicator>();
            defaultPairs = new TeamMaterialPair[]
            {
                new TeamMaterialPair
                {
                    teamIndex = TeamIndex.Monster,
                    sharedMaterial = teamAreaIndicator.teamMaterialPairs[0].sharedMaterial
                },
                new TeamMaterialPair
                {
                    teamIndex = TeamIndex.Player,
                    sharedMaterial = teamAreaIndicator.teamMaterialPairs[1].sharedMaterial
                },
                new TeamMaterialPair
                {
                    teamIndex = TeamIndex.Lunar,
                    sharedMaterial = teamAreaIndicator.teamMaterialPairs[0].sharedMaterial
                },
                new TeamMaterialPair
                {
                    teamIndex = TeamIndex.Void,
                    sharedMaterial = teamAreaIndicator.teamMaterialPairs[0].sharedMaterial
                }
            };
        }

        // Every instance is given the same array reference, so changing one entry changes it for
        // all of them.
        teamMaterialPairs = defaultPairs;
    }
}

// Stand-in for the game (RoR2.TeleportHelper): finds a safe spot for a character near a position,
// on the stage's ground node graph. Not the game (see README).
using RoR2.Navigation;
using UnityEngine;

namespace RoR2
{
    public static class TeleportHelper
    {
        /// <summary>A ground node near the foot position that the body's hull may stand on (one of
        /// the nodes within 10 m of the closest, picked with rng), or null when the stage has no
        /// ground nodes.</summary>
        public static Vector3? FindSafeTeleportDestination(Vector3 characterFootPosition, CharacterBody characterBodyOrPrefabComponent, Xoroshiro128Plus rng)
        {
            NodeGraph graph = SceneInfo.instance ? SceneInfo.instance.groundNodes : null;
            if (!graph) return null;
            HullClassification hull = characterBodyOrPrefabComponent ? characterBodyOrPrefabComponent.hullClassification : HullClassification.Human;
            NodeIndex closest = graph.FindClosestNode(characterFootPosition, hull);
            if (!graph.GetNodePosition(closest, out Vector3 closestPosition)) return null;
            var near = graph.FindNodesInRange(closestPosition, 0f, 10f, (HullMask)(1 << (int)hull));
            NodeIndex pick = near.Count > 0 && rng != null ? near[rng.RangeInt(0, near.Count)] : closest;
            return graph.GetNodePosition(pick, out Vector3 position) ? position : closestPosition;
        }
    }
}

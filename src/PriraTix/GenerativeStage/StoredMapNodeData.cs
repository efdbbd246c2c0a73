/*
 * Stores one navigation node as an asset: position, hull and flag data, a gate name, and links.
 * Unlike WorkingMapNodeData, each link points at the connecting node asset itself instead of an
 * index.
 */
using RoR2;
using RoR2.Navigation;
using System.Collections.Generic;
using UnityEngine;

namespace PriraTix.GenerativeStage
{
    [System.Serializable]
    public class StoredMapNodeData : ScriptableObject
    {
        [System.Serializable]
        public struct MapNodeLinkData
        {
            [SerializeReference]
            public StoredMapNodeData connectingNode;
            public float distanceScore;
            public string gateName;
            public int hullMask;
            public int jumpHullMask;
            public float minJumpHeight;
        }

        [SerializeField]
        public Vector3 position;
        [SerializeField]
        public List<MapNodeLinkData> links;
        [SerializeField]
        public HullMask forbiddenHulls;
        [SerializeField]
        public NodeFlags flags;
        [SerializeField]
        public string gate;
    }
}

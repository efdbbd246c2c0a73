/*
 * Holds one navigation node in plain serializable form, with each link naming its target by index
 * rather than by reference. SettableNodeGraph.SetNodes turns an array of these into graph nodes
 * and links, using localIndex as each link's source and mapNodeDataIndex as its target.
 */
using RoR2;
using RoR2.Navigation;
using System.Collections.Generic;
using UnityEngine;

namespace PriraTix.GenerativeStage
{
    [System.Serializable]
    public class WorkingMapNodeData
    {
        [System.Serializable]
        public class MapNodeLinkData
        {
            [SerializeField]
            public int mapNodeDataIndex;
            [SerializeField]
            public float distanceScore;
            [SerializeField]
            public string gateName;
            [SerializeField]
            public int hullMask;
            [SerializeField]
            public int jumpHullMask;
            [SerializeField]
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
        [SerializeField]
        public int localIndex;

    }
}

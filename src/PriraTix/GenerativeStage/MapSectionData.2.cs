/*
 * Holds one section prefab's ground and air navigation nodes in serialized form, so
 * SectionedSceneInfo can merge them into the stage's graphs. ExtractAllNodes copies both imported
 * NodeGraphs into WorkingMapNodeData arrays whose links use section-local indices.
 * ExtractFromNodeGraph builds the same structure as StoredMapNodeData objects linked by reference.
 */
using System;
using System.Collections.Generic;
using RoR2;
using RoR2.Navigation;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace PriraTix.GenerativeStage
{
    public class MapSectionData : MonoBehaviour
    {
        public NodeGraph importNodeGraphGround;

        public NodeGraph importNodeGraphAir;

        /// <summary>
        /// SectionedSceneInfo treats this many leading nodes of the air array as border nodes that
        /// may link to other sections, so the imported graph must list those nodes first.
        /// </summary>
        public int connectingAirNodes = 16;

        /// <summary>
        /// Same rule for the ground array: with 16, local ground nodes 0 to 15 are the border
        /// candidates.
        /// </summary>
        public int connectingGroundNodes = 16;

        [SerializeField] public WorkingMapNodeData[] localGroundNodeData;

        [SerializeField] public WorkingMapNodeData[] localAirNodeData;

        /// <summary>
        /// Must run while both import graphs are set. SectionedSceneInfo reads the resulting
        /// arrays, not the NodeGraphs.
        /// </summary>
        public void ExtractAllNodes()
        {
            localGroundNodeData = ExtractFromNodeGraph2(importNodeGraphGround, "Ground");
            localAirNodeData = ExtractFromNodeGraph2(importNodeGraphAir, "Air");
        }

        /// <summary>
        /// Works in two passes. The first creates one entry per node with an empty link list; the
        /// second appends each graph link to its A node, pointing at B's index. Every entry must
        /// exist before links are added. Links stay one-way as in the NodeGraph, indices are local
        /// to this section, and jumpHullMask is set to 0 rather than copied.
        /// </summary>
        public WorkingMapNodeData[] ExtractFromNodeGraph2(NodeGraph nodeGraph, string foldername)
        {
            WorkingMapNodeData[] array = new WorkingMapNodeData[nodeGraph.nodes.Length];
            for (int i = 0; i < nodeGraph.nodes.Length; i++)
            {
                NodeGraph.Node node = nodeGraph.nodes[i];
                WorkingMapNodeData workingMapNodeData = new WorkingMapNodeData();
                workingMapNodeData.position = node.position;
                workingMapNodeData.flags = node.flags;
                workingMapNodeData.forbiddenHulls = node.forbiddenHulls;
                // The gate is stored as a name rather than an index, because each NodeGraph has
                // its own gateNames table.
                workingMapNodeData.gate = nodeGraph.gateNames[node.gateIndex];
                workingMapNodeData.links = new List<WorkingMapNodeData.MapNodeLinkData>();
                array[i] = workingMapNodeData;
            }
            for (int j = 0; j < nodeGraph.links.Length; j++)
            {
                NodeGraph.Link link = nodeGraph.links[j];
                WorkingMapNodeData.MapNodeLinkData item = new WorkingMapNodeData.MapNodeLinkData
                {
                    distanceScore = link.distanceScore,
                    gateName = nodeGraph.gateNames[link.gateIndex],
                    hullMask = link.hullMask,
                    jumpHullMask = 0,
                    minJumpHeight = link.minJumpHeight,
                    mapNodeDataIndex = link.nodeIndexB.nodeIndex
                };
                array[link.nodeIndexA.nodeIndex].links.Add(item);
            }
            return array;
        }

        /// <summary>
        /// Does the same two-pass copy, but each node is a new ScriptableObject named Node0, Node1
        /// and so on. Each link points at its target node object rather than an index, and it keeps
        /// the link's jumpHullMask.
        /// </summary>
        public StoredMapNodeData[] ExtractFromNodeGraph(NodeGraph nodeGraph, string foldername)
        {
            StoredMapNodeData[] array = new StoredMapNodeData[nodeGraph.nodes.Length];
            for (int i = 0; i < nodeGraph.nodes.Length; i++)
            {
                NodeGraph.Node node = nodeGraph.nodes[i];
                StoredMapNodeData storedMapNodeData = ScriptableObject.CreateInstance<StoredMapNodeData>();
                storedMapNodeData.position = node.position;
                storedMapNodeData.flags = node.flags;
                storedMapNodeData.forbiddenHulls = node.forbiddenHulls;
                storedMapNodeData.gate = nodeGraph.gateNames[node.gateIndex];
                storedMapNodeData.links = new List<StoredMapNodeData.MapNodeLinkData>();
                storedMapNodeData.name = "Node" + i;
                array[i] = storedMapNodeData;
            }
            for (int j = 0; j < nodeGraph.links.Length; j++)
            {
                NodeGraph.Link link = nodeGraph.links[j];
                StoredMapNodeData.MapNodeLinkData item = new StoredMapNodeData.MapNodeLinkData
                {
                    distanceScore = link.distanceScore,
                    gateName = nodeGraph.gateNames[link.gateIndex],
                    hullMask = link.hullMask,
                    jumpHullMask = link.jumpHullMask,
                    minJumpHeight = link.minJumpHeight,
                    connectingNode = array[link.nodeIndexB.nodeIndex]
                };
                array[link.nodeIndexA.nodeIndex].links.Add(item);
            }
            return array;
        }
    }
}

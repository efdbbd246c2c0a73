/*
 * Holds one section prefab's ground and air navigation nodes, copied out of RoR2 NodeGraph assets
 * into arrays that SectionedSceneInfo later transforms and merges into the stage-wide graphs. Each
 * extractor copies every node first and then walks the links, attaching each link to its source
 * node so that link targets can refer to nodes already built.
 */
using RoR2.Navigation;
using System.Collections.Generic;
using UnityEngine;

namespace PriraTix.GenerativeStage
{
	public class MapSectionData : MonoBehaviour
	{
		/// <summary>
		/// BuildFromSmallerNodegraphs treats this many leading nodes of each array as border nodes
		/// that may link to other sections.
		/// </summary>
		public int connectingAirNodes = 16;
		public int connectingGroundNodes = 16;

		public NodeGraph importNodeGraphGround;

		public NodeGraph importNodeGraphAir;

		[SerializeField]
		public WorkingMapNodeData[] localGroundNodeData;

		[SerializeField]
		public WorkingMapNodeData[] localAirNodeData;

		public void ExtractAllNodes()
		{
			// BuildGraphs reads these two arrays, so they must be filled before the scene info
			// builds its graphs.
			localGroundNodeData = ExtractFromNodeGraph2(importNodeGraphGround, "Ground");
			localAirNodeData = ExtractFromNodeGraph2(importNodeGraphAir, "Air");
		}

		public WorkingMapNodeData[] ExtractFromNodeGraph2(NodeGraph nodeGraph, string foldername)
		{
			WorkingMapNodeData[] array = new WorkingMapNodeData[nodeGraph.nodes.Length];
			for (int i = 0; i < nodeGraph.nodes.Length; i++)
			{
				NodeGraph.Node node = nodeGraph.nodes[i];
				var workingMapNodeData = new WorkingMapNodeData();
				workingMapNodeData.position = node.position;
				workingMapNodeData.flags = node.flags;
				workingMapNodeData.forbiddenHulls = node.forbiddenHulls;
				// Positions stay in the graph's own space; the merge rotates and offsets them per
				// section.
				workingMapNodeData.gate = nodeGraph.gateNames[node.gateIndex];
				workingMapNodeData.links = new List<WorkingMapNodeData.MapNodeLinkData>();
				array[i] = workingMapNodeData;
			}

			for (int j = 0; j < nodeGraph.links.Length; j++)
			{
				NodeGraph.Link link = nodeGraph.links[j];
				// Each link is stored once, on node A, with node B's array index; jumpHullMask is
				// set to 0 rather than copied.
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

		public StoredMapNodeData[] ExtractFromNodeGraph(NodeGraph nodeGraph, string foldername)
		{
			StoredMapNodeData[] array = new StoredMapNodeData[nodeGraph.nodes.Length];
			for (int i = 0; i < nodeGraph.nodes.Length; i++)
			{
				NodeGraph.Node node = nodeGraph.nodes[i];

				// Here each node becomes its own ScriptableObject named by its index, and links
				// point at node objects instead of indices.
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
				var item = new StoredMapNodeData.MapNodeLinkData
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

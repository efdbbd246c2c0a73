/*
 * Lets a NodeGraph asset be filled at runtime from WorkingMapNodeData. SetNodes clears the graph
 * and copies each node in input order. It appends each node's links to one shared link array,
 * assigns both arrays, and then calls OnNodeCountChanged and RebuildBlockMap.
 */
using RoR2;
using RoR2.Navigation;
using System.Collections.Generic;
using UnityEngine;

namespace PriraTix.GenerativeStage
{
    [CreateAssetMenu(fileName = "sngWS", menuName = "SyneRel/ForgottenRelics/StageGen/SettableNodeGraph", order = 10)]
    public class SettableNodeGraph : NodeGraph
    {
        public void SetNodes(WorkingMapNodeData[] mapNodes) {
            base.Clear();
            List<Node> nodelist = new List<Node>();
            List<Link> linklist = new List<Link>();

            foreach (WorkingMapNodeData node in mapNodes) {
                // Each node's links occupy a contiguous run starting here. Nodes with 2 and then 3
                // links get index and size pairs (0, 2) and (2, 3).
                int linkIndex = linklist.Count;

                for (int i = 0; i < node.links.Count; i++) {
                    WorkingMapNodeData.MapNodeLinkData link = node.links[i];
                    // Links name nodes by localIndex and mapNodeDataIndex, while nodes are stored
                    // in input order. Each node's localIndex must therefore equal its position in
                    // mapNodes. RegisterGateName turns gate names into indices.
                    linklist.Add(new Link {
                        nodeIndexA = new NodeIndex { nodeIndex = node.localIndex },
                        nodeIndexB = new NodeIndex { nodeIndex = link.mapNodeDataIndex },
                        distanceScore = link.distanceScore,
                        minJumpHeight = link.minJumpHeight,
                        hullMask = link.hullMask,
                        jumpHullMask = link.jumpHullMask,
                        gateIndex = RegisterGateName(link.gateName)
                    });
                }

                nodelist.Add(new Node {
                    position = node.position,
                    linkListIndex = new LinkListIndex {
                        index = linkIndex,
                        size = (uint)node.links.Count
                    },
                    forbiddenHulls = node.forbiddenHulls,
                    flags = node.flags,
                    gateIndex = RegisterGateName(node.gate)
                });
            }

            nodes = nodelist.ToArray();
            links = linklist.ToArray();
            PlasmaLog.Log("Stored nodegraph with " + nodes.Length + " nodes, and " + links.Length + " links.");

            OnNodeCountChanged();
            RebuildBlockMap();
        }
    }
}

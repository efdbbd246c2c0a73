/*
 * Rebuilds a navigation node graph from an array of working node records. SetNodes clears the
 * graph, then for each record appends its links to one flat link array and adds a node that points
 * at those links by start index and count. Every gate string is registered to get its gate index.
 * The new arrays replace the old ones before the graph rebuilds its derived data.
 */
using System.Collections.Generic;
using RoR2.Navigation;
using UnityEngine;

namespace PriraTix.GenerativeStage
{
    [CreateAssetMenu(fileName = "sngWS", menuName = "SyneRel/ForgottenRelics/StageGen/SettableNodeGraph", order = 10)]
    public class SettableNodeGraph : NodeGraph
    {
        public void SetNodes(WorkingMapNodeData[] mapNodes)
        {
            Clear();
            List<NodeGraph.Node> nodelist = new List<NodeGraph.Node>();
            List<NodeGraph.Link> linklist = new List<NodeGraph.Link>();
            foreach (WorkingMapNodeData workingMapNodeData in mapNodes)
            {
                // The links of each node are contiguous. For example, a node with 3 links that
                // follows a node with 2 links gets index 2 and size 3.
                int linkIndex = linklist.Count;
                for (int j = 0; j < workingMapNodeData.links.Count; j++)
                {
                    WorkingMapNodeData.MapNodeLinkData link = workingMapNodeData.links[j];
                    // Nodes are stored in mapNodes order, so localIndex and mapNodeDataIndex point
                    // at the right nodes only when they equal positions in mapNodes.
                    linklist.Add(new NodeGraph.Link
                    {
                        nodeIndexA = new NodeGraph.NodeIndex(workingMapNodeData.localIndex),
                        nodeIndexB = new NodeGraph.NodeIndex(link.mapNodeDataIndex),
                        distanceScore = link.distanceScore,
                        minJumpHeight = link.minJumpHeight,
                        hullMask = link.hullMask,
                        jumpHullMask = link.jumpHullMask,
                        gateIndex = this.RegisterGateName(link.gateName)
                    });
                }
                nodelist.Add(new NodeGraph.Node
                {
                    position = workingMapNodeData.position,
                    linkListIndex = new NodeGraph.LinkListIndex
                    {
                        index = linkIndex,
                        size = (uint)workingMapNodeData.links.Count
                    },
                    forbiddenHulls = workingMapNodeData.forbiddenHulls,
                    flags = workingMapNodeData.flags,
                    gateIndex = this.RegisterGateName(workingMapNodeData.gate)
                });
            }
            this.nodes = nodelist.ToArray();
            this.links = linklist.ToArray();
            PlasmaLog.Log("Stored nodegraph with " + this.nodes.Length + " nodes, and " + this.links.Length + " links.");
            // These two calls come after nodes and links are replaced, so the derived data is
            // built from the new arrays.
            base.OnNodeCountChanged();
            base.RebuildBlockMap();
        }
    }
}

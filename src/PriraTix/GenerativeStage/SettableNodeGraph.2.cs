using System.Collections.Generic;
using RoR2.Navigation;
using UnityEngine;

namespace PriraTix.GenerativeStage
{
    [CreateAssetMenu(fileName = "sngWS", menuName = "SyneRel/ForgottenRelics/StageGen/SettableNodeGraph", order = 10)]
    public class SettableNodeGraph : NodeGraph
    {
        /// <summary>
        /// Replaces the whole graph. Each node's links are stored next to each other, and the node
        /// records where they start and how many there are. For example, if earlier nodes have 5
        /// links and this node has 3, its index is 5 and its size is 3. localIndex must equal the
        /// node's position in mapNodes for links to point at the right node.
        /// </summary>
        public void SetNodes(WorkingMapNodeData[] mapNodes)
        {
            Clear();
            List<NodeGraph.Node> list = new List<NodeGraph.Node>();
            List<NodeGraph.Link> list2 = new List<NodeGraph.Link>();
            foreach (WorkingMapNodeData workingMapNodeData in mapNodes)
            {
                int count = list2.Count;
                for (int j = 0; j < workingMapNodeData.links.Count; j++)
                {
                    WorkingMapNodeData.MapNodeLinkData i = workingMapNodeData.links[j];
                    list2.Add(new NodeGraph.Link
                    {
                        nodeIndexA = new NodeGraph.NodeIndex(workingMapNodeData.localIndex),
                        nodeIndexB = new NodeGraph.NodeIndex(i.mapNodeDataIndex),
                        distanceScore = i.distanceScore,
                        minJumpHeight = i.minJumpHeight,
                        hullMask = i.hullMask,
                        jumpHullMask = i.jumpHullMask,
                        gateIndex = this.RegisterGateName(i.gateName)
                    });
                }
                list.Add(new NodeGraph.Node
                {
                    position = workingMapNodeData.position,
                    linkListIndex = new NodeGraph.LinkListIndex
                    {
                        index = count,
                        size = (uint)workingMapNodeData.links.Count
                    },
                    forbiddenHulls = workingMapNodeData.forbiddenHulls,
                    flags = workingMapNodeData.flags,
                    gateIndex = this.RegisterGateName(workingMapNodeData.gate)
                });
            }
            this.nodes = list.ToArray();
            this.links = list2.ToArray();
            PlasmaLog.Log("Stored nodegraph with " + this.nodes.Length + " nodes, and " + this.links.Length + " links.");
            // The node count and block map are rebuilt after nodes and links are replaced, so
            // lookups use the new data.
            base.OnNodeCountChanged();
            base.RebuildBlockMap();
        }
    }
}

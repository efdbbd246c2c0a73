/*
 * Merges the navigation nodes of every spawned section into one ground and one air node graph for
 * the stage. Awake calls BuildGraphs before the base SceneInfo Awake. BuildGraphs gathers each
 * MapSectionData's node array, border count and transform. BuildFromSmallerNodegraphs then moves
 * the nodes into world space, renumbers their links and joins nearby border nodes, and the result
 * is written into the scene's node graph assets through SettableNodeGraph.SetNodes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using RoR2;
using RoR2.Navigation;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace PriraTix.GenerativeStage
{
    public class SectionedSceneInfo : SceneInfo
    {
        public static int maxHullIndex = 3;

        /// <summary>
        /// Read in list order, so each section's nodes take the next block of indices in the merged
        /// arrays.
        /// </summary>
        [SerializeField] public List<MapSectionData> mapSectionDatas = new List<MapSectionData>(0);

        public WorkingMapNodeData[] groundNodeData;

        public WorkingMapNodeData[] airNodeData;

        /// <summary>
        /// Squared distance below which two border nodes are joined; 15 * 15 = 225, so nodes less
        /// than 15 units apart are linked.
        /// </summary>
        public float connectionSqrDistance = 15f * 15f;

        /// <summary>
        /// The graphs are built first so the node assets already hold the merged nodes when
        /// SceneInfo's own Awake runs.
        /// </summary>
        public void Awake()
        {
            BuildGraphs();
            base.Awake();
        }

        /// <summary>
        /// Runs the same merge twice: once with ground data and connectingGroundNodes, and once
        /// with air data and connectingAirNodes. Fresh lists are made for the air pass so it does
        /// not append to the ground inputs. Section positions and rotations are read from the
        /// transforms at this moment.
        /// </summary>
        public void BuildGraphs()
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            List<WorkingMapNodeData[]> nodeDataSets = new List<WorkingMapNodeData[]>();
            List<int> connectionCounts = new List<int>();
            List<Vector3> positions = new List<Vector3>();
            List<Quaternion> rotations = new List<Quaternion>();
            foreach (MapSectionData mapSectionData in mapSectionDatas)
            {
                nodeDataSets.Add(mapSectionData.localGroundNodeData);
                connectionCounts.Add(mapSectionData.connectingGroundNodes);
                positions.Add(mapSectionData.transform.position);
                rotations.Add(mapSectionData.transform.rotation);
            }
            groundNodeData = BuildFromSmallerNodegraphs(nodeDataSets, positions, rotations, connectionCounts);
            PlasmaLog.Log("Built sectioned ground nodegraph with " + groundNodeData.Length + " nodes.");
            (groundNodesAsset as SettableNodeGraph).SetNodes(groundNodeData);
            nodeDataSets = new List<WorkingMapNodeData[]>();
            connectionCounts = new List<int>();
            positions = new List<Vector3>();
            rotations = new List<Quaternion>();
            foreach (MapSectionData mapSectionData in mapSectionDatas)
            {
                nodeDataSets.Add(mapSectionData.localAirNodeData);
                connectionCounts.Add(mapSectionData.connectingAirNodes);
                positions.Add(mapSectionData.transform.position);
                rotations.Add(mapSectionData.transform.rotation);
            }
            airNodeData = BuildFromSmallerNodegraphs(nodeDataSets, positions, rotations, connectionCounts);
            PlasmaLog.Log("Built sectioned air nodegraph with " + airNodeData.Length + " nodes.");
            (airNodesAsset as SettableNodeGraph).SetNodes(airNodeData);
            PlasmaLog.Log("Built full nodegraph in " + stopwatch.ElapsedMilliseconds + "ms.");
        }

        /// <summary>
        /// Concatenates the sets into one array, moving each node out of section space and giving
        /// it its global index. It then links border nodes from any set that lie close together.
        /// The four lists are parallel, indexed by section, and must have matching counts.
        /// </summary>
        public WorkingMapNodeData[] BuildFromSmallerNodegraphs(List<WorkingMapNodeData[]> nodeDataSets, List<Vector3> sectionPositions, List<Quaternion> sectionRotations, List<int> borderNodes)
        {
            int totalNodeCount = 0;
            foreach (WorkingMapNodeData[] nodeDataSet in nodeDataSets)
            {
                totalNodeCount += nodeDataSet.Length;
            }
            WorkingMapNodeData[] exportNodeData = new WorkingMapNodeData[totalNodeCount];
            List<int> borderNodeIndices = new List<int>();
            int index = 0;
            // offset is the number of nodes in earlier sets, and adding it turns a section-local
            // link target into a global index. For example, with sets of 10 and 6 nodes, node 3 of
            // the second set becomes 13, and its link to local 5 becomes 15.
            int offset = 0;
            for (int i = 0; i < nodeDataSets.Count; i++)
            {
                for (int j = 0; j < nodeDataSets[i].Length; j++)
                {
                    exportNodeData[index] = nodeDataSets[i][j];
                    // Rotates before translating, because the stored position is relative to the
                    // section's origin.
                    exportNodeData[index].position = sectionRotations[i] * exportNodeData[index].position;
                    exportNodeData[index].position += sectionPositions[i];
                    exportNodeData[index].localIndex = index;
                    for (int k = 0; k < exportNodeData[index].links.Count; k++)
                    {
                        exportNodeData[index].links[k].mapNodeDataIndex += offset;
                    }
                    index++;
                    // The first borderNodes[i] nodes of each set become border candidates,
                    // recorded by their global index.
                    if (j < borderNodes[i])
                    {
                        borderNodeIndices.Add(index - 1);
                    }
                }
                offset += nodeDataSets[i].Length;
            }
            string linkLog = "New links added between nodes: ";
            // Every ordered pair of border nodes is tested, including pairs within one section.
            // The already-linked checks mean that once (i, j) is linked, the later (j, i) pass is
            // skipped, so each pair gets exactly one link in each direction.
            foreach (int i in borderNodeIndices)
            {
                foreach (int j in borderNodeIndices)
                {
                    // Skips a node paired with itself and any two nodes at the same spot.
                    if (exportNodeData[i].position == exportNodeData[j].position)
                    {
                        continue;
                    }
                    // For example, nodes 10 apart give 100, which is below 225, so they are
                    // linked; nodes 16 apart give 256 and are not.
                    if (!((exportNodeData[i].position - exportNodeData[j].position).sqrMagnitude < connectionSqrDistance))
                    {
                        continue;
                    }
                    bool alreadyLinked = false;
                    foreach (WorkingMapNodeData.MapNodeLinkData link in exportNodeData[j].links)
                    {
                        if (link.mapNodeDataIndex == exportNodeData[i].localIndex)
                        {
                            alreadyLinked = true;
                            break;
                        }
                    }
                    if (alreadyLinked)
                    {
                        continue;
                    }
                    foreach (WorkingMapNodeData.MapNodeLinkData link in exportNodeData[i].links)
                    {
                        if (link.mapNodeDataIndex == exportNodeData[j].localIndex)
                        {
                            alreadyLinked = true;
                            break;
                        }
                    }
                    if (alreadyLinked)
                    {
                        continue;
                    }
                    linkLog = linkLog + ", " + exportNodeData[j].localIndex + "-" + exportNodeData[i].localIndex;
                    // A hull may use the new link only if neither node forbids that hull.
                    int hullMask = ~(int)exportNodeData[i].forbiddenHulls & ~(int)exportNodeData[j].forbiddenHulls;
                    // Uses the first node's gate if it has one, otherwise the second node's.
                    string linkGate = "";
                    if (exportNodeData[i].gate != "")
                    {
                        linkGate = exportNodeData[i].gate;
                    }
                    else if (exportNodeData[j].gate != "")
                    {
                        linkGate = exportNodeData[j].gate;
                    }
                    // Added in both directions, with the straight-line distance as the score and
                    // no jump requirement.
                    exportNodeData[i].links.Add(new WorkingMapNodeData.MapNodeLinkData
                    {
                        distanceScore = (exportNodeData[i].position - exportNodeData[j].position).magnitude,
                        mapNodeDataIndex = exportNodeData[j].localIndex,
                        hullMask = hullMask,
                        jumpHullMask = 0,
                        gateName = linkGate,
                        minJumpHeight = 0f
                    });
                    exportNodeData[j].links.Add(new WorkingMapNodeData.MapNodeLinkData
                    {
                        distanceScore = (exportNodeData[i].position - exportNodeData[j].position).magnitude,
                        mapNodeDataIndex = exportNodeData[i].localIndex,
                        hullMask = hullMask,
                        jumpHullMask = 0,
                        gateName = linkGate,
                        minJumpHeight = 0f
                    });
                }
            }
            PlasmaLog.Log(linkLog, true);
            return exportNodeData;
        }

        /// <summary>
        /// Sets only bit (int)hull: hull 0 returns 1, and hull 2 returns 4.
        /// </summary>
        public static int ConvertHullClassToMaskBit(HullClassification hull)
        {
            int result = 0;
            for (int i = 0; i <= (int)hull; i++)
            {
                result |= 1 << (int)hull;
            }
            return result;
        }
    }
}

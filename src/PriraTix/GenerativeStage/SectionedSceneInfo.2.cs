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
    /// <summary>
    /// Scene info whose ground and air node graphs are put together at runtime from the placed
    /// sections.
    /// </summary>
    public class SectionedSceneInfo : SceneInfo
    {
        public static int maxHullIndex = 3;

        [SerializeField] public List<MapSectionData> mapSectionDatas = new List<MapSectionData>(0);

        public WorkingMapNodeData[] groundNodeData;

        public WorkingMapNodeData[] airNodeData;

        /// <summary>
        /// Border nodes closer than 15 units (squared, 225) get linked across sections.
        /// </summary>
        public float connectionSqrDistance = 15f * 15f;

        /// <summary>
        /// Graphs are built before the base Awake runs, so the base class sees the merged node
        /// sets.
        /// </summary>
        public void Awake()
        {
            BuildGraphs();
            base.Awake();
        }

        public void BuildGraphs()
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            List<WorkingMapNodeData[]> list = new List<WorkingMapNodeData[]>();
            List<int> list2 = new List<int>();
            List<Vector3> list3 = new List<Vector3>();
            List<Quaternion> list4 = new List<Quaternion>();
            foreach (MapSectionData mapSectionData in mapSectionDatas)
            {
                list.Add(mapSectionData.localGroundNodeData);
                list2.Add(mapSectionData.connectingGroundNodes);
                list3.Add(mapSectionData.transform.position);
                list4.Add(mapSectionData.transform.rotation);
            }
            groundNodeData = BuildFromSmallerNodegraphs(list, list3, list4, list2);
            PlasmaLog.Log("Built sectioned ground nodegraph with " + groundNodeData.Length + " nodes.");
            (groundNodesAsset as SettableNodeGraph).SetNodes(groundNodeData);
            list = new List<WorkingMapNodeData[]>();
            list2 = new List<int>();
            list3 = new List<Vector3>();
            list4 = new List<Quaternion>();
            foreach (MapSectionData mapSectionData2 in mapSectionDatas)
            {
                list.Add(mapSectionData2.localAirNodeData);
                list2.Add(mapSectionData2.connectingAirNodes);
                list3.Add(mapSectionData2.transform.position);
                list4.Add(mapSectionData2.transform.rotation);
            }
            airNodeData = BuildFromSmallerNodegraphs(list, list3, list4, list2);
            PlasmaLog.Log("Built sectioned air nodegraph with " + airNodeData.Length + " nodes.");
            (airNodesAsset as SettableNodeGraph).SetNodes(airNodeData);
            PlasmaLog.Log("Built full nodegraph in " + stopwatch.ElapsedMilliseconds + "ms.");
        }

        /// <summary>
        /// Joins the section graphs into one array, shifting each section's link indices by its
        /// offset, then links nearby border nodes both ways.
        /// </summary>
        public WorkingMapNodeData[] BuildFromSmallerNodegraphs(List<WorkingMapNodeData[]> nodeDataSets, List<Vector3> sectionPositions, List<Quaternion> sectionRotations, List<int> borderNodes)
        {
            int num = 0;
            foreach (WorkingMapNodeData[] nodeDataSet in nodeDataSets)
            {
                num += nodeDataSet.Length;
            }
            WorkingMapNodeData[] array = new WorkingMapNodeData[num];
            List<int> list = new List<int>();
            int num2 = 0;
            int num3 = 0;
            for (int i = 0; i < nodeDataSets.Count; i++)
            {
                for (int j = 0; j < nodeDataSets[i].Length; j++)
                {
                    array[num2] = nodeDataSets[i][j];
                    // Rotates before translating, so node positions follow the transform of the
                    // section that owns them.
                    array[num2].position = sectionRotations[i] * array[num2].position;
                    array[num2].position += sectionPositions[i];
                    // The section's node objects are changed in place, so calling this twice on
                    // the same data shifts them again.
                    array[num2].localIndex = num2;
                    for (int k = 0; k < array[num2].links.Count; k++)
                    {
                        // Example: if earlier sections hold 40 nodes, local target 3 becomes 43.
                        array[num2].links[k].mapNodeDataIndex += num3;
                    }
                    num2++;
                    // The border nodes are the first borderNodes[i] of each section; if the value
                    // is larger than the section, all its nodes count.
                    if (j < borderNodes[i])
                    {
                        list.Add(num2 - 1);
                    }
                }
                num3 += nodeDataSets[i].Length;
            }
            string text = "New links added between nodes: ";
            // Compares every pair of border nodes, so the cost grows with the square of their
            // count; identical positions are skipped, which also skips self-pairs.
            foreach (int item in list)
            {
                foreach (int item2 in list)
                {
                    if (array[item].position == array[item2].position)
                    {
                        continue;
                    }
                    if (!((array[item].position - array[item2].position).sqrMagnitude < connectionSqrDistance))
                    {
                        continue;
                    }
                    bool flag = false;
                    foreach (WorkingMapNodeData.MapNodeLinkData link in array[item2].links)
                    {
                        if (link.mapNodeDataIndex == array[item].localIndex)
                        {
                            flag = true;
                            break;
                        }
                    }
                    if (flag)
                    {
                        continue;
                    }
                    foreach (WorkingMapNodeData.MapNodeLinkData link2 in array[item].links)
                    {
                        if (link2.mapNodeDataIndex == array[item2].localIndex)
                        {
                            flag = true;
                            break;
                        }
                    }
                    if (flag)
                    {
                        continue;
                    }
                    text = text + ", " + array[item2].localIndex + "-" + array[item].localIndex;
                    // The new link allows only hulls forbidden at neither end.
                    int num4 = ~(int)array[item].forbiddenHulls & ~(int)array[item2].forbiddenHulls;
                    string gate = "";
                    if (array[item].gate != "")
                    {
                        gate = array[item].gate;
                    }
                    else if (array[item2].gate != "")
                    {
                        gate = array[item2].gate;
                    }
                    array[item].links.Add(new WorkingMapNodeData.MapNodeLinkData
                    {
                        distanceScore = (array[item].position - array[item2].position).magnitude,
                        mapNodeDataIndex = array[item2].localIndex,
                        hullMask = num4,
                        jumpHullMask = 0,
                        gateName = gate,
                        minJumpHeight = 0f
                    });
                    array[item2].links.Add(new WorkingMapNodeData.MapNodeLinkData
                    {
                        distanceScore = (array[item].position - array[item2].position).magnitude,
                        mapNodeDataIndex = array[item].localIndex,
                        hullMask = num4,
                        jumpHullMask = 0,
                        gateName = gate,
                        minJumpHeight = 0f
                    });
                }
            }
            PlasmaLog.Log(text, true);
            return array;
        }

        /// <summary>
        /// Sets only bit (int)hull: hull 0 returns 1, and hull 2 returns 4.
        /// </summary>
        public static int ConvertHullClassToMaskBit(HullClassification hull)
        {
            int num = 0;
            for (int i = 0; i <= (int)hull; i++)
            {
                num |= 1 << (int)hull;
            }
            return num;
        }
    }
}

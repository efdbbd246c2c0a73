/*
 * Merges the navigation nodes of every placed section into single ground and air node graphs for
 * the stage. Awake builds both graphs and pushes them into the scene's node assets before the base
 * SceneInfo setup runs, so GridGenerator must already have registered its sections in
 * mapSectionDatas. Merging concatenates each section's nodes, moves them into world space, and
 * rebases their link indices. It then links nearby border nodes across the whole set.
 */
using RoR2;
using RoR2.Navigation;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Networking;

namespace PriraTix.GenerativeStage
{
	public class SectionedSceneInfo : SceneInfo
	{
		public static int maxHullIndex = 3;

		[SerializeField]
		public List<MapSectionData> mapSectionDatas = new List<MapSectionData>(0);

		/// <summary>
		/// Border nodes closer than this squared distance get linked; 225 means 15 units.
		/// </summary>
		public float connectionSqrDistance = 15 * 15;

		public WorkingMapNodeData[] groundNodeData;

		public WorkingMapNodeData[] airNodeData;

		public void Awake()
		{
			BuildGraphs();
			base.Awake();
		}

		public void BuildGraphs()
		{
			var watch = Stopwatch.StartNew();
			List<WorkingMapNodeData[]> nodeDataSets = new List<WorkingMapNodeData[]>();
			List<int> connectionCounts = new List<int>();
			List<Vector3> positions = new List<Vector3>();
			List<Quaternion> rotations = new List<Quaternion>();
			foreach (var mapSectionData in mapSectionDatas)
			{
				nodeDataSets.Add(mapSectionData.localGroundNodeData);
				connectionCounts.Add(mapSectionData.connectingGroundNodes);
				positions.Add(mapSectionData.transform.position);
				rotations.Add(mapSectionData.transform.rotation);
			}
			// The merged array is handed to groundNodesAsset, which must be a SettableNodeGraph,
			// since the as-cast gives null otherwise.
			groundNodeData = BuildFromSmallerNodegraphs(nodeDataSets, positions, rotations, connectionCounts);
			PlasmaLog.Log("Built sectioned ground nodegraph with " + groundNodeData.Length + " nodes.");
			(groundNodesAsset as SettableNodeGraph).SetNodes(groundNodeData);


			nodeDataSets = new List<WorkingMapNodeData[]>();
			connectionCounts = new List<int>();
			positions = new List<Vector3>();
			rotations = new List<Quaternion>();
			foreach (var mapSectionData in mapSectionDatas)
			{
				nodeDataSets.Add(mapSectionData.localAirNodeData);
				connectionCounts.Add(mapSectionData.connectingAirNodes);
				positions.Add(mapSectionData.transform.position);
				rotations.Add(mapSectionData.transform.rotation);
			}
			airNodeData = BuildFromSmallerNodegraphs(nodeDataSets, positions, rotations, connectionCounts);
			PlasmaLog.Log("Built sectioned air nodegraph with " + airNodeData.Length + " nodes.");
			(airNodesAsset as SettableNodeGraph).SetNodes(airNodeData);
			PlasmaLog.Log("Built full nodegraph in " + watch.ElapsedMilliseconds + "ms.");
		}

		public WorkingMapNodeData[] BuildFromSmallerNodegraphs(List<WorkingMapNodeData[]> nodeDataSets, List<Vector3> sectionPositions, List<Quaternion> sectionRotations, List<int> borderNodes)
		{
			int totalNodeCount = 0;
			foreach (var nodeDataSet in nodeDataSets)
			{
				totalNodeCount += nodeDataSet.Length;
			}
			WorkingMapNodeData[] exportNodeData = new WorkingMapNodeData[totalNodeCount];

			List<int> borderNodeIndices = new List<int>();
			int index = 0;
			int offset = 0;
			for (int i = 0; i < nodeDataSets.Count; i++)
			{
				for (int j = 0; j < nodeDataSets[i].Length; j++)
				{
					exportNodeData[index] = nodeDataSets[i][j];
					// Each node is rotated and then shifted by its section's transform, taking it
					// from section space to world space.
					exportNodeData[index].position = sectionRotations[i] * exportNodeData[index].position;
					exportNodeData[index].position += sectionPositions[i];
					// localIndex becomes the merged index, and link targets are raised by offset,
					// the node count of earlier sections; e.g. after a 10-node section, local node
					// 3 becomes 13 and its link to 5 becomes 15. The links are edited in the lists
					// the sections hold, so the merge is run once per set of sections.
					exportNodeData[index].localIndex = index;
					for (int k = 0; k < exportNodeData[index].links.Count; k++)
					{
						exportNodeData[index].links[k].mapNodeDataIndex += offset;
					}
					index++;
					// The first borderNodes[i] nodes of each section are the candidates for
					// cross-section links.
					if (j < borderNodes[i])
					{
						borderNodeIndices.Add(index - 1);
					}
				}
				offset += nodeDataSets[i].Length;
			}

			string linkLog = "New links added between nodes: ";
			
			// Every ordered pair of border nodes is tried, including pairs from the same section;
			// identical positions are skipped, which also skips a node paired with itself.
			foreach (int i in borderNodeIndices)
			{
				foreach (int j in borderNodeIndices)
				{
					if (exportNodeData[i].position != exportNodeData[j].position)
					{
						if ((exportNodeData[i].position - exportNodeData[j].position).sqrMagnitude < connectionSqrDistance)
						{
							bool alreadyLinked = false;
							//primitively check if they have an existing connection already, could be unoptimal, but given small quantity of border nodes shouldn't be issue
							foreach (var link in exportNodeData[j].links)
							{
								if (link.mapNodeDataIndex == exportNodeData[i].localIndex)
								{
									alreadyLinked = true;
									break;
								}
							}
							// A link in either direction counts, since each new link below is
							// added both ways and the mirrored pair would otherwise add it twice.
							if (alreadyLinked) continue;
							foreach (var link in exportNodeData[i].links)
							{
								if (link.mapNodeDataIndex == exportNodeData[j].localIndex)
								{
									alreadyLinked = true; 
									break;
								}
							}
							if (alreadyLinked)continue;

							linkLog += ", " + exportNodeData[j].localIndex + "-" + exportNodeData[i].localIndex;

							//calculate hull bits
							int hullMask = ~(int)exportNodeData[i].forbiddenHulls & ~(int)exportNodeData[j].forbiddenHulls;
							// The hull mask keeps bits forbidden by neither node, e.g.
							// forbiddenHulls 2 and 4 clear bits 1 and 2; the gate is the first
							// node's if non-empty, else the second's.
							string linkGate = "";
							if (exportNodeData[i].gate != "")
							{
								linkGate = exportNodeData[i].gate;
							}
							else if (exportNodeData[j].gate != "")
							{
								linkGate = exportNodeData[j].gate;
							}

							
							exportNodeData[i].links.Add(new WorkingMapNodeData.MapNodeLinkData() 
							{ 
								distanceScore = (exportNodeData[i].position - exportNodeData[j].position).magnitude,
								mapNodeDataIndex = exportNodeData[j].localIndex,
								hullMask = hullMask,
								jumpHullMask = 0,
								gateName = linkGate,
								minJumpHeight = 0
							});
							exportNodeData[j].links.Add(new WorkingMapNodeData.MapNodeLinkData()
							{
								distanceScore = (exportNodeData[i].position - exportNodeData[j].position).magnitude,
								mapNodeDataIndex = exportNodeData[i].localIndex,
								hullMask = hullMask,
								jumpHullMask = 0,
								gateName = linkGate,
								minJumpHeight = 0
							});
						}
					}

				}
			}
			PlasmaLog.Log(linkLog, true);
			return exportNodeData;
		}

		public static int ConvertHullClassToMaskBit(HullClassification hull)
		{
			int result = 0;
			for (int i = 0; i <= (int)hull; i++)
			{
				// Each pass ORs the same bit, so the result is the single bit for hull, e.g. 2
				// gives 4.
				result |= 1 << (int)hull;
			}
			return result;
		}
	}
}

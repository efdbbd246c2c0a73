/*
 * Builds a stage on the server by filling a 2D grid with sections. Awake sizes sectionGrid, places
 * one starting section at startPoint, then works through openGates first in, first out.
 * ResolveOpenGate picks candidate lists for the cell a gate opens into, and AttemptPlaceSections
 * tries each allowed rotation. PlaceSection checks gates against placed neighbours, writes the
 * cells, spawns the prefab and queues the section's empty sides as new gates. sectionGrid,
 * openGates and localStageRng are the shared state, so the grid must exist before any placement.
 */
using RoR2;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;

namespace PriraTix.GenerativeStage
{
    public class SectionGenerator : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake to the run's stage RNG. Every shuffle of starting sections, lists,
        /// definitions and rotations draws from it, so the layout depends on that RNG's state when
        /// Awake runs.
        /// </summary>
        public Xoroshiro128Plus localStageRng;

        /// <summary>
        /// Candidate lists are read from the index given by SectionDef.GetValidMinimumSectionShapes
        /// upward. Indices up to 6 are always eligible. Indices 7, 8 and 9 are offered only for a
        /// target cell with exactly 1, 2 or 3 open neighbours.
        /// </summary>
        [SerializeField]
        public SerializedSectionList[] sectionDefs = new SerializedSectionList[10];

        /// <summary>
        /// Grid width and height in cells. sectionGrid is indexed [x][y] within these bounds.
        /// </summary>
        public Vector2Int size = new Vector2Int(15, 15);
        /// <summary>
        /// Anchor cell for the first section. It must lie inside size, or every starting placement
        /// fails at the GetCell check.
        /// </summary>
        public Vector2Int startPoint = new Vector2Int(7, 7);
        /// <summary>
        /// World units per cell. A section anchored at cell (3, 5) with a size of 100 sits at local
        /// position (300, 0, 500).
        /// </summary>
        public float gridSize = 100;

        public SectionDef[] startingSectionDefs;

        /// <summary>
        /// Sides that face an empty cell. PlaceSection appends to the end and Awake consumes from
        /// index 0.
        /// </summary>
        public List<GateInfo> openGates = new List<GateInfo>();

        public SectionedSceneInfo sceneInfo;

        public void Awake() {
            // Generation and NetworkServer.Spawn run only on the server. On clients sectionGrid is
            // never allocated.
            if (!NetworkServer.active) return;

            Stopwatch sw = Stopwatch.StartNew();

            // Every column gets size.y cells. GetCell and PlaceSection rely on this when they read
            // sectionGrid[0].Length as the height.
            sectionGrid = new CellConnectionData[size.x][];
            for (int i = 0; i < sectionGrid.Length; i++) {
                sectionGrid[i] = new CellConnectionData[size.y];
            }

            localStageRng = Run.instance.stageRng;

            Util.ShuffleArray(startingSectionDefs, localStageRng);

            // Tries the shuffled starting definitions at startPoint in turn and stops at the first
            // one that places. Each failure logs a warning.
            for (int i = 0; i < startingSectionDefs.Length && !AttemptPlaceSections(startingSectionDefs[i], startPoint); i++) {
                PlasmaLog.LogWarn("Failed to generate starting section.");
            }

            // Failures include gates rejected outright as "none", "internal", off-grid or
            // occupied. The loop runs while failuresLeft is at least 0, so the 11th failure ends
            // generation even if gates remain.
            int failuresLeft = 10;
            while (failuresLeft >= 0 && openGates.Count > 0) {
                try {
                    // The RemoveAt(0) below still removes this gate, because placement only
                    // appends new gates to the end of the list.
                    if (!ResolveOpenGate(openGates[0])) {
                        failuresLeft--;
                        PlasmaLog.LogWarn("Failed to generate section. Resuming generation.");
                    } else {
                        PlasmaLog.Log("successfully placed section.");
                    }
                    openGates.RemoveAt(0);
                } catch (System.Exception e) {
                    PlasmaLog.LogError(e.ToString());
                    PlasmaLog.LogWarn("Failed to generate section due to error. Resuming generation.");
                    failuresLeft--;
                    // A gate that throws is dropped too, not retried.
                    openGates.RemoveAt(0);
                }
            }

            PlasmaLog.Log("Built full stage in " + sw.ElapsedMilliseconds + "ms.");
        }

        public bool ResolveOpenGate(GateInfo target) {
            // Target is the cell the gate opens into: a gate at (7, 7) facing (1, 0) targets (8,
            // 7). The checks read openGates[0], so the caller passes that same entry as target.
            Vector2Int sectionPosition = openGates[0].direction + openGates[0].position;

            if (openGates[0].type == "none" || openGates[0].type == "internal" || -1 >= sectionPosition.x || sectionPosition.x >= sectionGrid.Length || -1 >= sectionPosition.y || sectionPosition.y >= sectionGrid[0].Length || sectionGrid[sectionPosition.x][sectionPosition.y] != null)
                return false;

            // GetBorderingCells also returns null for off-grid neighbours, so these count as both
            // open and standard. The gate's own cell is always an occupied neighbour, so
            // openNeighbourCount ranges from 0 to 3.
            int openNeighbourCount = 0;
            int standardGateCount = 0;

            CellConnectionData[] bordering = GetBorderingCells(sectionPosition);
            for (int i = 0; i < bordering.Length; i++) {
                if (bordering[i] == null) {
                    openNeighbourCount++;
                    standardGateCount++;
                }
                else {
                    // Cases follow GetBorderingCells order (+x, +y, -x, -y), so each reads the
                    // neighbour's side facing back at the target; for example the +x neighbour's
                    // gateNegX. A match is a substring test on "standard".
                    switch (i) {
                        case 0:
                            if (bordering[i].gateNegX.Contains("standard"))
                                standardGateCount++;
                            break;
                        case 1:
                            if (bordering[i].gateNegY.Contains("standard"))
                                standardGateCount++;
                            break;
                        case 2:
                            if (bordering[i].gatePosX.Contains("standard"))
                                standardGateCount++;
                            break;
                        case 3:
                            if (bordering[i].gatePosY.Contains("standard"))
                                standardGateCount++;
                            break;
                    }
                }
            }

            int roomMin = SectionDef.GetValidMinimumSectionShapes(standardGateCount);

            List<SectionDef[]> sectionLists = new List<SectionDef[]>();
            // Example: with two empty neighbours, list 8 joins the lists from roomMin to 6, while
            // lists 7 and 9 are left out.
            for (int i = roomMin; i < sectionDefs.Length; i++) {
                if (i >= 7) {
                    if (7 == i && openNeighbourCount == 1)
                        sectionLists.Add(sectionDefs[i].array);
                    else if (8 == i && openNeighbourCount == 2)
                        sectionLists.Add(sectionDefs[i].array);
                    else if (9 == i && openNeighbourCount == 3)
                        sectionLists.Add(sectionDefs[i].array);
                } else {
                    sectionLists.Add(sectionDefs[i].array);
                }
            }
            // Both the order of the lists and the order within each list are shuffled. The first
            // definition that fits in any rotation wins.
            Util.ShuffleList(sectionLists, localStageRng);

            foreach (SectionDef[] sectionList in sectionLists) {
                Util.ShuffleArray(sectionList, localStageRng);
                foreach (SectionDef def in sectionList) {
                    if (AttemptPlaceSections(def, target.position + target.direction))
                        return true;
                    PlasmaLog.LogWarn("Could not fit prefab " + def.name + ". Retrying with next in list.");
                }
            }

            return false;
        }

        public bool AttemptPlaceSections(SectionDef newSection, Vector2Int targetPos) {
            // Rotation counts allowed for the shape come from SectionDef and are tried in random
            // order; the first one PlaceSection accepts is kept. When none fits it returns false
            // and the grid is unchanged.
            int[] rotations = SectionDef.GetValidRotationCounts(newSection.sectionShape);
            Util.ShuffleArray(rotations, localStageRng);
            for (int i = 0; i < rotations.Length; i++) {
                if (PlaceSection(newSection, targetPos, rotations[i]))
                    return true;
            }
            return false;
        }

        public bool PlaceSection(SectionDef newSection, Vector2Int pos, int rotations = 0) {
            // Each placement rotates its own copy, so the SectionDef and earlier placements keep their gates.
            CellConnectionData[] cellDatas = System.Array.ConvertAll(newSection.cellDatas, d => new CellConnectionData(d.gatePosX, d.gatePosY, d.gateNegX, d.gateNegY, d.subroom) { offset = d.offset });
            foreach (CellConnectionData data in cellDatas) {
                // A count of 1 turns the prefab +90° about up, carrying world +z (grid +y) to +x.
                // RotateCCW moves the +y gate and offset (0, 1) to +x the same way, so the data
                // and the model stay aligned. Counts of 4 or more wrap.
                switch (rotations % 4) {
                    case 1:
                        data.RotateCCW();
                        break;
                    case 2:
                        data.RotateBackward();
                        break;
                    case 3:
                        data.RotateCW();
                        break;
                }

                // Each cell is checked where it lands: the anchor cell plus its offset.
                Vector2Int cell = pos + data.offset;
                // Rejects a cell that lands off the grid or on an occupied cell.
                if (!GetCell(out var centre, cell) || centre != null) {
                    PlasmaLog.LogWarn("Failed to generate section: center is not null");
                    return false;
                }

                // For each side, a gate pointing off the grid must contain "none", and a placed
                // neighbour's facing gate must equal this gate exactly. Cells of this same section
                // are not in the grid yet, so they are never compared with each other.
                if (!(sectionGrid.Length > cell.x + 1 || data.gatePosX.Contains("none")) || sectionGrid.Length > cell.x + 1 && sectionGrid[cell.x + 1][cell.y] != null && sectionGrid[cell.x + 1][cell.y].gateNegX != data.gatePosX) {
                    return false;
                }

                if (!(-1 < cell.x - 1 || data.gateNegX.Contains("none")) || -1 < cell.x - 1 && sectionGrid[cell.x - 1][cell.y] != null && sectionGrid[cell.x - 1][cell.y].gatePosX != data.gateNegX) {
                    return false;
                }

                if (!(sectionGrid[0].Length > cell.y + 1 || data.gatePosY.Contains("none")) || sectionGrid[0].Length > cell.y + 1 && sectionGrid[cell.x][cell.y + 1] != null && sectionGrid[cell.x][cell.y + 1].gateNegY != data.gatePosY) {
                    return false;
                }

                if (!(-1 < cell.y - 1 || data.gateNegY.Contains("none")) || -1 < cell.y - 1 && sectionGrid[cell.x][cell.y - 1] != null && sectionGrid[cell.x][cell.y - 1].gatePosY != data.gateNegY) {
                    return false;
                }
            }

            if (newSection.cellDatas == null) {
                PlasmaLog.LogWarn("celldatas is invalid?");
            }
            if (newSection.cellDatas[0] == null) {
                PlasmaLog.LogWarn("celldata 0 is invalid?");
            }

            // Writes happen only after every cell has passed, so a rejected placement leaves the
            // grid untouched.
            foreach (CellConnectionData data in cellDatas) {
                sectionGrid[data.offset.x + pos.x][data.offset.y + pos.y] = data;
            }

            GameObject go = Object.Instantiate(newSection.prefab, transform);
            // Grid x maps to local x and grid y to local z.
            go.transform.localPosition = new Vector3(pos.x * gridSize, 0, pos.y * gridSize);
            go.transform.Rotate(Vector3.up, rotations * 90);
            go.transform.localScale = Vector3.one;

            // Replicates the instance to connected clients.
            NetworkServer.Spawn(go);
            if (sceneInfo)
                sceneInfo.mapSectionDatas.Add(go.GetComponent<MapSectionData>());

            // Runs after all cells are written, so sides shared between cells of this section are
            // not queued. Every other empty in-grid side is queued whatever its gate type.
            // ResolveOpenGate later rejects "none" and "internal" ones, and Awake counts each as a
            // failure.
            foreach (CellConnectionData data in cellDatas) {
                if (sectionGrid.Length > pos.x + data.offset.x + 1 && sectionGrid[pos.x + data.offset.x + 1][pos.y + data.offset.y] == null) {
                    openGates.Add(new GateInfo(data.gatePosX, new Vector2Int(pos.x, pos.y) + data.offset, new Vector2Int(1, 0)));
                }
                if (-1 < pos.x + (data.offset.x - 1) && sectionGrid[pos.x + data.offset.x - 1][pos.y + data.offset.y] == null) {
                    openGates.Add(new GateInfo(data.gateNegX, new Vector2Int(pos.x, pos.y) + data.offset, new Vector2Int(-1, 0)));
                }
                if (sectionGrid[0].Length > pos.y + data.offset.y + 1 && sectionGrid[pos.x + data.offset.x][pos.y + data.offset.y + 1] == null) {
                    openGates.Add(new GateInfo(data.gatePosY, new Vector2Int(pos.x, pos.y) + data.offset, new Vector2Int(0, 1)));
                }
                if (-1 < pos.y + data.offset.y - 1 && sectionGrid[pos.x + data.offset.x][pos.y + data.offset.y - 1] == null) {
                    openGates.Add(new GateInfo(data.gateNegY, new Vector2Int(pos.x, pos.y) + data.offset, new Vector2Int(0, -1)));
                }
            }

            return true;
        }

        /// <summary>
        /// One open side. position is the placed cell that owns the gate, direction is the unit
        /// step to the empty cell it faces, and type is that side's gate string.
        /// </summary>
        public class GateInfo
        {
            public string type = "none";
            public Vector2Int position = Vector2Int.zero;
            public Vector2Int direction = Vector2Int.zero;

            public GateInfo(string t, Vector2Int pos, Vector2Int dir) {
                type = t;
                position = pos;
                direction = dir;

            }
        }

        /// <summary>
        /// One grid cell of a section: a gate string per side plus the cell's offset from the
        /// section's anchor cell.
        /// </summary>
        [System.Serializable]
        public class CellConnectionData
        {
            [Header("Multi-cell Room stuff")]
            [Tooltip("Set to true when section is a part of a multi-section spanning room")]
            public bool subroom = false;
            public string gatePosX = "none";
            public string gatePosY = "none";
            public string gateNegX = "none";
            public string gateNegY = "none";
            public Vector2Int offset = new Vector2Int(0, 0);

            public CellConnectionData() {
                gatePosX = "none";
                gatePosY = "none";
                gateNegX = "none";
                gateNegY = "none";
                subroom = false;
            }

            /// <summary>
            /// Parameters map N to +x, E to +y, S to -x and W to -y. offset stays (0, 0), so copies
            /// must set it separately.
            /// </summary>
            public CellConnectionData(string N, string E, string S, string W, bool subroom = false) {
                gatePosX = N;
                gatePosY = E;
                gateNegX = S;
                gateNegY = W;
                this.subroom = subroom;
            }

            /// <summary>
            /// Each side takes the gate from the side a quarter turn before it; for example the -y
            /// gate moves to +x. The offset turns the same way, so (0, -1) becomes (1, 0).
            /// </summary>
            public void RotateCW() {
                string temp = gatePosX;
                gatePosX = gateNegY;
                gateNegY = gateNegX;
                gateNegX = gatePosY;
                gatePosY = temp;
                offset = new Vector2Int(-offset.y, offset.x);
            }

            /// <summary>
            /// The +y gate moves to +x, and offset (0, 1) becomes (1, 0) while (1, 0) becomes (0,
            /// -1).
            /// </summary>
            public void RotateCCW() {
                string temp = gatePosX;
                gatePosX = gatePosY;
                gatePosY = gateNegX;
                gateNegX = gateNegY;
                gateNegY = temp;
                offset = new Vector2Int(offset.y, -offset.x);
            }

            /// <summary>
            /// Swaps opposite gates and negates the offset, so (2, 1) becomes (-2, -1).
            /// </summary>
            public void RotateBackward() {
                string temp = gatePosX;
                gatePosX = gateNegX;
                gateNegX = temp;
                temp = gatePosY;
                gatePosY = gateNegY;
                gateNegY = temp;
                offset = new Vector2Int(-offset.x, -offset.y);
            }
        }

        /// <summary>
        /// Indexed [x][y], with null marking an empty cell. It is allocated only in Awake on the
        /// server.
        /// </summary>
        public CellConnectionData[][] sectionGrid;

        /// <summary>
        /// Returns neighbours in the order +x, +y, -x, -y. An entry is null when that cell is empty
        /// or off the grid, and callers cannot tell the two apart.
        /// </summary>
        public CellConnectionData[] GetBorderingCells(Vector2Int pos) {
            var cells = new CellConnectionData[4];
            _ = GetCell(out var cell, pos + new Vector2Int(1, 0)) ? cells[0] = cell : cells[0] = null;
            _ = GetCell(out cell, pos + new Vector2Int(0, 1)) ? cells[1] = cell : cells[1] = null;
            _ = GetCell(out cell, pos + new Vector2Int(-1, 0)) ? cells[2] = cell : cells[2] = null;
            _ = GetCell(out cell, pos + new Vector2Int(0, -1)) ? cells[3] = cell : cells[3] = null;
            return cells;
        }

        /// <summary>
        /// Off the grid it returns false with a null output. Inside the grid it returns true with
        /// the cell, which is itself null when empty, so callers check both.
        /// </summary>
        public bool GetCell(out CellConnectionData output, Vector2Int pos) {
            output = null;
            if (pos.x < 0 || pos.x >= sectionGrid.Length || pos.y < 0 || pos.y >= sectionGrid[0].Length) {
                return false;
            }

            output = sectionGrid[pos.x][pos.y];
            return true;
        }
    }
}

/*
 * Lays out a stage on the server on a two-dimensional grid of cells, one section prefab at a time.
 * Awake allocates the grid and places a shuffled starting section at the start point. It then
 * works through a first-in-first-out list of open gates, each naming the cell beyond one side of a
 * placed cell. Resolving a gate tries shuffled section lists, then shuffled sections, then
 * shuffled rotations until PlaceSection accepts one. PlaceSection checks every rotated cell
 * against the grid before writing, spawns the prefab and queues the new sides that face empty
 * cells.
 */
using HGCSharpUtils;
using RoR2;
using RoR2.Navigation;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Experimental.GlobalIllumination;
using UnityEngine.Networking;
using UnityEngine.Rendering;

namespace PriraTix.GenerativeStage
{
    public class SectionGenerator : MonoBehaviour
    {
        /// <summary>
        /// A pending side of a placed cell. Type is that side's gate string, position is the placed
        /// cell, and direction is the unit step toward the neighbouring cell, so position plus
        /// direction is where the next section is anchored.
        /// </summary>
        public class GateInfo
        {
            public string type = "none";
            public Vector2Int position = Vector2Int.zero;
            public Vector2Int direction = Vector2Int.zero;

            public GateInfo(string t, Vector2Int pos, Vector2Int dir)
            {
                this.type = t;
                this.position = pos;
                this.direction = dir;
            }
        }

        /// <summary>
        /// The gates of one grid cell, one string per side. Offset is the cell's place relative to
        /// the section's anchor, and each rotate method turns the gates and the offset together so
        /// the two stay consistent.
        /// </summary>
        [Serializable]
        public class CellConnectionData
        {
            /// <summary>
            /// How to connect to plus x (up) part of grid space
            /// </summary>
            public string gatePosX = "none";
            /// <summary>
            /// How to connect to plus y (right) part of grid space
            /// </summary>
            public string gatePosY = "none";
            /// <summary>
            /// How to connect to minus x (down) part of grid space
            /// </summary>
            public string gateNegX = "none";
            /// <summary>
            /// How to connect to minus y (left) part of grid space
            /// </summary>
            public string gateNegY = "none";
            [Header("Multi-cell Room stuff")]
            [Tooltip("Set to true when section is a part of a multi-section spanning room")]
            public bool subroom = false;
            /// <summary>
            /// Added to the anchor position passed to PlaceSection to give this cell's grid
            /// position.
            /// </summary>
            public Vector2Int offset = new Vector2Int(0, 0);

            public CellConnectionData()
            {
                gatePosX = "none";
                gatePosY = "none";
                gateNegX = "none";
                gateNegY = "none";
                subroom = false;
            }
            /// <summary>
            /// Plus y is right, plus x is up. (north east south west)
            /// </summary>
            public CellConnectionData(string N, string E, string S, string W, bool subroom = false)
            {
                gatePosX = N;
                gatePosY = E;
                gateNegX = S;
                gateNegY = W;
                this.subroom = subroom;
            }

            /// <summary>
            /// Each gate moves one side clockwise in the order +x, +y, -x, -y: a gate on +x ends on
            /// +y, and one on -y ends on +x. The offset turns the same way, so (1,0) becomes (0,1).
            /// </summary>
            public void RotateCW()
            {
                string tmp = gatePosX;
                gatePosX = gateNegY;
                gateNegY = gateNegX;
                gateNegX = gatePosY;
                gatePosY = tmp;

                offset = new Vector2Int(-offset.y, offset.x);
            }

            /// <summary>
            /// The inverse of RotateCW: a gate on +x moves to -y, one on +y moves to +x, and offset
            /// (1,0) becomes (0,-1).
            /// </summary>
            public void RotateCCW()
            {
                string tmp = gatePosX;
                gatePosX = gatePosY;
                gatePosY = gateNegX;
                gateNegX = gateNegY;
                gateNegY = tmp;

                offset = new Vector2Int(offset.y, -offset.x);
            }

            /// <summary>
            /// A half turn: opposite gates swap and the offset is negated, so (2,1) becomes
            /// (-2,-1).
            /// </summary>
            public void RotateBackward()
            {
                string tmp = gatePosX;
                gatePosX = gateNegX;
                gateNegX = tmp;

                tmp = gatePosY;
                gatePosY = gateNegY;
                gateNegY = tmp;

                offset = new Vector2Int(-offset.x, -offset.y);
            }
        }

        /// <summary>
        /// ResolveOpenGate reads these lists by array index, so what matters is the order of the
        /// entries and not their labels.
        /// </summary>
        [SerializeField]
        public SerializedSectionList[] sectionDefs = new SerializedSectionList[10];
        /// <summary>
        /// Grid dimensions in cells, where x indexes the outer array and y the inner arrays.
        /// </summary>
        public Vector2Int size = new Vector2Int(15, 15);
        public Vector2Int startPoint = new Vector2Int(7, 7);
        /// <summary>
        /// The world distance between neighbouring cell anchors: cell (x, y) is placed at local
        /// (x*gridSize, 0, y*gridSize).
        /// </summary>
        public float gridSize = 100;
        public Xoroshiro128Plus localStageRng;
        public SectionDef[] startingSectionDefs;
        public SectionedSceneInfo sceneInfo;

        /// <summary>
        /// Null marks an empty cell. Every row holds size.y entries, which the bounds checks rely
        /// on when they read sectionGrid[0].Length for all rows.
        /// </summary>
        public CellConnectionData[][] sectionGrid;
        /// <summary>
        /// Taken from the front by Awake and appended at the back by PlaceSection, so the stage
        /// grows outward in the order gates were queued.
        /// </summary>
        public List<GateInfo> openGates = new List<GateInfo>();

        public void Awake()
        {
            // Generation runs only on an active server, and placed sections reach clients through
            // NetworkServer.Spawn in PlaceSection.
            if (!NetworkServer.active)
            {
                return;
            }
            Stopwatch sw = Stopwatch.StartNew();
            this.sectionGrid = new CellConnectionData[this.size.x][];
            for (int i = 0; i < this.sectionGrid.Length; i++)
            {
                this.sectionGrid[i] = new CellConnectionData[this.size.y];
            }
            // The layout draws from the run's stage RNG, so it depends on the stage seed.
            this.localStageRng = Run.instance.stageRng;
            Util.ShuffleArray<SectionDef>(this.startingSectionDefs, this.localStageRng);
            // Starting sections are tried in shuffled order at startPoint until one places. If
            // none does, no gates are queued and the loop below never runs.
            for (int j = 0; j < this.startingSectionDefs.Length; j++)
            {
                if (this.AttemptPlaceSections(this.startingSectionDefs[j], this.startPoint))
                {
                    break;
                }
                PlasmaLog.LogWarn("Failed to generate starting section.");
            }
            // The loop stops after 11 counted failures, as failuresLeft goes 10, 9, ..., 0, -1, or
            // when no gates remain. Every false return from ResolveOpenGate counts as a failure,
            // including gates skipped for their type or because their target is off the grid or
            // already filled.
            int failuresLeft = 10;
            while (failuresLeft >= 0 && this.openGates.Count > 0)
            {
                try
                {
                    if (!ResolveOpenGate(openGates[0]))
                    {
                        failuresLeft--;
                        PlasmaLog.LogWarn("Failed to generate section. Resuming generation.");
                    }
                    else
                    {
                        PlasmaLog.Log("successfully placed section.");
                    }
                    // The gate is removed whether or not it was resolved, so a failed gate is
                    // never retried.
                    openGates.RemoveAt(0);
                }
                catch (Exception e)
                {
                    PlasmaLog.LogError(e.ToString());
                    PlasmaLog.LogWarn("Failed to generate section due to error. Resuming generation.");
                    failuresLeft--;
                    // A gate that throws is dropped too, not retried.
                    openGates.RemoveAt(0);
                }
            }
            PlasmaLog.Log("Built full stage in " + sw.ElapsedMilliseconds + "ms.");
        }

        public bool ResolveOpenGate(GateInfo target)
        {
            // The checks read openGates[0] while placement uses target, so this must be called
            // with the front gate, as Awake does.
            Vector2Int nextPos = openGates[0].direction + openGates[0].position;
            // A gate of type "none" or "internal", or one whose target is off the grid or was
            // filled by a later placement, returns false with nothing placed.
            if (openGates[0].type != "none"
                && openGates[0].type != "internal"
                && -1 < nextPos.x && nextPos.x < sectionGrid.Length
                && -1 < nextPos.y && nextPos.y < sectionGrid[0].Length
                && sectionGrid[nextPos.x][nextPos.y] == null)
            {
                // openNeighbourCount counts empty or off-grid sides of the target cell.
                // standardGateCount also counts neighbours whose facing gate contains "standard".
                int openNeighbourCount = 0;
                int standardGateCount = 0;
                CellConnectionData[] bordering = GetBorderingCells(nextPos);
                int index;
                for (index = 0; index < bordering.Length; index++)
                {
                    CellConnectionData neighbour = bordering[index];
                    if (neighbour == null)
                    {
                        openNeighbourCount++;
                        standardGateCount++;
                    }
                    else
                    {
                        // Bordering is ordered +x, +y, -x, -y, so each case reads the side of the
                        // neighbour that faces the target. Example: the placed cell on the -x side
                        // has a +x gate "standard", the +x side is off the grid, and the ±y cells
                        // are empty. This gives openNeighbourCount 3 and standardGateCount 4.
                        switch (index)
                        {
                            case 0:
                                if (neighbour.gateNegX.Contains("standard"))
                                {
                                    standardGateCount++;
                                }
                                break;
                            case 1:
                                if (neighbour.gateNegY.Contains("standard"))
                                {
                                    standardGateCount++;
                                }
                                break;
                            case 2:
                                if (neighbour.gatePosX.Contains("standard"))
                                {
                                    standardGateCount++;
                                }
                                break;
                            case 3:
                                if (neighbour.gatePosY.Contains("standard"))
                                {
                                    standardGateCount++;
                                }
                                break;
                        }
                    }
                }
                // Shape lists below index roomMin are skipped. Lists at 7, 8 and 9 are used only when
                // there are exactly 1, 2 or 3 open neighbours.
                int roomMin = SectionDef.GetValidMinimumSectionShapes(standardGateCount);
                List<SectionDef[]> sectionLists = new List<SectionDef[]>();
                for (int i = roomMin; i < sectionDefs.Length; i++)
                {
                    if (i >= 7)
                    {
                        if (7 == i && openNeighbourCount == 1)
                        {
                            sectionLists.Add(sectionDefs[i].array);
                        }
                        else if (8 == i && openNeighbourCount == 2)
                        {
                            sectionLists.Add(sectionDefs[i].array);
                        }
                        else if (9 == i && openNeighbourCount == 3)
                        {
                            sectionLists.Add(sectionDefs[i].array);
                        }
                    }
                    else
                    {
                        sectionLists.Add(sectionDefs[i].array);
                    }
                }
                // Lists are tried in random order, and the sections within each list in random
                // order. The first section that fits in any of its rotations ends the search.
                Util.ShuffleList<SectionDef[]>(sectionLists, localStageRng);
                foreach (SectionDef[] sectionList in sectionLists)
                {
                    Util.ShuffleArray(sectionList, localStageRng);
                    foreach (SectionDef def in sectionList)
                    {
                        if (AttemptPlaceSections(def, target.position + target.direction))
                        {
                            return true;
                        }
                        else
                        {
                            PlasmaLog.LogWarn("Could not fit prefab " + def.name + ". Retrying with next in list.");
                        }
                    }
                }
            }
            return false;
        }

        public bool AttemptPlaceSections(SectionDef newSection, Vector2Int targetPos)
        {
            // The rotation counts come from the section's shape and are quarter turns, applied
            // modulo 4 in PlaceSection. They are tried in random order, and the first one
            // PlaceSection accepts is kept.
            int[] potentialRotations = SectionDef.GetValidRotationCounts(newSection.sectionShape);
            Util.ShuffleArray(potentialRotations, localStageRng);
            for (int i = 0; i < potentialRotations.Length; i++)
            {
                if (PlaceSection(newSection, targetPos, potentialRotations[i]))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The first loop only checks. For every cell it rotates a copy of the data, then requires
        /// that the cell at anchor plus offset is on the grid and empty, that sides at the grid
        /// edge are "none" and that each side equals the neighbour's facing gate. The grid is
        /// written only after all cells pass.
        /// </summary>
        public bool PlaceSection(SectionDef newSection, Vector2Int pos, int rotations = 0)
        {
            // Each placement rotates its own copy, so the SectionDef and earlier placements keep
            // their gates; rotation 1 turns +X to -Y as the prefab's turn about Y does.
            CellConnectionData[] cellDatas = Array.ConvertAll(newSection.cellDatas, d => new CellConnectionData(d.gatePosX, d.gatePosY, d.gateNegX, d.gateNegY, d.subroom) { offset = d.offset });
            foreach (CellConnectionData cellData in cellDatas)
            {
                // Quarter turns map to rotate calls as 1 gives CCW, 2 gives a half turn and 3
                // gives CW, while 0 or any multiple of 4 leaves the data as authored.
                switch (rotations % 4)
                {
                    case 1:
                        cellData.RotateCCW();
                        break;
                    case 2:
                        cellData.RotateBackward();
                        break;
                    case 3:
                        cellData.RotateCW();
                        break;
                }
                //position in array is free
                Vector2Int cell = pos + cellData.offset;
                // GetCell returns false off the grid, so this rejects cells outside the grid as
                // well as filled ones. Example: anchor (14,7) with offset (1,0) gives (15,7),
                // which is off a 15-wide grid.
                if (!GetCell(out CellConnectionData centre, cell) || centre != null)
                {
                    PlasmaLog.LogWarn("Failed to generate section: center is not null");
                    return false;
                }
                //externals aren't at the edges
                if ((sectionGrid.Length <= cell.x + 1 && !cellData.gatePosX.Contains("none")) ||
                    (sectionGrid.Length > cell.x + 1 && sectionGrid[cell.x + 1][cell.y] != null && sectionGrid[cell.x + 1][cell.y].gateNegX != cellData.gatePosX))
                {
                    // Fails when the +x side faces the grid edge without "none" in its gate, or
                    // faces a placed cell whose -x gate string is not exactly equal. An empty
                    // neighbour accepts any gate.
                    return false;
                }
                // The cells of this section are not on the grid during this loop, so sides shared
                // between two of them are never compared. Only cells placed earlier are matched.
                if ((-1 >= cell.x - 1 && !cellData.gateNegX.Contains("none")) ||
                    (-1 < cell.x - 1 && sectionGrid[cell.x - 1][cell.y] != null && sectionGrid[cell.x - 1][cell.y].gatePosX != cellData.gateNegX))
                {
                    return false;
                }
                if ((sectionGrid[0].Length <= cell.y + 1 && !cellData.gatePosY.Contains("none")) ||
                    (sectionGrid[0].Length > cell.y + 1 && sectionGrid[cell.x][cell.y + 1] != null && sectionGrid[cell.x][cell.y + 1].gateNegY != cellData.gatePosY))
                {
                    return false;
                }
                if ((-1 >= cell.y - 1 && !cellData.gateNegY.Contains("none")) ||
                    (-1 < cell.y - 1 && sectionGrid[cell.x][cell.y - 1] != null && sectionGrid[cell.x][cell.y - 1].gatePosY != cellData.gateNegY))
                {
                    return false;
                }
            }
            if (newSection.cellDatas == null)
            {
                PlasmaLog.LogWarn("celldatas is invalid?");
            }
            if (newSection.cellDatas[0] == null)
            {
                PlasmaLog.LogWarn("celldata 0 is invalid?");
            }
            //looks like we can place them. Let's place em and spawn the actual object.
            foreach (var cellData in cellDatas)
            {
                // The stored entries are the rotated copies, so later matching sees the gates as
                // they were placed.
                sectionGrid[cellData.offset.x + pos.x][cellData.offset.y + pos.y] = cellData;
            }
            GameObject newSectionObject = GameObject.Instantiate(newSection.prefab, transform);
            // Grid y maps to local z: pos (7,7) with gridSize 100 gives (700, 0, 700).
            newSectionObject.transform.localPosition = new Vector3(pos.x * gridSize, 0, pos.y * gridSize);
            newSectionObject.transform.Rotate(Vector3.up, rotations * 90);
            newSectionObject.transform.localScale = Vector3.one;
            // Spawns the section on connected clients. This only runs on the server, because Awake
            // returns early elsewhere.
            NetworkServer.Spawn(newSectionObject);
            if (sceneInfo)
            {
                // Each section's MapSectionData component is added in placement order when a scene
                // info is set.
                sceneInfo.mapSectionDatas.Add(newSectionObject.GetComponent<MapSectionData>());
            }
            //unopened gates next to empty cells are stored in the list of open gates, to be explored in order.
            foreach (var cellData in cellDatas)
            {
                // Queues a gate for every side facing an in-grid empty cell, whatever its type,
                // and ResolveOpenGate filters out "none" and "internal" later. Sides facing
                // another cell of this same section are not queued, because those cells were
                // written above.
                if (sectionGrid.Length > pos.x + cellData.offset.x + 1 && sectionGrid[pos.x + cellData.offset.x + 1][pos.y + cellData.offset.y] == null)
                {
                    openGates.Add(new GateInfo(cellData.gatePosX, new Vector2Int(pos.x, pos.y) + cellData.offset, new Vector2Int(1, 0)));
                }
                if (-1 < pos.x + cellData.offset.x - 1 && sectionGrid[pos.x + cellData.offset.x - 1][pos.y + cellData.offset.y] == null)
                {
                    openGates.Add(new GateInfo(cellData.gateNegX, new Vector2Int(pos.x, pos.y) + cellData.offset, new Vector2Int(-1, 0)));
                }
                if (sectionGrid[0].Length > pos.y + cellData.offset.y + 1 && sectionGrid[pos.x + cellData.offset.x][pos.y + cellData.offset.y + 1] == null)
                {
                    openGates.Add(new GateInfo(cellData.gatePosY, new Vector2Int(pos.x, pos.y) + cellData.offset, new Vector2Int(0, 1)));
                }
                if (-1 < pos.y + cellData.offset.y - 1 && sectionGrid[pos.x + cellData.offset.x][pos.y + cellData.offset.y - 1] == null)
                {
                    openGates.Add(new GateInfo(cellData.gateNegY, new Vector2Int(pos.x, pos.y) + cellData.offset, new Vector2Int(0, -1)));
                }
            }
            return true;
        }

        public CellConnectionData[] GetBorderingCells(Vector2Int pos)
        {
            // The slot order is +x, +y, -x, -y, which the switch in ResolveOpenGate depends on.
            // Off-grid and empty neighbours both come out as null.
            CellConnectionData[] cells = new CellConnectionData[4];
            if (GetCell(out CellConnectionData cell, pos + new Vector2Int(1, 0)))
            {
                cells[0] = cell;
            }
            else
            {
                cells[0] = null;
            }
            if (GetCell(out cell, pos + new Vector2Int(0, 1)))
            {
                cells[1] = cell;
            }
            else
            {
                cells[1] = null;
            }
            if (GetCell(out cell, pos + new Vector2Int(-1, 0)))
            {
                cells[2] = cell;
            }
            else
            {
                cells[2] = null;
            }
            if (GetCell(out cell, pos + new Vector2Int(0, -1)))
            {
                cells[3] = cell;
            }
            else
            {
                cells[3] = null;
            }
            return cells;
        }

        public bool GetCell(out CellConnectionData output, Vector2Int pos)
        {
            // Returns true for any in-grid position, even an empty one whose output is null, so
            // false means only that the position is off the grid.
            output = null;
            if (pos.x >= 0 && pos.x < this.sectionGrid.Length &&
                pos.y >= 0 && pos.y < this.sectionGrid[0].Length)
            {
                output = this.sectionGrid[pos.x][pos.y];
                return true;
            }
            return false;
        }
    }
}

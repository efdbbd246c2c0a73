/*
 * Builds a stage on the server by placing section prefabs on a size.x by size.y grid of
 * CellConnectionData. Awake places a starting section at startPoint and gives every cell still
 * empty a random planned shape and rotation. Each placement queues GateInfo entries toward
 * eligible neighbours, and ResolveOpenGate fills the cell a gate points into with a section of
 * that cell's planned shape and rotation. The openGates queue is worked front-first for up to half
 * a fixed timestep per call, first in Awake and then in FixedUpdate; when it empties, the
 * toEnableWhenDone objects are switched on and the component disables itself.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace PriraTix.GenerativeStage
{
    public class GridGenerator : MonoBehaviour
    {
        /// <summary>
        /// One queued expansion step. position is the placed cell and direction the unit step to
        /// its neighbour. type1 is the placed cell's gate string on that side. type2 is the
        /// neighbour's facing gate string, or "null" when the neighbour cell was empty at queue
        /// time.
        /// </summary>
        public class GateInfo
        {
            public string type1 = "";

            public string type2 = "";

            public Vector2Int position = Vector2Int.zero;

            public Vector2Int direction = Vector2Int.zero;

            public GateInfo(string type1, string type2, Vector2Int pos, Vector2Int dir)
            {
                this.type1 = type1;
                this.type2 = type2;
                position = pos;
                direction = dir;
            }
        }

        /// <summary>
        /// Per-cell state in sectionGrid, and also the gate template a SectionDef carries. It holds
        /// one gate string per side, plus a shape and rotation count that together select the gates
        /// mask from SectionDef.openSidesTable.
        /// </summary>
        [Serializable]
        public class CellConnectionData
        {
            public string gatePosX = "none";

            public string gatePosY = "none";

            public string gateNegX = "none";

            public string gateNegY = "none";

            /// <summary>
            /// Filled from SectionDef.GetOpenSides; PlaceSection reads a neighbour's mask only at
            /// the side that faces the new cell.
            /// </summary>
            public System.Collections.Specialized.BitVector32 gates;

            public SectionDef.SectionShape shape = SectionDef.SectionShape.Invalid;

            public int rotations;

            /// <summary>
            /// Stays false for cells that Awake only planned, and PlaceSection sets it when a
            /// prefab is placed. ResolveOpenGate and PlaceSection both treat a verified cell as
            /// already filled.
            /// </summary>
            public bool verified;

            /// <summary>
            /// A side left at "none" makes ResolveOpenGate drop any gate queued from that side.
            /// </summary>
            public CellConnectionData()
            {
                gatePosX = "none";
                gatePosY = "none";
                gateNegX = "none";
                gateNegY = "none";
            }

            /// <summary>
            /// Used for planned cells, where the gate strings are empty and only shape and
            /// rotations matter. Those two pick the mask here and, later, the sections and rotation
            /// ResolveOpenGate uses for this cell.
            /// </summary>
            public CellConnectionData(SectionDef.SectionShape shape, int rotations)
            {
                this.shape = shape;
                this.rotations = rotations;
                gatePosX = "";
                gatePosY = "";
                gateNegX = "";
                gateNegY = "";
            }

            /// <summary>
            /// PlaceSection passes the asset's strings in +X, +Y, -X, -Y order, so each argument
            /// lands on the side it came from.
            /// </summary>
            public CellConnectionData(string N, string E, string S, string W, bool subroom = false)
            {
                gatePosX = N;
                gatePosY = E;
                gateNegX = S;
                gateNegY = W;
            }

            /// <summary>
            /// Moves each side's string a quarter turn: -Y goes to +X, +X to +Y, +Y to -X and -X to
            /// -Y. PlaceSection uses this for rotation count 3.
            /// </summary>
            public void RotateCW()
            {
                rotations = (rotations + 1) % 3;
                string text = gatePosX;
                gatePosX = gateNegY;
                gateNegY = gateNegX;
                gateNegX = gatePosY;
                gatePosY = text;
            }

            /// <summary>
            /// The opposite turn: +X's string goes to -Y, -Y to -X, -X to +Y and +Y to +X.
            /// PlaceSection uses this for rotation count 1.
            /// </summary>
            public void RotateCCW()
            {
                rotations = (rotations + 2) % 3;
                string text = gatePosX;
                gatePosX = gatePosY;
                gatePosY = gateNegX;
                gateNegX = gateNegY;
                gateNegY = text;
            }

            /// <summary>
            /// Half turn that swaps +X with -X and +Y with -Y; PlaceSection uses it for rotation
            /// count 2.
            /// </summary>
            public void RotateBackward()
            {
                rotations = (rotations + 3) % 3;
                string text = gatePosX;
                gatePosX = gateNegX;
                gateNegX = text;
                text = gatePosY;
                gatePosY = gateNegY;
                gateNegY = text;
            }
        }

        /// <summary>
        /// Grid dimensions in cells. Awake allocates sectionGrid from this, and startPoint must lie
        /// inside it or placement indexes off the arrays.
        /// </summary>
        public Vector2Int size = new Vector2Int(15, 15);

        public Vector2Int startPoint = new Vector2Int(7, 7);

        /// <summary>
        /// A side of a newly placed section is queued as a gate only when a roll below this value
        /// passes. At 0.75, about three of four eligible sides lead on to a further section.
        /// </summary>
        [Range(0f, 1f)] public float chanceToClose = 0.75f;

        [SerializeField] public SectionTilesetDef sectionTileset;

        /// <summary>
        /// Taken from Run.instance.stageRng in Awake. Every shuffle, planned shape, planned
        /// rotation and gate roll draws from it.
        /// </summary>
        public Xoroshiro128Plus localStageRng;

        /// <summary>
        /// Works as a queue: gates are read and removed at index 0, and PlaceSection appends new
        /// ones at the end, so the stage grows outward from startPoint in waves.
        /// </summary>
        public List<GateInfo> openGates = new List<GateInfo>();

        /// <summary>
        /// These objects stay inactive from Awake until the gate queue is empty.
        /// </summary>
        public GameObject[] toEnableWhenDone = new GameObject[0];

        /// <summary>
        /// Indexed [x][y]. The y bound is read from sectionGrid[0].Length, which relies on every
        /// column holding size.y cells.
        /// </summary>
        [SerializeField] public CellConnectionData[][] sectionGrid;

        /// <summary>
        /// Started in Awake and stopped when generation finishes, whether that happens in Awake or
        /// in FixedUpdate.
        /// </summary>
        public Stopwatch generationStopwatch;

        /// <summary>
        /// Generation runs only on the server; clients receive sections through
        /// NetworkServer.Spawn, and the component turns itself off there.
        /// </summary>
        public void Awake()
        {
            if (!NetworkServer.active)
            {
                base.enabled = false;
                return;
            }
            PlasmaLog.Log("Generating terrain.");
            // These objects are hidden here and re-enabled only once every gate has been resolved.
            foreach (var go in toEnableWhenDone)
            {
                go.SetActive(false);
            }
            
            generationStopwatch = Stopwatch.StartNew();
            localStageRng = Run.instance.stageRng;
            // Columns of size.y cells; each cell stays null until a section is placed there or the
            // planning pass below fills it.
            sectionGrid = new CellConnectionData[size.x][];
            for (int i = 0; i < sectionGrid.Length; i++)
            {
                sectionGrid[i] = new CellConnectionData[size.y];
            }

            // Tries starting sections in shuffled order, and the loop condition stops at the first
            // one PlaceSectionRandomRot places. PlaceSection returns true whenever it reaches its
            // end, so the first section with any valid rotation is used. The grid is still all
            // null at that point, so each in-bounds side passes the neighbour test and its gate
            // gets type2 "null".
            Util.ShuffleArray(sectionTileset.startingSections, localStageRng);
            for (int j = 0; j < sectionTileset.startingSections.Length && !PlaceSectionRandomRot(sectionTileset.startingSections[j], startPoint); j++)
            {
                PlasmaLog.LogWarn("Failed to generate starting section.");
            }
            // Plans every cell that is null or still Invalid with a random shape and rotation.
            // RangeInt's upper bound is exclusive, so shapes run from DeadEnd to Tri and rotations
            // from 0 to 2. PlaceSection reads these planned masks to decide which sides of a new
            // section may open.
            for (int k = 0; k < sectionGrid.Length; k++)
            {
                for (int l = 0; l < sectionGrid[k].Length; l++)
                {
                    if (sectionGrid[k][l] == null || sectionGrid[k][l].shape == SectionDef.SectionShape.Invalid)
                    {
                        sectionGrid[k][l] = new CellConnectionData((SectionDef.SectionShape)localStageRng.RangeInt(2, 6), localStageRng.RangeInt(0, 3));
                        sectionGrid[k][l].gates = SectionDef.GetOpenSides(sectionGrid[k][l].shape, sectionGrid[k][l].rotations);
                    }
                }
            }
            // Gates are processed until the queue empties or half of Time.fixedDeltaTime has
            // passed; at 0.02 s per step that allows 10 ms.
            Stopwatch stopwatch = Stopwatch.StartNew();
            int safetyNet = 10;
            while (safetyNet > 0 && openGates.Count > 0 && stopwatch.Elapsed.TotalSeconds < Time.fixedDeltaTime / 2f)
            {
                if (!ResolveOpenGate(openGates[0]))
                {
                    PlasmaLog.LogWarn("Failed to generate section. Resuming generation.");
                }
                else {
                    PlasmaLog.Log("successfully placed section.");
                }
                // The gate is removed whether or not a section was placed, so a failed gate is
                // never retried.
                openGates.RemoveAt(0);
            }
            // Generation finishes here only if the time budget sufficed. Otherwise the component
            // stays enabled, and FixedUpdate carries on with the same queue.
            if (openGates.Count <= 0)
            {
                generationStopwatch.Stop();
                PlasmaLog.Log("Built stage over " + generationStopwatch.ElapsedMilliseconds + "ms in Awake().");
                foreach (var go in toEnableWhenDone)
                {
                    go.SetActive(value: true);
                }
                base.enabled = false;
            }
        }

        /// <summary>
        /// Continues the gate queue in time slices; safetyNet only drops on exceptions, so ten thrown
        /// errors in one frame end that frame's work.
        /// </summary>
        public void FixedUpdate()
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            int safetyNet = 10;
            // Uses the same half-timestep budget as Awake, measured fresh on each physics step.
            while (safetyNet > 0 && openGates.Count > 0 && stopwatch.Elapsed.TotalSeconds < Time.fixedDeltaTime / 2f)
            {
                try
                {
                    if (!ResolveOpenGate(openGates[0]))
                    {
                        PlasmaLog.LogWarn("Failed to generate section. Resuming generation.");
                    }
                    else {
                        PlasmaLog.Log("Successfully placed section.");
                    }
                    openGates.RemoveAt(0);
                }
                catch (Exception e)
                {
                    PlasmaLog.LogError(e.ToString());
                    PlasmaLog.LogWarn("Failed to generate section due to error. Resuming generation.");
                    safetyNet--;
                    // A gate that throws is dropped too, so it cannot stall generation.
                    openGates.RemoveAt(0);
                }
            }
            // Finishing disables the component, so FixedUpdate is no longer called after this.
            if (openGates.Count <= 0)
            {
                generationStopwatch.Stop();
                PlasmaLog.Log("Built stage over " + generationStopwatch.ElapsedMilliseconds + "ms in FixedUpdate()");
                foreach (var go in toEnableWhenDone)
                {
                    go.SetActive(value: true);
                }
                base.enabled = false;
            }
        }

        /// <summary>
        /// Fills the neighbour cell a gate points into, using sections of that cell's planned shape
        /// and rotation; gates of type "none" or "internal", pointing off the grid or into a filled
        /// cell, are dropped.
        /// </summary>
        public bool ResolveOpenGate(GateInfo target)
        {
            PlasmaLog.LogWarn("Resolving gate " + target.position + " to " + target.direction);
            // The cell the gate leads into; for example, a gate at (7, 7) with direction (1, 0)
            // targets (8, 7).
            Vector2Int dest = target.direction + target.position;
            // Bounds are checked before indexing. The target cell must be non-null, which Awake's
            // planning pass provides for every cell.
            if (target.type1 != "none" && target.type1 != "internal" && -1 < dest.x && dest.x < sectionGrid.Length && -1 < dest.y && dest.y < sectionGrid[0].Length && !sectionGrid[dest.x][dest.y].verified)
            {
                CellConnectionData connectionData = sectionGrid[target.position.x + target.direction.x][target.position.y + target.direction.y];
                // Candidates come from the tileset entry at the planned shape's integer value, so
                // sectionDefs must be ordered by SectionShape.
                SectionDef[] shapeSections = sectionTileset.sectionDefs[(int)connectionData.shape].array;
                // Shuffled so that the variant chosen for a shape varies between cells; the first
                // variant that places wins.
                Util.ShuffleArray(shapeSections, localStageRng);
                for (int i = 0; i < shapeSections.Length; i++)
                {
                    SectionDef section = shapeSections[i];
                    // Places the section with the cell's planned rotation, the same rotation its
                    // neighbours' masks were tested against.
                    if (PlaceSection(section, target.position + target.direction, connectionData.rotations))
                    {
                        return true;
                    }
                    PlasmaLog.LogWarn("Could not place section prefab " + section.name + " at " + dest + ".");
                }
            }
            // False covers both a dropped gate and a shape for which no section placed; callers
            // only log the difference.
            return false;
        }

        /// <summary>
        /// Tries the rotation counts allowed for the section's shape in shuffled order and returns
        /// on the first placement. A shape whose GetValidRotationCounts list is empty returns false
        /// without placing anything.
        /// </summary>
        public bool PlaceSectionRandomRot(SectionDef newSection, Vector2Int targetPos)
        {
            int[] validCounts = SectionDef.GetValidRotationCounts(newSection.sectionShape);
            Util.ShuffleArray(validCounts, localStageRng);
            for (int i = 0; i < validCounts.Length; i++)
            {
                if (PlaceSection(newSection, targetPos, validCounts[i]))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Places newSection at pos, turned by rotations quarter turns. It builds the cell's
        /// rotated gate data, queues a gate toward each neighbour that can still take a connection,
        /// and stores the cell as verified. It then instantiates, positions and spawns the prefab.
        /// Anything already at pos is overwritten.
        /// </summary>
        public bool PlaceSection(SectionDef newSection, Vector2Int pos, int rotations = 0)
        {
            // Rotates a copy of the SectionDef's cellData, so the asset and earlier placements keep
            // their gates; rotation 1 turns +X to -Y as the prefab's turn about Y does.
            CellConnectionData cellData = new CellConnectionData(newSection.cellData.gatePosX, newSection.cellData.gatePosY, newSection.cellData.gateNegX, newSection.cellData.gateNegY) { shape = newSection.cellData.shape };
            // Only counts 1 to 3 change the strings; 0 leaves them as they are, and for example 5
            // turns like 1.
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
            // The requested count replaces the counter the Rotate calls updated, and picks the
            // mask row. GetOpenSides needs the count to be within 0 to 3.
            cellData.rotations = rotations;
            cellData.gates = SectionDef.GetOpenSides(cellData.shape, cellData.rotations);
            // +X neighbour: it is eligible when empty, or when planned but unfilled with its -X
            // side (bit 2) open. Only then is the chance roll made, since && short-circuits, so
            // each side draws from the rng only after its bounds and neighbour tests pass.
            if (sectionGrid.Length > pos.x + 1 && (sectionGrid[pos.x + 1][pos.y] == null || (sectionGrid[pos.x + 1][pos.y].gates[1 << 2] && !sectionGrid[pos.x + 1][pos.y].verified)) && localStageRng.RangeFloat(0f, 1f) < chanceToClose)
            {
                if (sectionGrid[pos.x + 1][pos.y] == null)
                {
                    // An empty neighbour records type2 as "null"; otherwise type2 holds the
                    // neighbour's facing gate string.
                    openGates.Add(new GateInfo(cellData.gatePosX, "null", new Vector2Int(pos.x, pos.y), new Vector2Int(1, 0)));
                }
                else
                {
                    openGates.Add(new GateInfo(cellData.gatePosX, sectionGrid[pos.x + 1][pos.y].gateNegX, new Vector2Int(pos.x, pos.y), new Vector2Int(1, 0)));
                }
            }
            // -X neighbour, tested on its +X side (bit 0).
            if (0 <= pos.x - 1 && (sectionGrid[pos.x - 1][pos.y] == null || (sectionGrid[pos.x - 1][pos.y].gates[1 << 0] && !sectionGrid[pos.x - 1][pos.y].verified)) && localStageRng.RangeFloat(0f, 1f) < chanceToClose)
            {
                if (sectionGrid[pos.x - 1][pos.y] == null)
                {
                    openGates.Add(new GateInfo(cellData.gateNegX, "null", new Vector2Int(pos.x, pos.y), new Vector2Int(-1, 0)));
                }
                else
                {
                    openGates.Add(new GateInfo(cellData.gateNegX, sectionGrid[pos.x - 1][pos.y].gatePosX, new Vector2Int(pos.x, pos.y), new Vector2Int(-1, 0)));
                }
            }
            // +Y neighbour, tested on its -Y side (bit 1).
            if (sectionGrid[0].Length > pos.y + 1 && (sectionGrid[pos.x][pos.y + 1] == null || (sectionGrid[pos.x][pos.y + 1].gates[1 << 1] && !sectionGrid[pos.x][pos.y + 1].verified)) && localStageRng.RangeFloat(0f, 1f) < chanceToClose)
            {
                if (sectionGrid[pos.x][pos.y + 1] == null)
                {
                    openGates.Add(new GateInfo(cellData.gatePosY, "null", new Vector2Int(pos.x, pos.y), new Vector2Int(0, 1)));
                }
                else
                {
                    openGates.Add(new GateInfo(cellData.gatePosY, sectionGrid[pos.x][pos.y + 1].gateNegY, new Vector2Int(pos.x, pos.y), new Vector2Int(0, 1)));
                }
            }
            // -Y neighbour, tested on its +Y side (bit 3).
            if (0 <= pos.y - 1 && (sectionGrid[pos.x][pos.y - 1] == null || (sectionGrid[pos.x][pos.y - 1].gates[1 << 3] && !sectionGrid[pos.x][pos.y - 1].verified)) && localStageRng.RangeFloat(0f, 1f) < chanceToClose)
            {
                if (sectionGrid[pos.x][pos.y - 1] == null)
                {
                    openGates.Add(new GateInfo(cellData.gateNegY, "null", new Vector2Int(pos.x, pos.y), new Vector2Int(0, -1)));
                }
                else
                {
                    openGates.Add(new GateInfo(cellData.gateNegY, sectionGrid[pos.x][pos.y - 1].gatePosY, new Vector2Int(pos.x, pos.y), new Vector2Int(0, -1)));
                }
            }
            if (newSection.cellData == null)
            {
                PlasmaLog.LogWarn("celldata is invalid?");
            }
            // The stored cell is this placement's own copy.
            cellData.verified = true;
            // The cell is stored after the neighbour checks, which read only other cells, so this
            // order does not change which gates are queued.
            sectionGrid[pos.x][pos.y] = cellData;
            GameObject inst = Instantiate(newSection.prefab, base.transform);
            // Cell (x, y) maps to local (x * gridSize, 0, y * gridSize), so grid y runs along the
            // parent's Z axis; for example, cell (2, 3) with gridSize g lands at (2g, 0, 3g).
            inst.transform.localPosition = new Vector3(pos.x * sectionTileset.gridSize, 0f, pos.y * sectionTileset.gridSize);
            // Turns the prefab rotations * 90 degrees about the up axis, the same quarter turns
            // applied to the gate strings above.
            inst.transform.Rotate(Vector3.up, rotations * 90);
            inst.transform.localScale = Vector3.one;
            // Spawning replicates the section to clients, which switch the generator off in Awake
            // and build nothing themselves.
            NetworkServer.Spawn(inst);
            
            // SectionedSceneInfo builds its navigation graphs from this list, so only sections
            // added before it runs contribute nodes.
            if (sceneInfo)
            {
                sceneInfo.mapSectionDatas.Add(inst.GetComponent<MapSectionData>());
            }
            return true;
        }

        /// <summary>
        /// Returns the four neighbours in +X, +Y, -X, -Y order. An entry is null both when that
        /// position is off the grid and when the cell is still empty.
        /// </summary>
        public CellConnectionData[] GetBorderingCells(Vector2Int pos)
        {
            CellConnectionData[] array = new CellConnectionData[4];

            if (GetCell(out var output, pos + new Vector2Int(1, 0)))
            {
                array[0] = output;
            }
            else
            {
                array[0] = null;
            }

            if (GetCell(out output, pos + new Vector2Int(0, 1)))
            {
                array[1] = output;
            }
            else
            {
                array[1] = null;
            }

            if (GetCell(out output, pos + new Vector2Int(-1, 0)))
            {
                array[2] = output;
            }
            else
            {
                array[2] = null;
            }

            if (GetCell(out output, pos + new Vector2Int(0, -1)))
            {
                array[3] = output;
            }
            else
            {
                array[3] = null;
            }

            return array;
        }

        /// <summary>
        /// Returns true for any in-bounds position even if the cell is null, so callers must
        /// null-check output. Off-grid positions give false and null.
        /// </summary>
        public bool GetCell(out CellConnectionData output, Vector2Int pos)
        {
            output = null;
            if (pos.x >= 0 && pos.x < sectionGrid.Length && pos.y >= 0 && pos.y < sectionGrid[0].Length)
            {
                output = sectionGrid[pos.x][pos.y];
                return true;
            }
            return false;
        }

        /// <summary>
        /// Receives the MapSectionData of every spawned section. When it is unset, PlaceSection
        /// skips that step.
        /// </summary>
        public SectionedSceneInfo sceneInfo;
    }
}

/*
 * Builds a stage on the server as a grid of prefab sections. Awake places a starting section at
 * startPoint, pre-rolls a shape and rotation for every other cell, and then works through
 * openGates as a first-in, first-out queue. Each resolved gate places a section in the cell it
 * faces, and each placement appends further gates toward that section's unplaced neighbours. Work
 * is capped at half a fixed timestep per call, so a queue left over in Awake is drained across
 * FixedUpdate calls. Once the queue is empty, the held-back objects are switched on and the
 * component disables itself.
 */
using RoR2;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Networking;

namespace PriraTix.GenerativeStage
{
	public class GridGenerator : MonoBehaviour
	{
		public Vector2Int size = new Vector2Int(15, 15);
		/// <summary>
		/// startPoint must lie inside size, since PlaceSection indexes sectionGrid with it
		/// directly.
		/// </summary>
		public Vector2Int startPoint = new Vector2Int(7, 7);

		[SerializeField]
		public SectionTilesetDef sectionTileset;

		/// <summary>
		/// Set in Awake to the run's stage RNG itself, so every shuffle and roll here advances that
		/// shared generator.
		/// </summary>
		public Xoroshiro128Plus localStageRng;

		public SectionedSceneInfo sceneInfo;

		/// <summary>
		/// A side is queued as a gate only when a roll in [0,1) falls below this, so 0.75 queues
		/// about three eligible sides in four.
		/// </summary>
		[Range(0, 1)]
		public float chanceToClose = 0.75f;

		/// <summary>
		/// Entries are taken from the front and PlaceSection appends to the back, so sections
		/// spread outward from the start cell breadth-first.
		/// </summary>
		public List<GateInfo> openGates = new List<GateInfo>();

		[SerializeField]
		public CellConnectionData[][] sectionGrid;

		public GameObject[] toEnableWhenDone = new GameObject[0];

		public void Awake()
		{
			// Generation and NetworkServer.Spawn run only on the server; clients disable the
			// component so FixedUpdate never runs there.
			if (!NetworkServer.active)
			{
				enabled = false;
				return;
			}
			PlasmaLog.Log("Generating terrain.");
			foreach (var go in this.toEnableWhenDone)
			{
				go.SetActive(false);
			}

			generationStopwatch = Stopwatch.StartNew();
			localStageRng = Run.instance.stageRng;

			sectionGrid = new CellConnectionData[size.x][];
			for (int i = 0; i < sectionGrid.Length; i++)
			{
				sectionGrid[i] = new CellConnectionData[size.y];
			}

			// Starting sections are tried in shuffled order until one places; the warning is
			// logged after each failed attempt.
			Util.ShuffleArray(sectionTileset.startingSections, localStageRng);
			for (int startIndex = 0; startIndex < sectionTileset.startingSections.Length; startIndex++)
			{
				if (PlaceSectionRandomRot(sectionTileset.startingSections[startIndex], startPoint))
				{
					break;
				}
				PlasmaLog.LogWarn("Failed to generate starting section.");
			}

			// The start section is placed before this pass, so only its gates can carry a "null"
			// neighbour; every other cell gets a shape and rotation here for ResolveOpenGate to
			// read.
			for (int i = 0; i < sectionGrid.Length; i++)
			{
				for (int j = 0; j < sectionGrid[i].Length; j++)
				{
					if (sectionGrid[i][j] == null || sectionGrid[i][j].shape == SectionDef.SectionShape.Invalid)
					{
						// RangeInt's upper bound is exclusive, so shapes run from DeadEnd (2) to
						// Tri (5) and rotations from 0 to 2.
						sectionGrid[i][j] = new CellConnectionData((SectionDef.SectionShape)localStageRng.RangeInt(2, 6), localStageRng.RangeInt(0, 3));
						sectionGrid[i][j].gates = SectionDef.GetOpenSides(sectionGrid[i][j].shape, sectionGrid[i][j].rotations);
					}
				}
			}

			// Processing stops when the queue empties or half a fixed timestep has passed, e.g. 10
			// ms with a 0.02 s step; each gate is dropped whether or not it placed.
			var stopwatch = Stopwatch.StartNew();
			int safetyNet = 10;
			while (safetyNet > 0 && this.openGates.Count > 0 && stopwatch.Elapsed.TotalSeconds < Time.fixedDeltaTime / 2)
			{
				if (ResolveOpenGate(this.openGates[0]))
				{
					PlasmaLog.Log("successfully placed section.");
				}
				else
				{
					PlasmaLog.LogWarn("Failed to generate section. Resuming generation.");
				}
				this.openGates.RemoveAt(0);
			}
			if (this.openGates.Count > 0)
			{
				return;
			}
			generationStopwatch.Stop();
			PlasmaLog.Log("Built stage over " + generationStopwatch.ElapsedMilliseconds + "ms in Awake().");
			foreach (var go in toEnableWhenDone)
			{
				go.SetActive(true);
			}
			enabled = false;
		}

		/// <summary>
		/// Started in Awake and stopped by whichever call empties the queue, so the logged time
		/// spans every frame of generation.
		/// </summary>
		public Stopwatch generationStopwatch;

		public void FixedUpdate()
		{
			// Same time-boxed loop as Awake, but after ten exceptions in one call it stops until
			// the next FixedUpdate, which starts a fresh count.
			Stopwatch stopwatch = Stopwatch.StartNew();
			int safetyNet = 10;
			while (safetyNet > 0 && this.openGates.Count > 0 && stopwatch.Elapsed.TotalSeconds < Time.fixedDeltaTime / 2)
			{
				try
				{
					if (ResolveOpenGate(this.openGates[0]))
					{
						PlasmaLog.Log("Successfully placed section.");
					}
					else
					{
						PlasmaLog.LogWarn("Failed to generate section. Resuming generation.");
					}
					this.openGates.RemoveAt(0);
				}
				catch (Exception e)
				{
					PlasmaLog.LogError(e.ToString());
					PlasmaLog.LogWarn("Failed to generate section due to error. Resuming generation.");
					safetyNet--;
					// A gate that throws is dropped too, so it cannot stall generation.
					this.openGates.RemoveAt(0);
				}
			}
			if (this.openGates.Count > 0)
			{
				return;
			}
			generationStopwatch.Stop();
			PlasmaLog.Log("Built stage over " + generationStopwatch.ElapsedMilliseconds + "ms in FixedUpdate()");
			foreach (var go in this.toEnableWhenDone)
			{
				go.SetActive(true);
			}
			enabled = false;
		}

		/// <summary>
		/// Places a section in the cell the gate faces, using that cell's pre-rolled shape and
		/// rotation. Returns false for gates typed "none" or "internal", for targets outside the
		/// grid or already filled, or when no section of the shape places.
		/// </summary>
		public bool ResolveOpenGate(GateInfo target)
		{
			PlasmaLog.LogWarn("Resolving gate " + target.position.ToString() + " to " + target.direction.ToString());
			Vector2Int dest = target.direction + target.position;
			// The target must be inside the grid and unverified; it is read without a null check,
			// so Awake's fill pass must already have run.
			if (target.type1 != "none" && target.type1 != "internal" && -1 < dest.x && dest.x < sectionGrid.Length && -1 < dest.y && dest.y < sectionGrid[0].Length && !sectionGrid[dest.x][dest.y].verified)
			{
				var connectionData = sectionGrid[target.position.x + target.direction.x][target.position.y + target.direction.y];
				// The list for the pre-rolled shape is shuffled in place with the stage RNG, and
				// the first candidate that places wins.
				SectionDef[] shapeSections = sectionTileset.sectionDefs[(int)connectionData.shape].array;
				Util.ShuffleArray(shapeSections, localStageRng);

				foreach (SectionDef section in shapeSections)
				{
					if (PlaceSection(section, target.position + target.direction, connectionData.rotations))
						return true;
					PlasmaLog.LogWarn("Could not place section prefab " + section.name + " at " + dest.ToString() + ".");
				}
			}
			return false;
		}



		/// <summary>
		/// Tries each rotation the shape allows, in shuffled order; a shape with no listed
		/// rotations returns false without trying.
		/// </summary>
		public bool PlaceSectionRandomRot(SectionDef newSection, Vector2Int targetPos)
		{
			int[] validCounts = SectionDef.GetValidRotationCounts(newSection.sectionShape);
			Util.ShuffleArray(validCounts, localStageRng);
			for (int i = 0; i < validCounts.Length; i++)
			{
				if (PlaceSection(newSection, targetPos, validCounts[i]))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Rotates a copy of the section's cell data, queues gates toward neighbours, records the
		/// copy and spawns the prefab. Each placement turns its own copy, so the SectionDef and
		/// earlier placements keep their gates.
		/// </summary>
		public bool PlaceSection(SectionDef newSection, Vector2Int pos, int rotations = 0)
		{
			CellConnectionData cellData = new CellConnectionData(newSection.cellData.gatePosX, newSection.cellData.gatePosY, newSection.cellData.gateNegX, newSection.cellData.gateNegY) { shape = newSection.cellData.shape };
			// rotations % 4 picks the turn: 1 runs RotateCCW, 2 RotateBackward and 3 RotateCW.
			switch (rotations % 4)
			{
				case 0:
					break;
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
			// This overwrites the counter the Rotate methods changed, and the value then indexes
			// openSidesTable, so callers must pass 0 to 3.
			cellData.rotations = rotations;

			cellData.gates = SectionDef.GetOpenSides(cellData.shape, cellData.rotations);

			// A side queues a gate toward a neighbour that is null, or that is unverified with the
			// bit checked for that side set in gates. The roll runs only after those checks pass,
			// so the RNG draws a placement consumes depend on the surrounding grid.
			if (sectionGrid.Length > pos.x + 1 && (sectionGrid[pos.x + 1][pos.y] == null || (sectionGrid[pos.x + 1][pos.y].gates[1 << 2] && !sectionGrid[pos.x + 1][pos.y].verified)) && localStageRng.RangeFloat(0, 1) < chanceToClose)
			{
				// A null neighbour gives type2 "null"; otherwise type2 is the neighbour's gate
				// string for the side facing back.
				if (sectionGrid[pos.x + 1][pos.y] == null)
				{
					openGates.Add(new GateInfo(cellData.gatePosX, "null", new Vector2Int(pos.x, pos.y), new Vector2Int(1, 0)));
				}
				else
				{
					openGates.Add(new GateInfo(cellData.gatePosX, sectionGrid[pos.x + 1][pos.y].gateNegX, new Vector2Int(pos.x, pos.y), new Vector2Int(1, 0)));
				}
			}
			if (0 <= pos.x - 1 && (sectionGrid[pos.x - 1][pos.y] == null || (sectionGrid[pos.x - 1][pos.y].gates[1 << 0] && !sectionGrid[pos.x - 1][pos.y].verified)) && localStageRng.RangeFloat(0, 1) < chanceToClose)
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
			// The y bounds use sectionGrid[0].Length, so the grid is taken to be rectangular.
			if (sectionGrid[0].Length > pos.y + 1 && (sectionGrid[pos.x][pos.y + 1] == null || (sectionGrid[pos.x][pos.y + 1].gates[1 << 1] && !sectionGrid[pos.x][pos.y + 1].verified)) && localStageRng.RangeFloat(0, 1) < chanceToClose)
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
			if (0 <= pos.y - 1 && (sectionGrid[pos.x][pos.y - 1] == null || (sectionGrid[pos.x][pos.y - 1].gates[1 << 3] && !sectionGrid[pos.x][pos.y - 1].verified)) && localStageRng.RangeFloat(0, 1) < chanceToClose)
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
			// Marking the cell verified stops later gates and neighbour checks from targeting it
			// again.
			cellData.verified = true;
			sectionGrid[pos.x][pos.y] = cellData;

			GameObject inst = Instantiate<GameObject>(newSection.prefab, transform);
			// Cells sit gridSize apart on local x/z, e.g. gridSize 20 puts cell (7,7) at (140, 0,
			// 140); the prefab turns 90 degrees about up per rotation.
			inst.transform.localPosition = new Vector3(pos.x * sectionTileset.gridSize, 0, pos.y * sectionTileset.gridSize);
			inst.transform.Rotate(Vector3.up, 90 * rotations);
			inst.transform.localScale = Vector3.one;
			NetworkServer.Spawn(inst);

			// Sections register in placement order, which is the order SectionedSceneInfo
			// concatenates their node graphs in.
			if (sceneInfo)
			{
				sceneInfo.mapSectionDatas.Add(inst.GetComponent<MapSectionData>());
			}

			return true;
		}

		/// <summary>
		/// Order is +x, +y, -x, -y; entries are null both outside the grid and for cells not yet
		/// filled.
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

		public bool GetCell(out CellConnectionData output, Vector2Int pos)
		{
			output = null;
			// Returns true for any in-bounds position, even when the stored cell is null, so
			// callers must check output too.
			if (pos.x >= 0 && pos.x < sectionGrid.Length && pos.y >= 0 && pos.y < sectionGrid[0].Length)
			{
				output = sectionGrid[pos.x][pos.y];
				return true;
			}
			return false;
		}

		/// <summary>
		/// position is the placed cell, direction a unit step to the neighbour, and type1 that
		/// section's gate string on this side; ResolveOpenGate skips type1 "none" or "internal".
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
				this.position = pos;
				this.direction = dir;
			}
		}

		[Serializable]
		public class CellConnectionData
		{
			public string gatePosX = "none";
			public string gatePosY = "none";
			public string gateNegX = "none";
			public string gateNegY = "none";
			public SectionDef.SectionShape shape = SectionDef.SectionShape.Invalid;
			public System.Collections.Specialized.BitVector32 gates;

			public int rotations;

			/// <summary>
			/// Set only by PlaceSection; ResolveOpenGate and the neighbour checks skip verified
			/// cells.
			/// </summary>
			public bool verified;

			public CellConnectionData()
			{
				gatePosX = "none";
				gatePosY = "none";
				gateNegX = "none";
				gateNegY = "none";
			}

			/// <summary>
			/// Pre-rolled cells have empty gate strings, so gates toward them get an empty type2.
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

			public CellConnectionData(string N, string E, string S, string W, bool subroom = false)
			{
				gatePosX = N;
				gatePosY = E;
				gateNegX = S;
				gateNegY = W;
			}

			/// <summary>
			/// With PosX a, PosY b, NegX c, NegY d, this gives d, a, b, c; the counter here and in
			/// the other two rotations wraps modulo 3, and PlaceSection overwrites it afterwards.
			/// </summary>
			public void RotateCW()
			{
				rotations = (rotations + 1) % 3;
				string t = gatePosX;
				gatePosX = gateNegY;
				gateNegY = gateNegX;
				gateNegX = gatePosY;
				gatePosY = t;
			}

			public void RotateCCW()
			{
				rotations = (rotations + 2) % 3; //-1 %3
												 //1,2,0 -> 0,1,2
				string t = gatePosX;
				gatePosX = gatePosY;
				gatePosY = gateNegX;
				gateNegX = gateNegY;
				gateNegY = t;
			}

			/// <summary>
			/// Swaps opposite sides; (rotations + 3) % 3 keeps the counter's value modulo 3.
			/// </summary>
			public void RotateBackward()
			{
				rotations = (rotations + 3) % 3;
				string t = gatePosX;
				gatePosX = gateNegX;
				gateNegX = t;
				t = gatePosY;
				gatePosY = gateNegY;
				gateNegY = t;
			}
		}

	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using PriraTix.GenerativeStage;
using R2API;
using RoR2;
using RoR2.Navigation;
using StandIn;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using Object = UnityEngine.Object;
using CellData = PriraTix.GenerativeStage.SectionGenerator.CellConnectionData;
using Shape = PriraTix.GenerativeStage.SectionDef.SectionShape;

namespace PriraTix.Tests
{
    /// <summary>
    /// Each test starts from TestHost.NewRun; where a layout depends on chance, the run's stageRng
    /// is seeded before the generator is made, so each seed's layout repeats from run to run.
    /// </summary>
    public class GenerativeStageTests
    {
        [Fact]
        public void GridGeneratorGrowsEachSectionIntoACellOpenTowardItThenShowsTheStage()
        {
            // One tileset serves every stage load, as the stage's asset does.
            SectionTilesetDef tileset = StageGenKit.Tileset();
            // Eight seeds give eight rolls of the same 7 by 6 grid; every assertion below must
            // hold for each of them.
            for (ulong seed = 1; seed <= 8; seed++)
            {
                TestHost.NewRun().stageRng = new Xoroshiro128Plus(seed);
                SectionedSceneInfo info = StageGenKit.SceneInfo();
                GridGenerator grid = StageGenKit.Make<GridGenerator>(g =>
                {
                    g.size = new Vector2Int(7, 6);
                    g.startPoint = new Vector2Int(3, 3);
                    g.chanceToClose = 1f;
                    g.sectionTileset = tileset;
                    g.toEnableWhenDone = new[] { info.gameObject };
                    g.sceneInfo = info;
                });
                // The grid generator works across frames and disables itself when done. The
                // 100-frame cap keeps a stuck generator from hanging the test; the assert below
                // then fails instead.
                for (int i = 0; i < 100 && grid.enabled; i++) Engine.Frame();

                Assert.False(grid.enabled);
                Assert.True(info.gameObject.activeSelf);
                // Placed sections are parented under the generator, so this finds them all; the
                // next line requires the scene info to list the same sections in the same order.
                MapSectionData[] placed = grid.GetComponentsInChildren<MapSectionData>();
                Assert.Equal(placed, info.mapSectionDatas);
                // Each section must have been spawned on the network, which gives it a non-empty
                // netId.
                Assert.All(placed, p => Assert.False(p.GetComponent<NetworkIdentity>().netId.IsEmpty()));
                // The start prefab is named "Start", so its instance is "Start(Clone)"; it must
                // come first and sit at the start cell's centre, At((3,3)) = (300, 0, 300).
                Assert.Equal(("Start(Clone)", StageGenKit.At(grid.startPoint)), (placed[0].name, placed[0].transform.localPosition));
                // One entry per cell, indexed [x][y]: its four gate names in the order +X, +Y, -X,
                // -Y, or null if the cell was never verified.
                string[][][] record = grid.sectionGrid.Select(column => column.Select(c => c.verified ? new[] { c.gatePosX, c.gatePosY, c.gateNegX, c.gateNegY } : null).ToArray()).ToArray();
                StageGenKit.AssertStandsAsRecorded(info, record);
                // The start's own gates are queued before the other cells are rolled, so only
                // sections past its ring must have a door meeting a neighbour's.
                for (int x = 0; x < 7; x++)
                {
                    for (int y = 0; y < 6; y++)
                    {
                        // For example, (3,5) is 2 steps from the start and must meet a neighbour's
                        // door, while (4,3) is 1 step away and is exempt.
                        if (record[x][y] != null && Math.Abs(x - 3) + Math.Abs(y - 3) > 1)
                            Assert.Contains(Enumerable.Range(0, 4), side => StageGenKit.Meets(record, new Vector2Int(x, y), side));
                    }
                }
            }
        }

        [Fact]
        public void GridGeneratorDropsAGateThatThrowsAndStillShowsTheStage()
        {
            // No Tri list: a gate into a cell planned as a Tri throws.
            SectionTilesetDef tileset = StageGenKit.Tileset();
            // Only the list at the Tri index is cleared; the start section is a Tri too, but it
            // comes from startingSections and is still placed.
            tileset.sectionDefs[(int)Shape.Tri] = null;
            TestHost.NewRun().stageRng = new Xoroshiro128Plus(1);
            var stage = new GameObject("Stage");
            // Size and start point are left at the component's defaults; only the tileset and the
            // object to show are set.
            GridGenerator grid = StageGenKit.Make<GridGenerator>(g =>
            {
                g.sectionTileset = tileset;
                g.toEnableWhenDone = new[] { stage };
            });
            for (int i = 0; i < 100 && grid.enabled; i++) Engine.Frame();

            // Even with a gate throwing, the generator must finish, disable itself and activate
            // the stage object.
            Assert.False(grid.enabled);
            Assert.True(stage.activeSelf);
        }

        [Fact]
        public void SectionGeneratorPlacesSectionsAndRoomsWhoseFacingGatesMatch()
        {
            // Summed over all seeds: occupied cells minus placed sections. Only the two-cell
            // LargeRoom1Exit covers more cells than it adds sections, so a positive total shows at
            // least one such room was placed.
            int rooms = 0;
            // The start opens "standard" on all four sides.
            SectionDef start = StageGenKit.Rooms(Shape.FullIntersection, ("standard", "standard", "standard", "standard", 0));
            // The LargeRoom1Exit spans offsets 0 and 1 along +X. Its two cells face each other
            // with "internal" gates, so AssertMeets also accepts the room's own inner join.
            SectionDef[] sections =
            {
                StageGenKit.Rooms(Shape.DeadEnd, ("standard", "none", "none", "none", 0)),
                StageGenKit.Rooms(Shape.Straight, ("standard", "none", "standard", "none", 0)),
                StageGenKit.Rooms(Shape.Bend, ("standard", "standard", "none", "none", 0)),
                StageGenKit.Rooms(Shape.LargeRoom1Exit, ("internal", "none", "standard", "none", 0), ("none", "none", "internal", "none", 1)),
            };
            for (ulong seed = 1; seed <= 8; seed++)
            {
                TestHost.NewRun().stageRng = new Xoroshiro128Plus(seed);
                SectionedSceneInfo info = StageGenKit.SceneInfo();
                SectionGenerator generator = StageGenKit.Make<SectionGenerator>(g =>
                {
                    g.size = new Vector2Int(9, 8);
                    g.startPoint = new Vector2Int(4, 4);
                    // Uses the same 100-unit cell as At, so the node positions in
                    // AssertStandsAsRecorded line up with the cells.
                    g.gridSize = StageGenKit.Grid;
                    g.sceneInfo = info;
                    g.startingSectionDefs = new[] { start };
                    // Ten empty lists. Only list 6 is filled, so every non-start section comes
                    // from the array set on the next line.
                    g.sectionDefs = Enumerable.Range(0, 10).Select(i => new SerializedSectionList()).ToArray();
                    g.sectionDefs[6].array = sections;
                });
                // No toEnableWhenDone is set here, so the scene info is activated by hand; the
                // section generator has already placed everything during Make, with no frames run.
                info.gameObject.SetActive(true);

                MapSectionData[] placed = generator.GetComponentsInChildren<MapSectionData>();
                Assert.Equal(placed, info.mapSectionDatas);
                // Occupied cells hold their connection data; empty cells are null, and the check
                // loop below skips them.
                CellData[][] grid = generator.sectionGrid;
                rooms += grid.SelectMany(column => column).Count(c => c != null) - placed.Length;
                for (int x = 0; x < 9; x++)
                {
                    for (int y = 0; y < 8; y++)
                    {
                        if (grid[x][y] == null) continue;
                        // Each side is checked against the neighbour's opposite gate. For example,
                        // a cell at x = 8 has its +X side off the 9-wide grid, so its gatePosX
                        // must contain "none".
                        StageGenKit.AssertMeets(grid, x + 1, y, grid[x][y].gatePosX, n => n.gateNegX);
                        StageGenKit.AssertMeets(grid, x - 1, y, grid[x][y].gateNegX, n => n.gatePosX);
                        StageGenKit.AssertMeets(grid, x, y + 1, grid[x][y].gatePosY, n => n.gateNegY);
                        StageGenKit.AssertMeets(grid, x, y - 1, grid[x][y].gateNegY, n => n.gatePosY);
                    }
                }
                // Unlike the grid test, every non-null cell counts here, since this generator's
                // cell data is read without a verified flag.
                StageGenKit.AssertStandsAsRecorded(info, grid.Select(column => column.Select(c => c == null ? null : new[] { c.gatePosX, c.gatePosY, c.gateNegX, c.gateNegY }).ToArray()).ToArray());
            }
            Assert.True(rooms > 0);
        }

        [Fact]
        public void SectionGeneratorDropsAGateThatThrowsAndGoesOn()
        {
            // The start's "door" side needs the Tri list, left unset: the gate there throws. The
            // cell on its "standard" side still gets its dead end, whichever way the start turned.
            SectionDef start = StageGenKit.Rooms(Shape.Straight, ("door", "none", "standard", "none", 0));
            // Two dead ends, one opening on +X and one on -X, so the cell on the start's
            // "standard" side can be closed whichever way the start was turned.
            SectionDef[] ends = { StageGenKit.Rooms(Shape.DeadEnd, ("standard", "none", "none", "none", 0)), StageGenKit.Rooms(Shape.DeadEnd, ("none", "none", "standard", "none", 0)) };
            for (ulong seed = 1; seed <= 8; seed++)
            {
                TestHost.NewRun().stageRng = new Xoroshiro128Plus(seed);
                SectionGenerator generator = StageGenKit.Make<SectionGenerator>(g =>
                {
                    // A 3 by 1 row with the start in the middle, so each of the start's two open
                    // sides has exactly one neighbour cell.
                    g.size = new Vector2Int(3, 1);
                    g.startPoint = new Vector2Int(1, 0);
                    g.startingSectionDefs = new[] { start };
                    // Null, not empty, at the Tri index; this is what makes the start's "door"
                    // gate throw.
                    g.sectionDefs = Enumerable.Range(0, 10).Select(i => i == (int)Shape.Tri ? null : new SerializedSectionList()).ToArray();
                    g.sectionDefs[6].array = ends;
                });

                // Two sections: the start and one dead end. The cell on the door side stays empty.
                Assert.Equal(2, generator.GetComponentsInChildren<MapSectionData>().Length);
            }
        }

        [Fact]
        public void GeneratorsLeaveTheLayoutToTheServerOnAClient()
        {
            TestHost.NewRun();
            // Client only, so the generators must not lay anything out; any exception they log is
            // collected.
            Network.StartClientOnly();
            var errors = new List<string>();
            // Only messages logged as exceptions are kept; other log types pass.
            Action<LogType, string> listen = (type, message) => { if (type == LogType.Exception) errors.Add(message); };
            Engine.onLog += listen;
            try
            {
                // The grid generator gets a tileset so a missing tileset cannot be what stops it.
                // The section generator gets no setup at all.
                GridGenerator grid = StageGenKit.Make<GridGenerator>(g => g.sectionTileset = StageGenKit.Tileset());
                SectionGenerator sections = StageGenKit.Make<SectionGenerator>();
                // One frame gives the grid generator its chance to work; neither generator may log
                // an exception or place a section.
                Engine.Frame();
                Assert.Empty(errors);
                Assert.Empty(grid.GetComponentsInChildren<MapSectionData>());
                Assert.Empty(sections.GetComponentsInChildren<MapSectionData>());
            }
            finally
            {
                // Runs even if an assert fails: the listener is removed and the host restarted, so
                // later tests run as server again.
                Engine.onLog -= listen;
                Network.Reset();
                Network.StartHost();
            }
        }

        [Fact]
        public void SceneInfoMergesSectionNodesAndLinksCloseBorderNodesBothWays()
        {
            TestHost.NewRun();
            // Each section: a border node 9 units out along +X, linked from its centre node.
            MapSectionData a = StageGenKit.Section(Vector3.zero, Quaternion.identity);
            // Turned 180° about Y, b's border node lands at 20 - 9 = 11 on X, 2 units from a's at
            // 9, and its centre stays at 20.
            MapSectionData b = StageGenKit.Section(new Vector3(20f, 0f, 0f), Quaternion.Euler(0f, 180f, 0f));
            SectionedSceneInfo info = StageGenKit.SceneInfo(true, a, b);

            NodeGraph graph = info.GetNodeGraph(MapNodeGroup.GraphType.Ground);
            // Nodes keep each section's own order, border first and then centre, with a's nodes
            // before b's: indices 0 and 1 are a's, 2 and 3 are b's.
            Assert.Equal(new[] { new Vector3Int(9, 0, 0), Vector3Int.zero, new Vector3Int(11, 0, 0), new Vector3Int(20, 0, 0) }, graph.nodes.Select(n => Vector3Int.RoundToInt(n.position)));
            var links = graph.links.Select(l => (l.nodeIndexA.nodeIndex, l.nodeIndexB.nodeIndex)).ToList();
            // (1,0) and (3,2) are each section's own centre-to-border links. (0,2) and (2,0) are
            // the new link between the close border nodes, made in both directions.
            Assert.Equal(new[] { (0, 2), (1, 0), (2, 0), (3, 2) }, links.OrderBy(l => l));
            // Links must be grouped by start node: the slice each node's linkListIndex points at
            // holds only links leaving that node.
            Assert.All(graph.nodes.Select((n, i) => (n, i)), node => Assert.All(
                graph.links.Skip(node.n.linkListIndex.index).Take((int)node.n.linkListIndex.size), l => Assert.Equal(node.i, l.nodeIndexA.nodeIndex)));
            // The border-to-border link scores the gap between the two border nodes, 11 - 9 = 2.
            Assert.Equal(2f, graph.links.Single(l => l.nodeIndexA.nodeIndex == 0).distanceScore, 3);
            // Both sections bring empty air graphs, so the merged air graph is empty too.
            Assert.Empty(info.GetNodeGraph(MapNodeGroup.GraphType.Air).nodes);
        }

        /// <summary>
        /// Direction indices 0 to 5 map to +X, -X, +Y, -Y, +Z, -Z, as the inline data shows.
        /// </summary>
        [Theory]
        [InlineData(0, 1, 0, 0)]
        [InlineData(1, -1, 0, 0)]
        [InlineData(2, 0, 1, 0)]
        [InlineData(3, 0, -1, 0)]
        [InlineData(4, 0, 0, 1)]
        [InlineData(5, 0, 0, -1)]
        public void WalkerStepsOneCellInItsDirectionAndStaysInBounds(byte direction, int dx, int dy, int dz)
        {
            TestHost.NewRun();
            WalkerGenerator walker = StageGenKit.Make<WalkerGenerator>(w =>
            {
                // A 3-cube with the walker at its centre (1,1,1): one step in any direction
                // reaches the edge. A turn chance of 0 rules out turning on its own.
                w.gridSizeX = w.gridSizeY = w.gridSizeZ = 3;
                w.turnchance = 0f;
            });
            walker.walkerPosition = Vector3Int.one;
            walker.walkerDirectionIndex = direction;
            walker.walkerRemainingLength = 5;
            var next = new Vector3Int(1 + dx, 1 + dy, 1 + dz);

            walker.StepWalker();
            Assert.Equal(next, walker.walkerPosition);
            // Only the cell stepped into is queued for generation, not the cell the walker started
            // from.
            Assert.Equal(new[] { next }, walker.coordsToGenerate);
            // The next cell that way is off the grid: the walker stays.
            walker.StepWalker();
            Assert.Equal(next, walker.walkerPosition);
        }

        /// <summary>
        /// Expected direction ranges: from X, a turn goes to Y (2 to 3); from Y, to X (0 to 1);
        /// from Z, to X or Y (0 to 3). With turnVerticalChance 1, X turns to Z (4 to 5).
        /// </summary>
        [Theory]
        [InlineData(0, 0f, 2, 3)]
        [InlineData(2, 0f, 0, 1)]
        [InlineData(4, 0f, 0, 3)]
        [InlineData(0, 1f, 4, 5)]
        public void WalkerTurnsOffTheGridOntoAnotherAxisAndBranchesShorter(byte direction, float verticalChance, int lowest, int highest)
        {
            TestHost.NewRun();
            WalkerGenerator walker = StageGenKit.Make<WalkerGenerator>(w =>
            {
                w.gridSizeX = w.gridSizeY = w.gridSizeZ = 3;
                w.turnchance = 0f;
                w.turnVerticalChance = verticalChance;
                // A branch chance of 1 makes the turn queue exactly one branch walker, which the
                // Single call below relies on.
                w.branchChance = 1f;
            });
            walker.walkerPosition = Vector3Int.one;
            walker.walkerDirectionIndex = direction;
            walker.walkerRemainingLength = 5;

            walker.StepWalker();
            // The first step reaches the edge; the second would leave the grid, so the walker
            // turns instead.
            walker.StepWalker();
            Assert.InRange(walker.walkerDirectionIndex, lowest, highest);
            // The branch takes at most branchMaxLength (0.8) of the 4 cells left.
            Assert.InRange(walker.cuedWalkers.Single().walkerRemainingLength, 0, 3);
        }

        [Fact]
        public void WalkerWalksItsWalkerThenEachBranch()
        {
            // Seeded so the branch rolls, and so the counts below, repeat.
            TestHost.NewRun().stageRng = new Xoroshiro128Plus(1);
            WalkerGenerator walker = StageGenKit.Make<WalkerGenerator>(w =>
            {
                w.gridSizeX = w.gridSizeY = w.gridSizeZ = 7;
                w.walkerPosition = new Vector3Int(3, 3, 3);
                w.walkerRemainingLength = 12;
                w.branchChance = 0.5f;
            });

            // Activation in Make walks the main walker and every queued branch to their ends with
            // no frames run, so the queue is already empty.
            Assert.Empty(walker.cuedWalkers);
            // The main walk alone is 12 cells long, so at least 12 coordinates are queued.
            Assert.True(walker.coordsToGenerate.Count >= 12);
            // Each walk ends on a point of interest: the walker's and at least one branch's.
            Assert.True(walker.poisToGenerate.Count > 1);
        }
    }

    /// <summary>Stage objects, sections and tilesets made for the generative stage tests.</summary>
    static class StageGenKit
    {
        /// <summary>A stage object: its component is set up before the engine wakes it (or left
        /// asleep).</summary>
        public static T Make<T>(Action<T> setup = null, bool active = true) where T : Component
        {
            var go = new GameObject(typeof(T).Name);
            // Kept inactive while the component is added and set up, so its Awake and OnEnable see
            // the configured fields only once the object is activated.
            go.SetActive(false);
            T component = go.AddComponent<T>();
            setup?.Invoke(component);
            // With active false, the object stays asleep for the caller to wake, as SceneInfo does
            // by default.
            go.SetActive(active);
            return component;
        }

        /// <summary>The cell size the generator tests lay sections out on.</summary>
        public const float Grid = 100f;

        /// <summary>
        /// Gate order +X, +Y, -X, -Y, with the grid's y being world z. Side (s + 2) % 4 is the
        /// opposite side; for example, 0 (+X) faces 2 (-X).
        /// </summary>
        static readonly Vector2Int[] Sides = { Vector2Int.right, Vector2Int.up, Vector2Int.left, Vector2Int.down };

        /// <summary>Where a cell's centre node stands, or (1 up, 45 toward the side +X, +Y, -X, -Y)
        /// its door node; the grid's y is the world's z.</summary>
        public static Vector3 At(Vector2Int cell, int side = -1)
        {
            // For example, At((3,3), 0) = (345, 1, 300), and its neighbour's facing door At((4,3),
            // 2) = (355, 1, 300): two meeting doors sit 10 units apart.
            Vector2 p = (Vector2)cell * Grid + (side < 0 ? Vector2.zero : (Vector2)Sides[side] * 45f);
            return new Vector3(p.x, side < 0 ? 0f : 1f, p.y);
        }

        /// <summary>A section prefab of cells (offset and gates +X, +Y, -X, -Y): its ground graph holds
        /// a door node at each "standard" gate (the border nodes), then a node at each cell's centre.</summary>
        static GameObject SectionPrefab(string name, params (Vector2Int offset, string[] gates)[] cells)
        {
            // One door per "standard" gate, cell by cell in side order; "none" and "internal"
            // gates get no node.
            Vector3[] doors = cells.SelectMany(c => Enumerable.Range(0, 4).Where(side => c.gates[side] == "standard").Select(side => At(c.offset, side))).ToArray();
            var ground = ScriptableObject.CreateInstance<NodeGraph>();
            ground.nodes = doors.Concat(cells.Select(c => At(c.offset))).Select(p => new NodeGraph.Node { position = p }).ToArray();
            var template = new GameObject(name, typeof(MapSectionData));
            var data = template.GetComponent<MapSectionData>();
            data.connectingGroundNodes = doors.Length;
            data.importNodeGraphGround = ground;
            data.importNodeGraphAir = ScriptableObject.CreateInstance<NodeGraph>();
            // The nodes are extracted on the template, before it is cloned.
            data.ExtractAllNodes();
            // The template is cloned into a network-registered prefab, then destroyed, so only the
            // prefab remains in the scene.
            GameObject prefab = PrefabAPI.InstantiateClone(template, name, true);
            Object.DestroyImmediate(template);
            return prefab;
        }

        /// <summary>A grid section whose gates (names +X, +Y, -X, -Y at rotation 0) follow its shape.</summary>
        static SectionDef GridSection(Shape shape, string name, params string[] gates)
        {
            var def = ScriptableObject.CreateInstance<SectionDef>();
            def.sectionShape = shape;
            def.prefab = SectionPrefab(name, (Vector2Int.zero, gates));
            // A single cell carrying the four gate names and the shape.
            def.cellData = new GridGenerator.CellConnectionData(gates[0], gates[1], gates[2], gates[3]) { shape = shape };
            return def;
        }

        public static SectionTilesetDef Tileset()
        {
            var tileset = ScriptableObject.CreateInstance<SectionTilesetDef>();
            tileset.gridSize = Grid;
            // The start is a Tri that opens on +X, -X and -Y and is closed on +Y.
            tileset.startingSections = new[] { GridSection(Shape.Tri, "Start", "standard", "none", "standard", "standard") };
            // Ten lists, one per shape index; only DeadEnd, Straight, Bend and Tri are filled
            // below.
            tileset.sectionDefs = Enumerable.Range(0, 10).Select(i => new SerializedSectionList()).ToArray();
            tileset.sectionDefs[(int)Shape.DeadEnd].array = new[] { GridSection(Shape.DeadEnd, "DeadEnd", "standard", "none", "none", "none") };
            tileset.sectionDefs[(int)Shape.Straight].array = new[] { GridSection(Shape.Straight, "Straight", "standard", "none", "standard", "none") };
            tileset.sectionDefs[(int)Shape.Bend].array = new[] { GridSection(Shape.Bend, "Bend", "standard", "none", "none", "standard") };
            tileset.sectionDefs[(int)Shape.Tri].array = new[] { GridSection(Shape.Tri, "Tri", "standard", "none", "standard", "standard") };
            return tileset;
        }

        /// <summary>A section of one or more cells along +X: gates +X, +Y, -X, -Y and the cell's x offset.</summary>
        public static SectionDef Rooms(Shape shape, params (string px, string py, string nx, string ny, int x)[] cells)
        {
            var def = ScriptableObject.CreateInstance<SectionDef>();
            def.sectionShape = shape;
            def.prefab = SectionPrefab(shape.ToString(), cells.Select(c => (new Vector2Int(c.x, 0), new[] { c.px, c.py, c.nx, c.ny })).ToArray());
            // Each cell carries its gates and its x offset from the section's origin, matching the
            // prefab cells built just above.
            def.cellDatas = cells.Select(c => new CellData(c.px, c.py, c.nx, c.ny) { offset = new Vector2Int(c.x, 0) }).ToArray();
            return def;
        }

        /// <summary>A gate meets the border with "none", or an occupied neighbour's facing gate of the same name.</summary>
        public static void AssertMeets(CellData[][] grid, int x, int y, string gate, Func<CellData, string> facing)
        {
            // Off the grid, the gate name must contain "none" (a substring check). Inside the
            // grid, an empty neighbour accepts any gate.
            if (x < 0 || y < 0 || x >= grid.Length || y >= grid[0].Length) Assert.Contains("none", gate);
            else if (grid[x][y] != null) Assert.Equal(gate, facing(grid[x][y]));
        }

        /// <summary>A sectioned scene info with ground and air graphs to merge into, asleep until the
        /// stage is built unless made active.</summary>
        public static SectionedSceneInfo SceneInfo(bool active = false, params MapSectionData[] sections) => Make<SectionedSceneInfo>(i =>
        {
            // Empty settable graphs, for the sections' nodes to be merged into.
            i.groundNodesAsset = ScriptableObject.CreateInstance<SettableNodeGraph>();
            i.airNodesAsset = ScriptableObject.CreateInstance<SettableNodeGraph>();
            // Sections are listed up front; the sectioned tests instead leave the list empty for
            // the generator to fill.
            i.mapSectionDatas.AddRange(sections);
        }, active);

        /// <summary>The grid recorded a "standard" gate on this side of the cell and the neighbour's
        /// facing gate as "standard" too (record: by cell, gates +X, +Y, -X, -Y, null where empty).</summary>
        public static bool Meets(string[][][] record, Vector2Int cell, int side)
        {
            Vector2Int next = cell + Sides[side];
            // For example, cell (3,3) side 0 meets when its +X gate and (4,3)'s -X gate are both
            // "standard". An empty neighbour gives null through ?. and so does not meet.
            return record[cell.x][cell.y][side] == "standard" && next.x >= 0 && next.y >= 0 && next.x < record.Length && next.y < record[0].Length
                && record[next.x][next.y]?[(side + 2) % 4] == "standard";
        }

        /// <summary>The merged ground graph stands as the grid recorded: a centre node at each recorded
        /// cell and nowhere else (no two sections overlap), a door node at each recorded "standard"
        /// gate and nowhere else, and a link between each two doors recorded as meeting.</summary>
        public static void AssertStandsAsRecorded(SectionedSceneInfo info, string[][][] record)
        {
            NodeGraph graph = info.GetNodeGraph(MapNodeGroup.GraphType.Ground);
            var cells = Enumerable.Range(0, record.Length).SelectMany(x => Enumerable.Range(0, record[0].Length).Select(y => new Vector2Int(x, y))).Where(c => record[c.x][c.y] != null).ToList();
            var doors = cells.SelectMany(c => Enumerable.Range(0, 4).Where(side => record[c.x][c.y][side] == "standard").Select(side => (c, side))).ToList();
            // Both lists are sorted by (y, x, z), so centres (y = 0) precede doors (y = 1);
            // equality means no node is missing, added or doubled.
            Assert.Equal(cells.Select(c => At(c)).Concat(doors.Select(d => At(d.c, d.side))).Select(Vector3Int.RoundToInt).OrderBy(p => (p.y, p.x, p.z)),
                graph.nodes.Select(n => Vector3Int.RoundToInt(n.position)).OrderBy(p => (p.y, p.x, p.z)));
            var links = graph.links.Select(l => (Vector3Int.RoundToInt(graph.nodes[l.nodeIndexA.nodeIndex].position), Vector3Int.RoundToInt(graph.nodes[l.nodeIndexB.nodeIndex].position))).ToList();
            // Only the link from this door to the facing door is required. Since Meets holds from
            // both sides, both directions end up checked.
            Assert.All(doors.Where(d => Meets(record, d.c, d.side)), d => Assert.Contains((Vector3Int.RoundToInt(At(d.c, d.side)), Vector3Int.RoundToInt(At(d.c + Sides[d.side], (d.side + 2) % 4))), links));
        }

        /// <summary>A placed section: a centre node and a border node 9 units along its +X, linked centre to border.</summary>
        public static MapSectionData Section(Vector3 position, Quaternion rotation)
        {
            var graph = ScriptableObject.CreateInstance<NodeGraph>();
            graph.nodes = new[] { new NodeGraph.Node { position = new Vector3(9f, 0f, 0f) }, new NodeGraph.Node() };
            graph.links = new[] { new NodeGraph.Link { nodeIndexA = new NodeIndex(1), nodeIndexB = new NodeIndex(0), distanceScore = 9f } };
            return Make<MapSectionData>(s =>
            {
                s.transform.SetPositionAndRotation(position, rotation);
                s.connectingGroundNodes = 1;
                s.importNodeGraphGround = graph;
                s.importNodeGraphAir = ScriptableObject.CreateInstance<NodeGraph>();
                s.ExtractAllNodes();
            });
        }
    }
}

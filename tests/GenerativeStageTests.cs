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
    public class GenerativeStageTests
    {
        [Fact]
        public void GridGeneratorGrowsEachSectionIntoACellOpenTowardItThenShowsTheStage()
        {
            for (ulong seed = 1; seed <= 8; seed++)
            {
                TestHost.NewRun().stageRng = new Xoroshiro128Plus(seed);
                var done = new GameObject("Done");
                var info = StageGenKit.Make<SectionedSceneInfo>(active: false);
                GridGenerator grid = StageGenKit.Make<GridGenerator>(g =>
                {
                    g.size = new Vector2Int(5, 5);
                    g.startPoint = new Vector2Int(2, 2);
                    g.chanceToClose = 1f;
                    g.sectionTileset = StageGenKit.Tileset();
                    g.toEnableWhenDone = new[] { done };
                    g.sceneInfo = info;
                });
                for (int i = 0; i < 100 && grid.enabled; i++) Engine.Frame();

                Assert.False(grid.enabled);
                Assert.True(done.activeSelf);
                MapSectionData[] placed = grid.GetComponentsInChildren<MapSectionData>();
                Assert.Equal(placed, info.mapSectionDatas);
                Assert.All(placed, p => Assert.False(p.GetComponent<NetworkIdentity>().netId.IsEmpty()));
                var cells = placed.Select(p => new Vector2Int(Mathf.RoundToInt(p.transform.localPosition.x / 10f), Mathf.RoundToInt(p.transform.localPosition.z / 10f))).ToList();
                Assert.Equal(cells.Count, cells.Distinct().Count());
                Assert.All(cells, c => Assert.InRange(c.x, 0, 4));
                Assert.All(cells, c => Assert.InRange(c.y, 0, 4));
                string[] names = placed.Select(p => p.name.Replace("(Clone)", "")).ToArray();
                Assert.Equal("Start", names[cells.IndexOf(grid.startPoint)]);
                // Open sides as the grid reads them: bit 0 +X, 1 -Y, 2 -X, 3 +Y (the prefab turns
                // clockwise by 90 degrees a step). The start's own gates are queued before the other
                // cells are rolled, so only sections past its ring are checked.
                var sides = new[] { new Vector2Int(1, 0), new Vector2Int(0, -1), new Vector2Int(-1, 0), new Vector2Int(0, 1) };
                for (int i = 0; i < placed.Length; i++)
                {
                    if (Math.Abs(cells[i].x - 2) + Math.Abs(cells[i].y - 2) <= 1) continue;
                    int open = SectionDef.GetOpenSides((Shape)Enum.Parse(typeof(Shape), names[i]), Mathf.RoundToInt(placed[i].transform.localEulerAngles.y / 90f) % 4).Data;
                    Assert.Contains(Enumerable.Range(0, 4), side => (open & (1 << side)) != 0 && cells.Contains(cells[i] + sides[side]));
                }
            }
        }

        [Fact]
        public void SectionGeneratorPlacesSectionsAndRoomsWhoseFacingGatesMatch()
        {
            int rooms = 0;
            for (ulong seed = 1; seed <= 8; seed++)
            {
                TestHost.NewRun().stageRng = new Xoroshiro128Plus(seed);
                var info = StageGenKit.Make<SectionedSceneInfo>(active: false);
                SectionGenerator generator = StageGenKit.Make<SectionGenerator>(g =>
                {
                    g.size = new Vector2Int(5, 5);
                    g.startPoint = new Vector2Int(2, 2);
                    g.gridSize = 10f;
                    g.sceneInfo = info;
                    g.startingSectionDefs = new[] { StageGenKit.Rooms(Shape.FullIntersection, ("standard", "standard", "standard", "standard", 0)) };
                    g.sectionDefs = Enumerable.Range(0, 10).Select(i => new SerializedSectionList()).ToArray();
                    g.sectionDefs[6].array = new[]
                    {
                        StageGenKit.Rooms(Shape.DeadEnd, ("standard", "none", "none", "none", 0)),
                        StageGenKit.Rooms(Shape.Straight, ("standard", "none", "standard", "none", 0)),
                        StageGenKit.Rooms(Shape.Bend, ("standard", "standard", "none", "none", 0)),
                        StageGenKit.Rooms(Shape.LargeRoom1Exit, ("internal", "none", "standard", "none", 0), ("none", "none", "internal", "none", 1)),
                    };
                });

                MapSectionData[] placed = generator.GetComponentsInChildren<MapSectionData>();
                Assert.Equal(placed, info.mapSectionDatas);
                CellData[][] grid = generator.sectionGrid;
                rooms += grid.SelectMany(column => column).Count(c => c != null) - placed.Length;
                for (int x = 0; x < 5; x++)
                {
                    for (int y = 0; y < 5; y++)
                    {
                        if (grid[x][y] == null) continue;
                        StageGenKit.AssertMeets(grid, x + 1, y, grid[x][y].gatePosX, n => n.gateNegX);
                        StageGenKit.AssertMeets(grid, x - 1, y, grid[x][y].gateNegX, n => n.gatePosX);
                        StageGenKit.AssertMeets(grid, x, y + 1, grid[x][y].gatePosY, n => n.gateNegY);
                        StageGenKit.AssertMeets(grid, x, y - 1, grid[x][y].gateNegY, n => n.gatePosY);
                    }
                }
            }
            Assert.True(rooms > 0);
        }

        [Fact]
        public void GeneratorsLeaveTheLayoutToTheServerOnAClient()
        {
            TestHost.NewRun();
            Network.StartClientOnly();
            var errors = new List<string>();
            Action<LogType, string> listen = (type, message) => { if (type == LogType.Exception) errors.Add(message); };
            Engine.onLog += listen;
            try
            {
                GridGenerator grid = StageGenKit.Make<GridGenerator>(g => g.sectionTileset = StageGenKit.Tileset());
                SectionGenerator sections = StageGenKit.Make<SectionGenerator>();
                Engine.Frame();
                Assert.Empty(errors);
                Assert.Empty(grid.GetComponentsInChildren<MapSectionData>());
                Assert.Empty(sections.GetComponentsInChildren<MapSectionData>());
            }
            finally
            {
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
            MapSectionData b = StageGenKit.Section(new Vector3(20f, 0f, 0f), Quaternion.Euler(0f, 180f, 0f));
            var info = StageGenKit.Make<SectionedSceneInfo>(i =>
            {
                i.groundNodesAsset = ScriptableObject.CreateInstance<SettableNodeGraph>();
                i.airNodesAsset = ScriptableObject.CreateInstance<SettableNodeGraph>();
                i.mapSectionDatas.AddRange(new[] { a, b });
            });

            NodeGraph graph = info.GetNodeGraph(MapNodeGroup.GraphType.Ground);
            Assert.Equal(new[] { new Vector3Int(9, 0, 0), Vector3Int.zero, new Vector3Int(11, 0, 0), new Vector3Int(20, 0, 0) }, graph.nodes.Select(n => Vector3Int.RoundToInt(n.position)));
            var links = graph.links.Select(l => (l.nodeIndexA.nodeIndex, l.nodeIndexB.nodeIndex)).ToList();
            Assert.Equal(new[] { (0, 2), (1, 0), (2, 0), (3, 2) }, links.OrderBy(l => l));
            Assert.All(graph.nodes.Select((n, i) => (n, i)), node => Assert.All(
                graph.links.Skip(node.n.linkListIndex.index).Take((int)node.n.linkListIndex.size), l => Assert.Equal(node.i, l.nodeIndexA.nodeIndex)));
            Assert.Equal(2f, graph.links.Single(l => l.nodeIndexA.nodeIndex == 0).distanceScore, 3);
            Assert.Empty(info.GetNodeGraph(MapNodeGroup.GraphType.Air).nodes);
        }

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
                w.gridSizeX = w.gridSizeY = w.gridSizeZ = 3;
                w.turnchance = 0f;
            });
            walker.walkerPosition = Vector3Int.one;
            walker.walkerDirectionIndex = direction;
            walker.walkerRemainingLength = 5;
            var next = new Vector3Int(1 + dx, 1 + dy, 1 + dz);

            walker.StepWalker();
            Assert.Equal(next, walker.walkerPosition);
            Assert.Equal(new[] { next }, walker.coordsToGenerate);
            // The next cell that way is off the grid: the walker stays.
            walker.StepWalker();
            Assert.Equal(next, walker.walkerPosition);
        }

        [Fact]
        public void GatesTurnWithTheirSection()
        {
            var cell = new CellData("a", "b", "c", "d") { offset = new Vector2Int(1, 0) };
            cell.RotateCW();
            Assert.Equal(("d", "a", "b", "c", new Vector2Int(0, 1)), (cell.gatePosX, cell.gatePosY, cell.gateNegX, cell.gateNegY, cell.offset));
            cell.RotateCW();
            cell.RotateBackward();
            Assert.Equal(("a", "b", new Vector2Int(1, 0)), (cell.gatePosX, cell.gatePosY, cell.offset));
            cell.RotateCCW();
            Assert.Equal(("b", "c", new Vector2Int(0, -1)), (cell.gatePosX, cell.gatePosY, cell.offset));

            var gridCell = new GridGenerator.CellConnectionData("a", "b", "c", "d");
            gridCell.RotateCW();
            gridCell.RotateCCW();
            Assert.Equal(("a", "b", "c", "d"), (gridCell.gatePosX, gridCell.gatePosY, gridCell.gateNegX, gridCell.gateNegY));
        }

        [Theory]
        [InlineData(Shape.DeadEnd, 1, new[] { 0 })]
        [InlineData(Shape.Straight, 2, new[] { 0, 2 })]
        [InlineData(Shape.Bend, 2, new[] { 0, 1 })]
        [InlineData(Shape.Tri, 3, new[] { 0, 1, 2 })]
        [InlineData(Shape.FullIntersection, 4, new[] { 0, 1, 3 })]
        [InlineData(Shape.Invalid, 0, new int[0])]
        public void EachShapeHasItsRotationsAndOpenSides(Shape shape, int openSides, int[] rotations)
        {
            Assert.Equal(rotations, SectionDef.GetValidRotationCounts(shape));
            if (openSides == 0) return;
            Assert.All(Enumerable.Range(0, 4), r => Assert.Equal(openSides, Enumerable.Range(0, 4).Count(bit => SectionDef.GetOpenSides(shape, r)[1 << bit])));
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
            go.SetActive(false);
            T component = go.AddComponent<T>();
            setup?.Invoke(component);
            go.SetActive(active);
            return component;
        }

        static GameObject SectionPrefab(string name)
        {
            var template = new GameObject(name, typeof(MapSectionData));
            GameObject prefab = PrefabAPI.InstantiateClone(template, name, true);
            Object.DestroyImmediate(template);
            return prefab;
        }

        /// <summary>A grid section whose gates (names +X, +Y, -X, -Y at rotation 0) follow its shape.</summary>
        static SectionDef GridSection(Shape shape, string name, params string[] gates)
        {
            var def = ScriptableObject.CreateInstance<SectionDef>();
            def.sectionShape = shape;
            def.prefab = SectionPrefab(name);
            def.cellData = new GridGenerator.CellConnectionData(gates[0], gates[1], gates[2], gates[3]) { shape = shape };
            return def;
        }

        public static SectionTilesetDef Tileset()
        {
            var tileset = ScriptableObject.CreateInstance<SectionTilesetDef>();
            tileset.gridSize = 10f;
            tileset.startingSections = new[] { GridSection(Shape.Tri, "Start", "standard", "none", "standard", "standard") };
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
            def.prefab = SectionPrefab(shape.ToString());
            def.cellDatas = cells.Select(c => new CellData(c.px, c.py, c.nx, c.ny) { offset = new Vector2Int(c.x, 0) }).ToArray();
            return def;
        }

        /// <summary>A gate meets the border with "none", or an occupied neighbour's facing gate of the same name.</summary>
        public static void AssertMeets(CellData[][] grid, int x, int y, string gate, Func<CellData, string> facing)
        {
            if (x < 0 || y < 0 || x >= grid.Length || y >= grid[0].Length) Assert.Contains("none", gate);
            else if (grid[x][y] != null) Assert.Equal(gate, facing(grid[x][y]));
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

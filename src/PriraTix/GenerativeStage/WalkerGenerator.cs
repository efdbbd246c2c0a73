/*
 * Carves a random path through a 3D grid of booleans. Each StepWalker call moves a walker one cell
 * along one of six axis directions and marks each unvisited cell it enters. While length remains
 * the cell goes into coordsToGenerate; the cell reached with no length left goes into
 * poisToGenerate and stops the walker. Turns are rolled every step and forced at the grid edge,
 * and a turn may queue a branch in cuedWalkers. Awake runs the component's own walker to its end,
 * then each queued walker in order, all sharing toggleGrid.
 */
using RoR2;
using System.Collections.Generic;
using UnityEngine;

namespace PriraTix.GenerativeStage
{
    public class WalkerGenerator : MonoBehaviour
    {
        /// <summary>
        /// A separate generator seeded in Awake from one draw of the stage RNG, so the walk
        /// advances the stage RNG only once.
        /// </summary>
        public Xoroshiro128Plus rng;

        /// <summary>
        /// Saved direction, position and remaining length of a queued branch. ReplaceWalkerWithNext
        /// copies it into the live walker fields.
        /// </summary>
        public struct StoredWalker
        {
            public byte walkerDirectionIndex;
            public Vector3Int walkerPosition;
            public int walkerRemainingLength;

            public StoredWalker(byte dir, Vector3Int pos, int length) {
                walkerDirectionIndex = dir;
                walkerPosition = pos;
                walkerRemainingLength = length;
            }
        }

        /// <summary>
        /// Live walker state that StepWalker reads and updates. Awake starts walking from whatever
        /// values these fields hold.
        /// </summary>
        public byte walkerDirectionIndex;
        public Vector3Int walkerPosition = Vector3Int.zero;
        public int walkerRemainingLength;
        /// <summary>
        /// Visited flags indexed [x][y][z]. A walker passes through a visited cell without spending
        /// length or recording it again.
        /// </summary>
        public bool[][][] toggleGrid;
        public List<StoredWalker> cuedWalkers = new List<StoredWalker>(0);
        /// <summary>
        /// Chance of an unforced turn on each step. Of those turns, turnVerticalChance go to ±z,
        /// and with the defaults an unforced vertical turn happens on about 9% of steps (0.3 × 0.3)
        /// and a horizontal one on 21%.
        /// </summary>
        public float turnchance = 0.3f;
        public float turnVerticalChance = 0.3f;
        public float branchChance = 0.1f;
        /// <summary>
        /// Share of the parent's remaining length that a branch may receive, rounded down.
        /// </summary>
        public float branchMaxLength = 0.8f;

        public int minLength = 5;
        public int maxLength = 10;

        /// <summary>
        /// Allocated in Awake with the same bounds as toggleGrid.
        /// </summary>
        public GameObject[][][] objectGrid = new GameObject[0][][];

        /// <summary>
        /// coordsToGenerate holds path cells in the order they were walked. poisToGenerate holds
        /// the cell where each walk ended.
        /// </summary>
        public List<Vector3Int> coordsToGenerate = new List<Vector3Int>();
        public List<Vector3Int> poisToGenerate = new List<Vector3Int>();

        public int gridSizeX = 11;
        public int gridSizeY = 11;
        public int gridSizeZ = 11;
        /// <summary>
        /// Centre used by init3x3x3Center. It must be at least one cell from every edge.
        /// </summary>
        public Vector3Int startingPoint = new Vector3Int(5, 5, 5);
        public float gridSizeMultiplier = 10f;

        public GameObject[] deadEndPieces = new GameObject[0];

        public GameObject[] deadEndAndUpPieces = new GameObject[0];

        public GameObject[] deadEndAndDownPieces = new GameObject[0];

        public GameObject[] deadEndAndUpAndDownPieces = new GameObject[0];

        public GameObject[] straightPieces = new GameObject[0];

        public GameObject[] straightAndUpPieces = new GameObject[0];

        public GameObject[] straightAndDownPieces = new GameObject[0];

        public GameObject[] straightAndUpAndDownPieces = new GameObject[0];

        public GameObject[] turnPieces = new GameObject[0];

        public GameObject[] turnAndUpPieces = new GameObject[0];

        public GameObject[] turnAndDownPieces = new GameObject[0];

        public GameObject[] turnAndUpAndDownPieces = new GameObject[0];

        public GameObject[] branchPieces = new GameObject[0];

        public GameObject[] branchAndUpPieces = new GameObject[0];

        public GameObject[] branchAndDownPieces = new GameObject[0];

        public GameObject[] branchAndUpAndDownPieces = new GameObject[0];

        public GameObject[] intersectionPieces = new GameObject[0];

        public GameObject[] intersectionAndUpPieces = new GameObject[0];

        public GameObject[] intersectionAndDownPieces = new GameObject[0];

        public GameObject[] intersectionAndUpAndDownPieces = new GameObject[0];

        public void Awake() {
            rng = new Xoroshiro128Plus(Run.instance.stageRng.nextUlong);

            // Both grids use gridSizeX, gridSizeY and gridSizeZ, the same bounds IsInBounds
            // checks.
            toggleGrid = new bool[gridSizeX][][];
            objectGrid = new GameObject[gridSizeX][][];
            for (int i = 0; i < gridSizeX; i++) {
                toggleGrid[i] = new bool[gridSizeY][];
                objectGrid[i] = new GameObject[gridSizeY][];
                for (int j = 0; j < gridSizeY; j++) {
                    toggleGrid[i][j] = new bool[gridSizeZ];
                    objectGrid[i][j] = new GameObject[gridSizeZ];
                    for (int k = 0; k < gridSizeZ; k++) {
                        toggleGrid[i][j][k] = false;
                    }
                }
            }

            // The walker set on the component walks first, then each queued branch in turn, each
            // until its walk ends.
            for (bool stepping = true; stepping; stepping = StepWalker()) { }
            // A branch queued while another branch walks joins the end of the queue, so the loop
            // runs until no walk queues more.
            while (cuedWalkers.Count > 0) {
                ReplaceWalkerWithNext();
                for (bool stepping = true; stepping; stepping = StepWalker()) { }
            }
        }

        public bool StepWalker() {
            // Returns false only when the walker enters an unvisited cell with no length left.
            // Every other step returns true, including steps into visited cells.
            Vector3Int newPosition = walkerPosition;
            // Directions are 0 = +x, 1 = -x, 2 = +y, 3 = -y, 4 = +z and 5 = -z. Any other
            // index leaves the position unchanged.
            switch (walkerDirectionIndex) {
                case 0:
                    newPosition.x++;
                    break;
                case 1:
                    newPosition.x--;
                    break;
                case 2:
                    newPosition.y++;
                    break;
                case 3:
                    newPosition.y--;
                    break;
                case 4:
                    newPosition.z++;
                    break;
                case 5:
                    newPosition.z--;
                    break;
            }

            bool shouldTurn = false;

            // A step out of bounds leaves the walker in place and forces a turn below.
            if (IsInBounds(newPosition)) {
                walkerPosition = newPosition;
                if (!toggleGrid[walkerPosition.x][walkerPosition.y][walkerPosition.z]) {
                    toggleGrid[walkerPosition.x][walkerPosition.y][walkerPosition.z] = true;
                    // Example: with a remaining length of 2 the walker records two path cells, and
                    // the third unvisited cell becomes a point of interest and ends the walk.
                    if (walkerRemainingLength <= 0) {
                        poisToGenerate.Add(walkerPosition);
                        return false;
                    }
                    coordsToGenerate.Add(walkerPosition);
                    walkerRemainingLength--;
                }
            }
            else {
                shouldTurn = true;
            }

            // A turn is first rolled as vertical (to +z or -z) or horizontal (from an x direction to
            // a y one, from y to x, from z to x or y). Either kind may first queue a branch that
            // starts from the current position and direction, with up to branchMaxLength of the
            // remaining length.
            if (shouldTurn || rng.nextNormalizedFloat <= turnchance) {
                if (rng.nextNormalizedFloat <= turnVerticalChance) {
                    if (rng.nextNormalizedFloat <= branchChance) {
                        // Branch length is drawn from 0 to floor(remaining × branchMaxLength);
                        // with 7 left and 0.8 that is 0 to 5. A branch with length 0 ends at its
                        // first unvisited cell as a point of interest.
                        cuedWalkers.Add(new StoredWalker(walkerDirectionIndex, walkerPosition, rng.RangeInt(0, (int)(walkerRemainingLength * branchMaxLength) + 1)));
                    }
                    // Picks +z or -z even if the walker already moves along z, so it may keep its
                    // heading or reverse it.
                    walkerDirectionIndex = (byte)rng.RangeInt(4, 6);
                    return true;
                }
                else {
                    if (rng.nextNormalizedFloat <= branchChance) {
                        cuedWalkers.Add(new StoredWalker(walkerDirectionIndex, walkerPosition, rng.RangeInt(0, (int)(walkerRemainingLength * branchMaxLength) + 1)));
                    }
                    switch (walkerDirectionIndex) {
                        case 0:
                        case 1:
                            walkerDirectionIndex = (byte)rng.RangeInt(2, 4);
                            break;
                        case 2:
                        case 3:
                            walkerDirectionIndex = (byte)rng.RangeInt(0, 2);
                            break;
                        case 4:
                        case 5:
                            walkerDirectionIndex = (byte)rng.RangeInt(0, 4);
                            break;
                    }
                    return true;
                }
            }

            return true;
        }

        public bool IsInBounds(Vector3Int pos) {
            return !(pos.x < 0 || pos.x >= gridSizeX || pos.y < 0 || pos.y >= gridSizeY || pos.z < 0 || pos.z >= gridSizeZ);
        }

        /// <summary>
        /// Pops the oldest queued branch into the live fields. The queue must not be empty.
        /// </summary>
        public void ReplaceWalkerWithNext() {
            walkerDirectionIndex = cuedWalkers[0].walkerDirectionIndex;
            walkerPosition = cuedWalkers[0].walkerPosition;
            walkerRemainingLength = cuedWalkers[0].walkerRemainingLength;
            cuedWalkers.RemoveAt(0);
        }

        /// <summary>
        /// Marks the 27 cells within one step of startingPoint as visited, so walkers cross them
        /// without recording them. toggleGrid must already be allocated by Awake. With (5, 5, 5),
        /// x, y and z each run from 4 to 6.
        /// </summary>
        public void init3x3x3Center() {
            for (int i = startingPoint.x - 1; i <= startingPoint.x + 1; i++) {
                for (int j = startingPoint.y - 1; j <= startingPoint.y + 1; j++) {
                    for (int k = startingPoint.z - 1; k <= startingPoint.z + 1; k++) {
                        toggleGrid[i][j][k] = true;
                    }
                }
            }
        }
    }
}

/*
 * Carves paths through a three-dimensional grid with random walkers and records which cells they
 * claim. Awake seeds its own RNG from the stage RNG and clears the occupancy grid. It then runs
 * the walker set on the component until it ends, followed by each branch walker queued along the
 * way, oldest first. Each step moves one cell and claims any cell not yet claimed, either as a
 * path coordinate or, once the walker's length is used up, as a point of interest that ends the
 * walk. A step may also turn the walker or queue a branch.
 */
using HGCSharpUtils;
using RoR2;
using System.Collections.Generic;
using UnityEngine;

namespace PriraTix.GenerativeStage
{
    public class WalkerGenerator : MonoBehaviour
    {
        /// <summary>
        /// A saved walker's direction, position and remaining length, restored into the live walker
        /// fields by ReplaceWalkerWithNext.
        /// </summary>
        public struct StoredWalker
        {
            /// <summary>
            /// The direction codes are 0 for +x, 1 for -x, 2 for +y, 3 for -y, 4 for +z and 5 for
            /// -z, as StepWalker uses them.
            /// </summary>
            public byte walkerDirectionIndex;
            public Vector3Int walkerPosition;
            public int walkerRemainingLength;

            public StoredWalker(byte dir, Vector3Int pos, int length)
            {
                this.walkerDirectionIndex = dir;
                this.walkerPosition = pos;
                this.walkerRemainingLength = length;
            }
        }
        public Vector3Int walkerPosition = Vector3Int.zero;
        public Xoroshiro128Plus rng;
        /// <summary>
        /// First in, first out: branches are appended at the back and taken from the front.
        /// </summary>
        public List<StoredWalker> cuedWalkers = new List<StoredWalker>(0);

        /// <summary>
        /// The chance per step of turning, and a move out of bounds always turns. Among turns,
        /// turnVerticalChance of them go along z and the rest stay in x and y. Each turn queues a
        /// branch with chance branchChance.
        /// </summary>
        public float turnchance = 0.3f;
        public float turnVerticalChance = 0.3f;
        public float branchChance = 0.1f;
        /// <summary>
        /// Scales the parent's remaining length into the branch length bound: remaining 10 at 0.8
        /// gives (int)8, so RangeInt(0, 9) picks a branch length from 0 to 8.
        /// </summary>
        public float branchMaxLength = 0.8f; // max percent of length that can be spawned.

        public int minLength = 5;
        public int maxLength = 10;
        public byte walkerDirectionIndex = 0; // direction of the walker.
        /// <summary>
        /// The number of new cells the walker may still claim as path. With the default 0, the
        /// first new cell the walker reaches becomes a point of interest and the walk ends.
        /// </summary>
        public int walkerRemainingLength = 0;

        public GameObject[][][] objectGrid = new GameObject[0][][];
        /// <summary>
        /// True marks a cell already claimed. Walkers pass through claimed cells without recording
        /// them or spending length.
        /// </summary>
        public bool[][][] toggleGrid;
        public List<Vector3Int> coordsToGenerate = new List<Vector3Int>();
        /// <summary>
        /// Gets one entry per walk, the cell that ended it.
        /// </summary>
        public List<Vector3Int> poisToGenerate = new List<Vector3Int>();

        public int gridSizeX = 11;
        public int gridSizeY = 11;
        public int gridSizeZ = 11;

        /// <summary>
        /// Used only by init3x3x3Center. The walk itself starts at walkerPosition.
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

        public void Awake()
        {
            // One draw from the stage RNG seeds a separate generator, so the many draws below do
            // not advance the stage RNG.
            this.rng = new Xoroshiro128Plus(Run.instance.stageRng.nextUlong);
            this.toggleGrid = new bool[this.gridSizeX][][];
            this.objectGrid = new GameObject[this.gridSizeX][][];
            for (int x = 0; x < this.gridSizeX; x++)
            {
                this.toggleGrid[x] = new bool[this.gridSizeY][];
                this.objectGrid[x] = new GameObject[this.gridSizeY][];
                for (int y = 0; y < this.gridSizeY; y++)
                {
                    this.toggleGrid[x][y] = new bool[this.gridSizeZ];
                    this.objectGrid[x][y] = new GameObject[this.gridSizeZ];
                    for (int z = 0; z < this.gridSizeZ; z++)
                    {
                        this.toggleGrid[x][y][z] = false;
                    }
                }
            }
            // The walker set on the component walks first, then each queued branch in turn, each
            // until its walk ends.
            while (this.StepWalker()) ;
            while (this.cuedWalkers.Count > 0)
            {
                this.ReplaceWalkerWithNext();
                while (this.StepWalker()) ;
            }
            
        }

        public bool StepWalker()
        {
            // The move is computed first and kept only if it stays in bounds. A blocked walker
            // stays where it is and is forced to turn.
            Vector3Int newPosition = this.walkerPosition;
            switch (this.walkerDirectionIndex)
            {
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
            if (this.IsInBounds(newPosition))
            {
                this.walkerPosition = newPosition;        // update walker position
                // Revisiting a claimed cell costs no length and records nothing, so the walk just
                // continues.
                if (!this.toggleGrid[this.walkerPosition.x][this.walkerPosition.y][this.walkerPosition.z])       // if it's a new position, make that new position a piece.
                {
                    this.toggleGrid[this.walkerPosition.x][this.walkerPosition.y][this.walkerPosition.z] = true;
                    // Example: with remaining length 2 the walker claims two path cells as the
                    // length goes 2, 1, 0. The third new cell becomes a point of interest and
                    // returns false.
                    if (this.walkerRemainingLength <= 0)
                    {
                        poisToGenerate.Add(this.walkerPosition);
                        return false;
                    }
                    else
                    {
                        coordsToGenerate.Add(this.walkerPosition);

                        this.walkerRemainingLength--;

                    }
                }
            }
            else
            {
                shouldTurn = true;
            }
            // Turning happens after the move, including on a step that was blocked. A vertical
            // turn can pick the walker's current z direction again, so a walker blocked along z
            // may stay blocked until a later turn.
            if (shouldTurn || this.rng.nextNormalizedFloat <= this.turnchance)
            {
                if (this.rng.nextNormalizedFloat <= turnVerticalChance)
                {
                    if (this.rng.nextNormalizedFloat <= branchChance)
                    {
                        // The branch starts at the turn point with the direction the parent had
                        // before turning, so it carries on straight from there.
                        cuedWalkers.Add(new StoredWalker(this.walkerDirectionIndex, this.walkerPosition, rng.RangeInt(0, (int)(this.walkerRemainingLength * this.branchMaxLength) + 1)));
                    }
                    // RangeInt's upper bound is exclusive, so this picks 4 or 5 (+z or -z).
                    this.walkerDirectionIndex = (byte)this.rng.RangeInt(4, 6);
                }
                else
                {
                    if (this.rng.nextNormalizedFloat <= branchChance)
                    {
                        cuedWalkers.Add(new StoredWalker(this.walkerDirectionIndex, this.walkerPosition, rng.RangeInt(0, (int)(this.walkerRemainingLength * this.branchMaxLength) + 1)));
                    }
                    // An x direction turns to a y one, a y direction to an x one, and a z direction
                    // to any x or y one.
                    switch (this.walkerDirectionIndex)
                    {
                        case 0:
                        case 1:
                            this.walkerDirectionIndex = (byte)this.rng.RangeInt(2, 4);
                            break;
                        case 2:
                        case 3:
                            this.walkerDirectionIndex = (byte)this.rng.RangeInt(0, 2);
                            break;
                        case 4:
                        case 5:
                            this.walkerDirectionIndex = (byte)this.rng.RangeInt(0, 4);
                            break;
                    }
                }
            }
            return true;
        }

        public bool IsInBounds(Vector3Int pos)
        {
            return pos.x >= 0 && pos.x < this.gridSizeX && pos.y >= 0 && pos.y < this.gridSizeY && pos.z >= 0 && pos.z < this.gridSizeZ;
        }

        /// <summary>
        /// Overwrites the live walker's state, so it should only run once the current walk has
        /// ended, as it does in Awake.
        /// </summary>
        public void ReplaceWalkerWithNext()
        {
            walkerDirectionIndex = cuedWalkers[0].walkerDirectionIndex;
            walkerPosition = cuedWalkers[0].walkerPosition;
            walkerRemainingLength = cuedWalkers[0].walkerRemainingLength;
            cuedWalkers.RemoveAt(0);
        }

        /// <summary>
        /// Marks the 27 cells around startingPoint as claimed, so walkers pass through them without
        /// recording them. It needs toggleGrid from Awake and a startingPoint at least one cell in
        /// from every face.
        /// </summary>
        public void init3x3x3Center()
        {
            for (int x = startingPoint.x - 1; x <= startingPoint.x + 1; x++)
            {
                for (int y = startingPoint.y - 1; y <= startingPoint.y + 1; y++)
                {
                    for (int z = startingPoint.z - 1; z <= startingPoint.z + 1; z++)
                    {
                        this.toggleGrid[x][y][z] = true;
                    }
                }
            }
        }
    }
 }

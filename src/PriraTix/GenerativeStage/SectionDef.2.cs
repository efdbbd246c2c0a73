/*
 * Describes section assets and the static tables the grid generator uses to pick and orient them.
 * A SectionDef pairs a prefab with a SectionShape and gate strings. The shape's integer value
 * indexes both the tileset lists and openSidesTable. GetValidRotationCounts gives the rotations
 * tried when a section is placed at a random rotation, and GetOpenSides gives the open-side mask
 * for a shape at a given rotation.
 */
using System;
using System.Collections.Specialized;
using UnityEngine;
using UnityEngine.Serialization;
namespace PriraTix.GenerativeStage
{
    [CreateAssetMenu(fileName = "sed", menuName = "SyneRel/ForgottenRelics/StageGen/SectionDef", order = 0)]
    public class SectionDef : ScriptableObject
    {
        /// <summary>
        /// Values count up from -1 and are cast to int for indexing; Awake's random planning draws
        /// the DeadEnd to Tri range by value, so reordering members changes both.
        /// </summary>
        public enum SectionShape
        {
            Invalid = -1,
            NoConnections,
            Automatic,
            DeadEnd,
            Straight,
            Bend,
            Tri,
            FullIntersection,
            LargeRoom1Exit,
            LargeRoom2Exit,
            LargeRoom3Exit,
        }

        /// <summary>
        /// Open-side masks by shape, then by rotation; bit 1 is +X, 2 is -Y, 4 is -X, 8 is +Y,
        /// the masks GridGenerator reads with gates[1 << n]. Shapes above FullIntersection have no
        /// row here.
        /// </summary>
        public static readonly BitVector32[][] openSidesTable = new BitVector32[7][]
        {
        new BitVector32[0],
        new BitVector32[0],
        new BitVector32[4]
        {
            new BitVector32(1),
            new BitVector32(2),
            new BitVector32(4),
            new BitVector32(8)
        },
        new BitVector32[4]
        {
            new BitVector32(5),
            new BitVector32(10),
            new BitVector32(5),
            new BitVector32(10)
        },
        new BitVector32[4]
        {
            new BitVector32(3),
            new BitVector32(6),
            new BitVector32(12),
            new BitVector32(9)
        },
        new BitVector32[4]
        {
            new BitVector32(7),
            new BitVector32(14),
            new BitVector32(13),
            new BitVector32(11)
        },
        new BitVector32[4]
        {
            new BitVector32(15),
            new BitVector32(15),
            new BitVector32(15),
            new BitVector32(15)
        }
        };

        public GameObject prefab;

        public SectionShape sectionShape = SectionShape.Invalid;

        /// <summary>
        /// Template gates that are copied and rotated on each placement. PlaceSection also takes
        /// this shape as the placed cell's shape.
        /// </summary>
        [SerializeField] public GridGenerator.CellConnectionData cellData;

        [SerializeField] public SectionGenerator.CellConnectionData[] cellDatas;

        /// <summary>
        /// Counts entries that are null or start with "none" and maps that count through the int
        /// overload; for example, { null, "none", "a", "b" } counts 2 and gives 3.
        /// </summary>
        public static int GetValidMinimumSectionShapes(string[] entranceTypes)
        {
            int entrances = 0;
            for (int i = 0; i < entranceTypes.Length; i++)
            {
                if (entranceTypes[i] == null || entranceTypes[i].StartsWith("none"))
                {
                    entrances++;
                }
            }
            return GetValidMinimumSectionShapes(entrances);
        }

        /// <summary>
        /// Maps counts 1 to 4 to the shape values DeadEnd, Straight, Tri and FullIntersection. Any
        /// other count, including 0, gives 0, which is NoConnections.
        /// </summary>
        public static int GetValidMinimumSectionShapes(int entrances)
        {
            switch (entrances)
            {
                case 1:
                    return 2;
                case 2:
                    return 3;
                case 3:
                    return 5;
                case 4:
                    return 6;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Returns the rotation counts PlaceSectionRandomRot tries for a shape. DeadEnd gets a
        /// single 0, since new int[1] is zero-filled. Invalid, NoConnections and Automatic fall
        /// through to an empty array, so such sections never place at a random rotation.
        /// </summary>
        public static int[] GetValidRotationCounts(SectionShape sectionShape)
        {
            switch (sectionShape)
            {
                case SectionShape.DeadEnd:
                    return new int[1];
                case SectionShape.Straight:
                    return new int[2]
                    {
                        0,
                        2
                    };
                case SectionShape.Bend:
                    return new int[2]
                    {
                        0,
                        1
                    };
                case SectionShape.Tri:
                    return new int[3]
                    {
                        0,
                        1,
                        2
                    };
                case SectionShape.FullIntersection:
                    return new int[3]
                    {
                        0,
                        1,
                        3
                    };
                case SectionShape.LargeRoom1Exit:
                    return new int[3]
                    {
                        0,
                        1,
                        3
                    };
                case SectionShape.LargeRoom2Exit:
                    return new int[2]
                    {
                        0,
                        1
                    };
                case SectionShape.LargeRoom3Exit:
                    return new int[3]
                    {
                        0,
                        1,
                        3
                    };
            }
            return new int[0];
        }

        /// <summary>
        /// Indexes the table with no checks. Invalid, shape values above FullIntersection, the
        /// empty NoConnections and Automatic rows, and rotations outside 0 to 3 all throw
        /// IndexOutOfRangeException.
        /// </summary>
        public static BitVector32 GetOpenSides(SectionShape sectionShape, int rotations)
        {
            return openSidesTable[(int)sectionShape][rotations];
        }
    }
}

/*
 * Describes one placeable section, with its shape, prefab and gate strings, and provides static
 * lookups that map shapes to allowed rotations and to the per-rotation open-side masks that
 * GridGenerator reads.
 */
using System;
using System.Collections.Specialized;
using UnityEngine;

namespace PriraTix.GenerativeStage
{
	[CreateAssetMenu(fileName = "sed", menuName = "SyneRel/ForgottenRelics/StageGen/SectionDef", order = 0)]
	public class SectionDef : ScriptableObject
	{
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
			LargeRoom3Exit
		}

		public SectionShape sectionShape = SectionShape.Invalid;

		public GameObject prefab;

		[SerializeField]
		public GridGenerator.CellConnectionData cellData;
		[SerializeField]
		public SectionGenerator.CellConnectionData[] cellDatas;

		/// <summary>
		/// Counts entries that are null or begin with "none", then maps that count through the
		/// overload below.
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

		public static int GetValidMinimumSectionShapes(int entrances)
		{
			// Maps a count to a SectionShape value: 1 to DeadEnd, 2 to Straight, 3 to Tri, 4 to
			// FullIntersection, anything else to NoConnections.
			return entrances switch
			{
				1 => 2,
				2 => 3,
				3 => 5,
				4 => 6,
				_ => 0
			};
		}

		public static int[] GetValidRotationCounts(SectionShape sectionShape)
		{
			// DeadEnd allows only rotation 0, as a one-element zero array; unlisted shapes get an
			// empty array, so PlaceSectionRandomRot tries nothing.
			return sectionShape switch
			{
				SectionShape.DeadEnd => new int[1],
				SectionShape.Straight => new int[2] { 0, 2 },
				SectionShape.Bend => new int[2] { 0, 1 },
				SectionShape.Tri => new int[3] { 0, 1, 2 },
				SectionShape.FullIntersection or SectionShape.LargeRoom1Exit => new int[3] { 0, 1, 3 },
				SectionShape.LargeRoom2Exit => new int[2] { 0, 1 },
				SectionShape.LargeRoom3Exit => new int[3] { 0, 1, 3 },
				_ => new int[0],
			};
		}

		/// <summary>
		/// Rows follow SectionShape order from NoConnections to FullIntersection, with one mask per
		/// rotation that GridGenerator tests through gates[1 &lt;&lt; k]; Straight alternates 5 and
		/// 10, so rotations 0 and 2 match.
		/// </summary>
		public static readonly BitVector32[][] openSidesTable = new BitVector32[][]
		{
			new BitVector32[0],//NoConnections
			new BitVector32[0],//Automatic
			new BitVector32[4] {
				new BitVector32(1),
				new BitVector32(2),
				new BitVector32(4),
				new BitVector32(8)
			},//DeadEnd
			new BitVector32[4] {
				new BitVector32(5),
				new BitVector32(10),
				new BitVector32(5),
				new BitVector32(10)
			},//Straight
			new BitVector32[4] {
				new BitVector32(3),
				new BitVector32(6),
				new BitVector32(12),
				new BitVector32(9)
			},//Bend
			new BitVector32[4] {
				new BitVector32(7),
				new BitVector32(14),
				new BitVector32(13),
				new BitVector32(11)
		},//Tri
			new BitVector32[4] {
				new BitVector32(15),
				new BitVector32(15),
				new BitVector32(15),
				new BitVector32(15)
		}//FullIntersection
		};

		public static BitVector32 GetOpenSides(SectionShape sectionShape, int rotations)
		{
			// The rows for NoConnections and Automatic are empty and later shapes have no row, so
			// callers must pass DeadEnd to FullIntersection with a rotation of 0 to 3.
			return openSidesTable[(int)sectionShape][rotations];
		}
	}
}

/*
 * An asset holding a section tileset's settings: the cell spacing, the starting sections, ten
 * shape lists with the same layout as SectionGenerator's fields, and a string-keyed dictionary of
 * gate prefabs.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PriraTix.GenerativeStage
{
    [CreateAssetMenu(fileName = "stsd", menuName = "SyneRel/ForgottenRelics/StageGen/SectionTilesetDef", order = 1)]
    public class SectionTilesetDef : ScriptableObject
    {
        [SerializeField]
        public float gridSize = 100;
        [SerializeField]
        public SectionDef[] startingSections = new SectionDef[0];
        [SerializeField]
        public SerializedSectionList[] sectionDefs = new SerializedSectionList[10];
        [SerializeField]
        public Dictionary<string, GameObject> gatePrefabs = new Dictionary<string, GameObject>();
    }
}

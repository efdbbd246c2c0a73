/*
 * Asset describing a section tileset: cell size, starting sections, shape-labelled section lists
 * and gate prefabs by name. SerializedSectionList wraps each list in an object because Unity
 * cannot serialize a jagged array directly.
 */
using System.Collections.Generic;
using UnityEngine;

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

    [System.Serializable]
    public class SerializedSectionList
    {
        [SerializeField]
        public SectionDef.SectionShape label = SectionDef.SectionShape.Invalid;
        [SerializeField]
        public SectionDef[] array = new SectionDef[0];
    }
}

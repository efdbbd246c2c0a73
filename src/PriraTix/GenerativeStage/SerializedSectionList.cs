/*
 * Pairs a shape label with an array of section definitions. SectionGenerator reads only the array.
 */
using System;
using UnityEngine;

namespace PriraTix.GenerativeStage
{
    [Serializable]
    public class SerializedSectionList
    {
        [SerializeField]
        public SectionDef.SectionShape label = SectionDef.SectionShape.Invalid;
        [SerializeField]
        public SectionDef[] array = new SectionDef[0];
    }
}

/*
 * Marks a selection asset with an Addressables key and shares a static, address-keyed cache of
 * loaded selections between all code that resolves them.
 */
using RoR2;
using System.Collections.Generic;
using UnityEngine;

namespace PriraTix
{
    [CreateAssetMenu(menuName = "PlasmaCore/DCCS/AddressableDirectorCardCategorySelection", order = 1)]
    public class AddressableDCCS : DirectorCardCategorySelection
    {
        public string address = "";
        public string expansionAddress = "";

        public static Dictionary<string, DirectorCardCategorySelection> toDCCSs = new Dictionary<string, DirectorCardCategorySelection>();
    }
}

/*
 * ScriptableObject placeholder for a director card category selection: it holds an addressable
 * key, and a static cache maps each loaded key to its loaded selection.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;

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

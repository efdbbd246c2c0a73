/*
 * A ScriptableObject holding one monster family: an expansion def and a director card category
 * selection. Each can be set directly or given as an addressable address, and Init loads only the
 * ones that are missing.
 */
using RoR2;
using RoR2.ExpansionManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace PriraTix
{
    [CreateAssetMenu(menuName = "SyneRel/DCCS/FamilyDCCS/FamilyCategorySelection", order = 2)]
    public class FamilyCategorySelection : ScriptableObject
    {
        public ExpansionDef expansionDef;
        public string expansionDefAddress = "";
        public DirectorCardCategorySelection dccs;
        public string dccsAddress = "";

        public void Init()
        {
            // Loads only when the field is empty and an address is given; once loaded, the field
            // is set, so later Init calls do not load again. The load blocks until it completes.
            if (!expansionDef && expansionDefAddress != "")
            {
                PlasmaLog.Log("FamilyCategorySelection: loading expansion " + this.name, true);
                expansionDef = Addressables.LoadAssetAsync<ExpansionDef>(expansionDefAddress).WaitForCompletion();
            }
            if (!dccs && dccsAddress != "")
            {
                PlasmaLog.Log("FamilyCategorySelection: loading dccs " + this.name, true);
                dccs = Addressables.LoadAssetAsync<DirectorCardCategorySelection>(dccsAddress).WaitForCompletion();
            }
        }
    }
}

/*
 * Names an expansion and a card selection, either as direct references or as addressable keys.
 * Init fills in whichever reference is still unset by loading its key, blocking until the load
 * completes. The builder calls Init on a chosen family before reading either field.
 */
using HG;
using MonoMod.Cil;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using RoR2.ExpansionManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;
namespace PriraTix
{
    [CreateAssetMenu(menuName = "PlasmaCore/DCCS/FamilyDCCS/FamilyCategorySelection", order = 2)]
    public class FamilyCategorySelection : ScriptableObject
    {
        public string expansionDefAddress = "";
        public ExpansionDef expansionDef;
        public string dccsAddress = "";
        public DirectorCardCategorySelection dccs;

        public void Init()
        {
            // An assigned reference takes precedence over its address, and an empty address leaves
            // the field as it is.
            if (!expansionDef && expansionDefAddress != "")
            {
                PlasmaCore.PlasmaLog.Log("FamilyCategorySelection: loading expansion " + this.name, true);
                expansionDef = Addressables.LoadAssetAsync<ExpansionDef>(expansionDefAddress).WaitForCompletion();
            }
            if (!dccs && dccsAddress != "")
            {
                PlasmaCore.PlasmaLog.Log("FamilyCategorySelection: loading dccs " + this.name, true);
                dccs = Addressables.LoadAssetAsync<DirectorCardCategorySelection>(dccsAddress).WaitForCompletion();
            }
        }
    }
}

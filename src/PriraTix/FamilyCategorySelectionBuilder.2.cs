/*
 * A card category selection that, each time a stage selects it, rebuilds its categories from its
 * own stored ones plus those of randomly drawn families. Families come from a weighted list, or
 * from voidFamily alone on a rare roll. Each drawn family is initialised, skipped if its expansion
 * is off, and merged in by category name. Afterwards every AddressableSpawnCard in the result is
 * replaced by the spawn card its address loads, with loads cached by address.
 */
using EntityStates;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using RoR2.ExpansionManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
namespace PriraTix
{
    [CreateAssetMenu(menuName = "PlasmaCore/DCCS/FamilyDCCS/FamilyCategorySelectionBuilder", order = 1)]
    public class FamilyCategorySelectionBuilder : DirectorCardCategorySelection
    {
        /// <summary>
        /// One weighted entry of the family list; its weight feeds the WeightedSelection used in
        /// OnSelected.
        /// </summary>
        [System.Serializable]
        public class FamilyWeightPair : ISerializationCallbackReceiver
        {
            public FamilyCategorySelection family;
            public float weight = 1;

            [HideInInspector, SerializeField]
            protected bool hasBeenSerialized;

            public void OnBeforeSerialize()
            {
                hasBeenSerialized = true;
            }

            public void OnAfterDeserialize()
            {
            }
        }
        /// <summary>
        /// Number of families drawn per stage in the normal case, limited to 0 to 20 in the
        /// inspector.
        /// </summary>
        [Range(0, 20)]
        public int familiesToSelect;
        /// <summary>
        /// Chance per stage, between 0 and 1, of a family event, which limits the draw to a single
        /// family.
        /// </summary>
        public float familyEventChance = 0.02f;

        /// <summary>
        /// Rolled independently; when it hits and the SoTV expansion is enabled, voidFamily becomes
        /// the only candidate.
        /// </summary>
        public float voidFamilyEventChance = 0.02f;

        [SerializeField]
        public List<FamilyWeightPair> families = new List<FamilyWeightPair>();

        [SerializeField]
        public FamilyCategorySelection voidFamily;

        /// <summary>
        /// Copy of the asset's own categories, taken on the first OnSelected. It is private and not
        /// serialized, so Unity's Instantiate does not copy it, and each copy takes its own
        /// snapshot.
        /// </summary>
        private DirectorCardCategorySelection.Category[] ownCategories;

        /// <summary>
        /// Runs when the stage picks this selection. Families are drawn without replacement and
        /// their categories merged into this asset's own ones; those of an earlier stage are
        /// dropped.
        /// </summary>
        public override void OnSelected(ClassicStageInfo stageInfo)
        {
            // The snapshot is taken once, and each selection starts from a clone of it, so
            // families merged on an earlier stage are not carried forward.
            if (ownCategories == null) ownCategories = categories;
            categories = (DirectorCardCategorySelection.Category[])ownCategories.Clone();
            int famCount = familiesToSelect;
            var chooser = new WeightedSelection<FamilyCategorySelection>(families.Count);
            for (int i = 0; i < families.Count; i++)
            {
                chooser.AddChoice(families[i].family, families[i].weight);
            }

            // Example: with familyEventChance at 0.02, a roll of 0.015 sets famCount to 1.
            if (stageInfo.rng.nextNormalizedFloat < familyEventChance)
            {
                famCount = 1;
            }
            if (stageInfo.rng.nextNormalizedFloat < voidFamilyEventChance && Run.instance.IsExpansionEnabled(VF2ContentPackProvider.SoTV))
            {
                var voidChooser = new WeightedSelection<FamilyCategorySelection>(1);
                voidChooser.AddChoice(voidFamily, 1f);
                // If both events hit, famCount may exceed one, but the single-entry chooser
                // empties after one draw, which ends the loop.
                chooser = voidChooser;
            }
            for (int i = 0; i < famCount && chooser.Count > 0; i++)
            {
                int selectedChoice = chooser.EvaluateToChoiceIndex(stageInfo.rng.nextNormalizedFloat);
                FamilyCategorySelection selected = chooser.GetChoice(selectedChoice).value;
                // Removing the drawn entry means no family is merged twice in one selection.
                chooser.RemoveChoice(selectedChoice);
                selected.Init();
                if (selected.expansionDef && !RoR2.Run.instance.IsExpansionEnabled(selected.expansionDef))
                {
                    // Undoing the increment keeps a family from a disabled expansion from using up
                    // a slot. The pool still shrinks, so the loop ends when it is empty. With
                    // famCount at 2 and a disabled first draw, two more draws are still made.
                    i--;
                    continue;
                }
                // When exactly one family is drawn and it is itself a
                // FamilyDirectorCardCategorySelection, its own OnSelected runs before the merge.
                if (famCount == 1 && selected.dccs is FamilyDirectorCardCategorySelection familyDccs)
                {
                    familyDccs.OnSelected(stageInfo);
                }
                AddFamilyToSelection(selected.dccs);
            }
            // Each AddressableSpawnCard placeholder is replaced, first from the static cache keyed
            // by address. On a cache miss it is replaced by a blocking load, which is then stored
            // so later selections reuse it.
            foreach (var category in this.categories)
            {
                for (int i = 0; i < category.cards.Length; i++)
                {
                    if (category.cards[i].spawnCard is AddressableSpawnCard aCard)
                    {

                        if (AddressableSpawnCard.toSpawnCards.TryGetValue(aCard.address, out var scard))
                        {
                            category.cards[i].spawnCard = scard;
                        }
                        else
                        {
                            string cardStr = aCard.address;
                            PlasmaCore.PlasmaLog.Log("FamilyCategorySelectionBuilder: replacing AdressableSpawnCard " + category.cards[i].spawnCard.name, true);
                            category.cards[i].spawnCard = Addressables.LoadAssetAsync<SpawnCard>(cardStr).WaitForCompletion();
                            AddressableSpawnCard.toSpawnCards.Add(cardStr, category.cards[i].spawnCard);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Merges by category name. Every existing category with a matching name gets the family's
        /// cards joined onto its own, and a name with no match is appended as a new category
        /// carrying the family's weight and card array. Example: an own category with 3 cards and a
        /// family category of the same name with 2 cards gives 5 cards.
        /// </summary>
        public void AddFamilyToSelection(DirectorCardCategorySelection family)
        {
            foreach (var cat in family.categories)
            {
                bool shouldAppend = true;
                for (int i = 0; i < categories.Length; i++)
                {
                    if (categories[i].name == cat.name)
                    {
                        shouldAppend = false;
                        categories[i].cards = HG.ArrayUtils.Join(categories[i].cards, cat.cards);
                    }
                }
                if (shouldAppend)
                {
                    HG.ArrayUtils.ArrayAppend(ref categories, new DirectorCardCategorySelection.Category
                    {
                        name = cat.name,
                        selectionWeight = cat.selectionWeight,
                        cards = cat.cards
                    });
                }
            }
        }
    }
}

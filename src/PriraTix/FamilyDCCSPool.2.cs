/*
 * Builds a pool with a single choice by merging card selections into one. For each pool category
 * it copies in the always-included selections, then the conditional ones that are available and
 * whose conditions hold. If none of those match, it uses that category's fallback list instead.
 * The merged result is then merged into a fresh copy of the builder, which is returned. Both
 * CombineDCCSs overloads merge by category name, joining cards into an existing category or adding
 * a new one.
 */
using RoR2;
using RoR2.ExpansionManagement;
using System;
using System.Linq;
using UnityEngine;
namespace PriraTix
{
    /// <summary>
    /// A pool that merges every applicable card selection into a copy of its builder and always
    /// offers that copy as its only choice.
    /// </summary>
    [CreateAssetMenu(menuName = "PlasmaCore/DCCS/FamilyDCCS/FamilyDCCSPool", order = 0)]
    public class FamilyDCCSPool : DccsPool
    {
        /// <summary>
        /// Template for the merge target; entries that are this same asset are skipped in the
        /// always-included and conditional lists.
        /// </summary>
        public DirectorCardCategorySelection blankDCCS;

        public FamilyCategorySelectionBuilder DCCSBuilder;

        public WeightedSelection<DirectorCardCategorySelection> GenerateWeightedSelection()
        {
            // A copy, so the merge never changes the template asset.
            DirectorCardCategorySelection dccs = UnityEngine.Object.Instantiate(blankDCCS);
            foreach (var cat in poolCategories)
            {
                foreach (var always in cat.alwaysIncluded)
                {
                    if (always.dccs != blankDCCS)
                        CombineDCCSs(ref dccs, always.dccs);
                }
                bool anyConditionMet = false;
                foreach (var condEntry in cat.includedIfConditionsMet)
                {
                    // Both checks must pass, and only then does the entry count toward
                    // anyConditionMet.
                    if (condEntry.dccs.IsAvailable() && this.AreConditionsMet(condEntry))
                    {
                        if (condEntry.dccs != blankDCCS)
                            CombineDCCSs(ref dccs, condEntry.dccs);
                        anyConditionMet = true;
                    }
                }
                // The fallback list is per pool category and is used only when no conditional
                // entry of that category matched. Fallback entries are merged without the
                // blankDCCS check.
                if (!anyConditionMet)
                {
                    foreach (var nonCondition in cat.includedIfNoConditionsMet)
                    {
                        CombineDCCSs(ref dccs, nonCondition.dccs);
                    }
                }
            }
            // Merges into a copy, so the builder asset does not gain the cards again each time
            // this is called.
            var builder = UnityEngine.Object.Instantiate(DCCSBuilder);
            // Instantiate does not carry over the builder's private category snapshot, so when
            // this copy is selected it takes the merged categories as its own.
            CombineDCCSs(ref builder, dccs);
            var weightedSelection = new WeightedSelection<DirectorCardCategorySelection>(1);
            weightedSelection.AddChoice(builder, 1f);
            return weightedSelection;
        }

        /// <summary>
        /// Joins dccsB's cards into dccsA. The first category of dccsA with the same name receives
        /// them, and the loop breaks, so later duplicates are left alone. Otherwise a category with
        /// dccsB's name and weight is added. Example: A has Champions with 2 cards; B has Champions
        /// with 1 and Minibosses with 3. The result is Champions with 3 and a new Minibosses with
        /// 3.
        /// </summary>
        public void CombineDCCSs(ref DirectorCardCategorySelection dccsA, DirectorCardCategorySelection dccsB)
        {
            foreach (var cat in dccsB.categories)
            {
                bool append = true;
                for (int i = 0; i < dccsA.categories.Length; i++)
                {
                    if (dccsA.categories[i].name == cat.name)
                    {
                        dccsA.categories[i].cards = HG.ArrayUtils.Join(dccsA.categories[i].cards, cat.cards);
                        append = false;
                        break;
                    }
                }
                if (append)
                {
                    // AddCategory returns the new category's index, so its cards can be joined
                    // through that index.
                    int index = dccsA.AddCategory(cat.name, cat.selectionWeight);
                    dccsA.categories[index].cards = HG.ArrayUtils.Join(dccsA.categories[index].cards, cat.cards);
                }
            }
        }

        /// <summary>
        /// Same merge as above, but typed for the builder so the ref parameter can take the
        /// builder copy.
        /// </summary>
        public void CombineDCCSs(ref FamilyCategorySelectionBuilder dccsA, DirectorCardCategorySelection dccsB)
        {
            // Unlike the builder's own AddFamilyToSelection, this merge stops at the first name
            // match and adds new categories through AddCategory.
            foreach (var cat in dccsB.categories)
            {
                bool append = true;
                for (int i = 0; i < dccsA.categories.Length; i++)
                {
                    if (dccsA.categories[i].name == cat.name)
                    {
                        dccsA.categories[i].cards = HG.ArrayUtils.Join(dccsA.categories[i].cards, cat.cards);
                        append = false;
                        break;
                    }
                }
                if (append)
                {
                    int index = dccsA.AddCategory(cat.name, cat.selectionWeight);
                    dccsA.categories[index].cards = HG.ArrayUtils.Join(dccsA.categories[index].cards, cat.cards);
                }
            }
        }
    }
}

/*
 * Builds a single director card category selection from the pool. It starts from a copy of
 * blankDCCS and merges in every always-included entry and every conditional entry whose dccs is
 * available and whose conditions are met. For a category where no conditional entry qualified, the
 * fallback entries are merged instead. The result is then merged into a copy of DCCSBuilder, and
 * that copy is returned as the only choice. Its OnSelected then adds families when the stage uses
 * it.
 */
using System;
using System.Linq;
using RoR2;
using RoR2.ExpansionManagement;
using UnityEngine;

namespace PriraTix
{
    [CreateAssetMenu(menuName = "SyneRel/DCCS/FamilyDCCS/FamilyDCCSPool", order = 0)]
    public class FamilyDCCSPool : DccsPool
    {
        /// <summary>
        /// The template that the merged selection starts from; pool entries that point at this same
        /// asset are skipped.
        /// </summary>
        public DirectorCardCategorySelection blankDCCS;
        public FamilyCategorySelectionBuilder DCCSBuilder;

        /// <summary>
        /// Merges every qualifying pool entry into a copy of DCCSBuilder and returns the copy as the
        /// only choice, with weight 1.
        /// </summary>
        public WeightedSelection<DirectorCardCategorySelection> GenerateWeightedSelection()
        {
            // Instantiating keeps the blankDCCS asset unchanged. The copy already holds
            // blankDCCS's categories, which is why entries equal to it are not merged again.
            DirectorCardCategorySelection newDCCS = UnityEngine.Object.Instantiate<DirectorCardCategorySelection>(blankDCCS);
            for (int i = 0; i < this.poolCategories.Length; i++)
            {
                DccsPool.Category category = this.poolCategories[i];
                foreach (DccsPool.PoolEntry poolEntry in category.alwaysIncluded)
                {
                    if (poolEntry.dccs != blankDCCS)
                    {
                        CombineDCCSs(ref newDCCS, poolEntry.dccs);
                    }
                }
                // Tracked per pool category, so a condition met in one category does not suppress
                // another category's fallbacks.
                bool anyConditionMet = false;
                foreach (DccsPool.ConditionalPoolEntry conditionalPoolEntry in category.includedIfConditionsMet)
                {
                    if (conditionalPoolEntry.dccs.IsAvailable() && AreConditionsMet(conditionalPoolEntry))
                    {
                        if (conditionalPoolEntry.dccs != blankDCCS)
                        {
                            CombineDCCSs(ref newDCCS, conditionalPoolEntry.dccs);
                        }
                        anyConditionMet = true;
                    }
                }
                // Example: if both conditional entries of a category fail, every fallback entry of
                // that category is merged; if either one succeeds, none of them is.
                if (!anyConditionMet)
                {
                    foreach (DccsPool.PoolEntry fallbackEntry in category.includedIfNoConditionsMet)
                    {
                        CombineDCCSs(ref newDCCS, fallbackEntry.dccs);
                    }
                }
            }
            // Merges into a copy, so the DCCSBuilder asset does not gain the cards again with each
            // call.
            FamilyCategorySelectionBuilder builder = UnityEngine.Object.Instantiate<FamilyCategorySelectionBuilder>(DCCSBuilder);
            // The builder's own categories come first; cards from the pool are added after them,
            // or added as new categories.
            this.CombineDCCSs(ref builder, newDCCS);
            WeightedSelection<DirectorCardCategorySelection> weightedSelection = new WeightedSelection<DirectorCardCategorySelection>(1);
            weightedSelection.AddChoice(builder, 1f);
            return weightedSelection;
        }

        /// <summary>
        /// Merges dccsB into dccsA by category name. Only the first category of dccsA with a
        /// matching name gets the cards, because of the break. A name that is not found becomes a
        /// new category with dccsB's weight. Example: "Champions" with 2 cards merged with a
        /// "Champions" of 3 cards gives 5 cards.
        /// </summary>
        public void CombineDCCSs(ref DirectorCardCategorySelection dccsA, DirectorCardCategorySelection dccsB)
        {
            foreach (DirectorCardCategorySelection.Category category in dccsB.categories)
            {
                bool found = false;
                for (int i = 0; i < dccsA.categories.Length; i++)
                {
                    if (dccsA.categories[i].name == category.name)
                    {
                        dccsA.categories[i].cards = HG.ArrayUtils.Join(dccsA.categories[i].cards, category.cards);
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    // AddCategory returns the new category's index, and the join below then fills
                    // that category with dccsB's cards.
                    int index = dccsA.AddCategory(category.name, category.selectionWeight);
                    dccsA.categories[index].cards = HG.ArrayUtils.Join(dccsA.categories[index].cards, category.cards);
                }
            }
        }

        /// <summary>
        /// Same merge as above, typed for the builder so the builder copy can be passed by ref.
        /// </summary>
        public void CombineDCCSs(ref FamilyCategorySelectionBuilder dccsA, DirectorCardCategorySelection dccsB)
        {
            foreach (DirectorCardCategorySelection.Category category in dccsB.categories)
            {
                bool found = false;
                for (int i = 0; i < dccsA.categories.Length; i++)
                {
                    if (dccsA.categories[i].name == category.name)
                    {
                        dccsA.categories[i].cards = HG.ArrayUtils.Join(dccsA.categories[i].cards, category.cards);
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    int index = dccsA.AddCategory(category.name, category.selectionWeight);
                    dccsA.categories[index].cards = HG.ArrayUtils.Join(dccsA.categories[index].cards, category.cards);
                }
            }
        }
    }
}

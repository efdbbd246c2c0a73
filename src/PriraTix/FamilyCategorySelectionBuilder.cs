/*
 * A director card category selection that rebuilds its categories each time a stage selects it. It
 * restores the categories it had on first use, then draws up to familiesToSelect families from the
 * weighted list. A family event can cut the draw to one family, and the void event can replace the
 * pool with voidFamily. Each family's categories are merged in by name. Finally, every
 * AddressableSpawnCard placeholder is swapped for the spawn card loaded from its address, using a
 * static cache keyed by address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2;
using RoR2.ExpansionManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace PriraTix
{
    [CreateAssetMenu(menuName = "SyneRel/DCCS/FamilyDCCS/FamilyCategorySelectionBuilder", order = 1)]
    public class FamilyCategorySelectionBuilder : DirectorCardCategorySelection
    {
        [Range(0, 20)]
        public int familiesToSelect;
        /// <summary>
        /// Rolled once per OnSelected with the stage rng; 0.02 means a 2% chance that only one
        /// family is drawn.
        /// </summary>
        public float familyEventChance = 0.02f;
        /// <summary>
        /// Rolled separately from the family event, so both can succeed on one stage; it takes
        /// effect only when the SoTV expansion is enabled.
        /// </summary>
        public float voidFamilyEventChance = 0.02f;
        [System.Serializable] 
        public class FamilyWeightPair : ISerializationCallbackReceiver
        {
            public FamilyCategorySelection family;
            public float weight = 1f;

            /// <summary>
            /// Set to true whenever the pair is serialized; it is serialized but hidden in the
            /// inspector.
            /// </summary>
            [HideInInspector, SerializeField]
            protected bool hasBeenSerialized = false;
            public void OnBeforeSerialize()
            {
                this.hasBeenSerialized = true;
            }

            public void OnAfterDeserialize()
            {
            }
        }
        [SerializeField]
        public List<FamilyWeightPair> families = new List<FamilyWeightPair>();
        [SerializeField]
        public FamilyCategorySelection voidFamily;
        /// <summary>
        /// Private and not serialized; it holds the categories this asset had on its first
        /// OnSelected call.
        /// </summary>
        private Category[] ownCategories;

        /// <summary>
        /// Picks families by weight, merges their categories into this asset's own ones (those
        /// merged on an earlier stage are dropped), then replaces addressable placeholder cards
        /// with loaded spawn cards.
        /// </summary>
        public override void OnSelected(ClassicStageInfo stageInfo)
        {
            // Captured only on the first call, so every later call starts from these categories
            // rather than from the previous merge result.
            if (ownCategories == null) ownCategories = this.categories;
            this.categories = (Category[])ownCategories.Clone();
            // Example: familiesToSelect of 3 with an event roll of 0.01 (below 0.02) draws only 1
            // family.
            int famCount = familiesToSelect;
            WeightedSelection<FamilyCategorySelection> weightedSelection = new WeightedSelection<FamilyCategorySelection>(families.Count);
            for (int i = 0; i < families.Count; i++)
            {
                weightedSelection.AddChoice(families[i].family, families[i].weight);
            }
            if (stageInfo.rng.nextNormalizedFloat < this.familyEventChance)
            {
                famCount = 1;
            }
            // The void event replaces the whole pool with voidFamily alone, so at most one family
            // is picked even when famCount is larger.
            if (stageInfo.rng.nextNormalizedFloat < this.voidFamilyEventChance && Run.instance.IsExpansionEnabled(VF2ContentPackProvider.SoTV))
            {
                WeightedSelection<FamilyCategorySelection> voidFamilyWS = new WeightedSelection<FamilyCategorySelection>(1);
                voidFamilyWS.AddChoice(voidFamily, 1f);
                weightedSelection = voidFamilyWS;
            }
            // The loop also stops when the pool runs out: asking for 3 families from a pool of 2
            // merges at most 2.
            for (int j = 0; j < famCount && weightedSelection.Count > 0; j++)
            {
                int selectedChoice = weightedSelection.EvaluateToChoiceIndex(stageInfo.rng.nextNormalizedFloat);
                FamilyCategorySelection selected = weightedSelection.GetChoice(selectedChoice).value;
                weightedSelection.RemoveChoice(selectedChoice);
                // Init must run before the expansion check, since the expansion def and the dccs
                // may still be unloaded at this point.
                selected.Init();
                if (selected.expansionDef && !Run.instance.IsExpansionEnabled(selected.expansionDef))
                {
                    // A family from a disabled expansion does not count toward famCount. It has already
                    // been removed, so the loop still ends.
                    j--;
                    continue;
                }
                // Only when exactly one family is being drawn does that family's own selection get
                // an OnSelected call with the stage info.
                if (famCount == 1 && selected.dccs is FamilyDirectorCardCategorySelection)
                {
                    (selected.dccs as FamilyDirectorCardCategorySelection).OnSelected(stageInfo);
                }
                AddFamilyToSelection(selected.dccs);
            }
            // Runs over all merged categories, so placeholders coming from this asset and from the
            // families are both replaced.
            foreach (Category category in this.categories)
            {
                for (int i = 0; i < category.cards.Length; i++)
                {
                    if (category.cards[i].spawnCard is AddressableSpawnCard)
                    {
                        RoR2.SpawnCard thisCard;
                        // toSpawnCards is static, so an address loaded once is reused by later
                        // stages and by other builders.
                        if (AddressableSpawnCard.toSpawnCards.TryGetValue((category.cards[i].spawnCard as AddressableSpawnCard).address, out thisCard))
                        {
                            category.cards[i].spawnCard = thisCard;
                        }
                        else
                        {
                            string id = (category.cards[i].spawnCard as AddressableSpawnCard).address;
                            PlasmaLog.Log("FamilyCategorySelectionBuilder: replacing AdressableSpawnCard " + category.cards[i].spawnCard.name, true);
                            // A blocking load on the first use of an address; the result is cached
                            // just below. Because TryGetValue has just failed, the Add cannot hit
                            // a duplicate key.
                            category.cards[i].spawnCard = Addressables.LoadAssetAsync<RoR2.SpawnCard>(id).WaitForCompletion();
                            AddressableSpawnCard.toSpawnCards.Add(id, category.cards[i].spawnCard);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Merges categories by name. If a category name already exists, the family's cards are
        /// added after the existing ones and the existing weight is kept. If not, the family's
        /// category is appended with its own weight. Example: an own category with 2 cards plus a
        /// family category of the same name with 3 cards gives 5 cards.
        /// </summary>
        public void AddFamilyToSelection(DirectorCardCategorySelection family)
        {
            foreach (Category category in family.categories)
            {
                bool found = false;
                for (int i = 0; i < this.categories.Length; i++)
                {
                    if (this.categories[i].name == category.name)
                    {
                        found = true;
                        // There is no break, so if several of this asset's categories share the
                        // name, each of them gets the family's cards.
                        this.categories[i].cards = HG.ArrayUtils.Join(this.categories[i].cards, category.cards);
                    }
                }
                if (!found)
                {
                    HG.ArrayUtils.ArrayAppend(ref this.categories, new Category
                    {
                        name = category.name,
                        selectionWeight = category.selectionWeight,
                        cards = category.cards
                    });
                }
            }
        }
    }
}

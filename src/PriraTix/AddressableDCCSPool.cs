/*
 * Turns a director card pool whose entries point at placeholder assets into one that points at the
 * real assets stored under Addressables keys. SwapAddressables walks every pool category and
 * replaces each AddressableDCCS entry with the selection loaded from its address. It then hands
 * every entry's selection to LoadAddressablesInDCCS, which does the same for AddressableSpawnCard
 * cards inside it. Both steps block until their loads finish and share results through the static
 * caches on AddressableDCCS and AddressableSpawnCard, so later lookups of a cached address reuse
 * the instance already loaded.
 */
using RoR2;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace PriraTix
{
    [CreateAssetMenu(menuName = "PlasmaCore/DCCS/AddressableDirectorCardCategorySelectionPool", order = 0)]
    public class AddressableDCCSPool : DccsPool
    {
        /// <summary>
        /// Mutates this pool's own category arrays in place, so run it before the pool is used;
        /// until then entries still reference the placeholder assets.
        /// </summary>
        public void SwapAddressables()
        {
            for(int i = 0; i < poolCategories.Length; i++)
            {
                // Only the first conditional entry of a category gets the expansion requirement;
                // categories with no conditional entries are skipped, and any further entries keep
                // their own requiredExpansions.
                if (poolCategories[i].includedIfConditionsMet.Length >= 1)
                {
                    poolCategories[i].includedIfConditionsMet[0].requiredExpansions = new RoR2.ExpansionManagement.ExpansionDef[] { VF2ContentPackProvider.SoTV };
                }
            }

            foreach (DccsPool.Category category in this.poolCategories)
            {
                for(int i = 0; i < category.alwaysIncluded.Length; i++)
                {
                    if((category.alwaysIncluded[i].dccs as AddressableDCCS) != null)
				    {
                        var addressable = category.alwaysIncluded[i].dccs as AddressableDCCS;
                        string address = addressable.address;

                        DirectorCardCategorySelection alreadyLoaded = null;
						PlasmaLog.Log("AddressableDCCSPool: Loading DCCS " + category.alwaysIncluded[i].dccs.name, true);
                        // A cache hit reuses the selection another entry already loaded; the miss
                        // branch adds the new one, so Add never meets an existing key.
                        if (AddressableDCCS.toDCCSs.TryGetValue(address, out alreadyLoaded))
                        {
                            category.alwaysIncluded[i].dccs = alreadyLoaded;
                        }
                        else
                        {
							// WaitForCompletion blocks the calling thread until the Addressables
							// load finishes.
							category.alwaysIncluded[i].dccs = Addressables.LoadAssetAsync<DirectorCardCategorySelection>(address).WaitForCompletion();
							AddressableDCCS.toDCCSs.Add(address, category.alwaysIncluded[i].dccs);
						}
                    }
                    // Runs for every entry, placeholder or not, so cards are resolved even when
                    // the selection was assigned directly; a cached selection passed again finds
                    // its cards already replaced.
                    LoadAddressablesInDCCS(ref category.alwaysIncluded[i].dccs);
                }

                for(int i = 0; i < category.includedIfConditionsMet.Length; i++)
                {
                    for (int j = 0; j < category.includedIfConditionsMet[i].requiredExpansions.Length; j++)
                    {
                        // The == null test catches empty slots and the Unity bool test catches
                        // references to destroyed or missing objects; either is replaced by the
                        // expansion asset loaded from a fixed key, which also fills the slot set
                        // in the first loop if that value was unassigned.
                        if (category.includedIfConditionsMet[i].requiredExpansions[j] == null || !category.includedIfConditionsMet[i].requiredExpansions[j])
                        {
                            category.includedIfConditionsMet[i].requiredExpansions[j] = Addressables.LoadAssetAsync<RoR2.ExpansionManagement.ExpansionDef>("d4f30c23b971a9b428e2796dc04ae099").WaitForCompletion();
                        }
                    }
                    if ((category.includedIfConditionsMet[i].dccs as AddressableDCCS) != null)
				    {
                        var addressable = category.includedIfConditionsMet[i].dccs as AddressableDCCS;
                        string address = addressable.address;

                        DirectorCardCategorySelection alreadyLoaded = null;
						PlasmaLog.Log("AddressableDCCSPool: Loading DCCS " + category.includedIfConditionsMet[i].dccs.name, true);
                        if (AddressableDCCS.toDCCSs.TryGetValue(address, out alreadyLoaded))
                        {
                            category.includedIfConditionsMet[i].dccs = alreadyLoaded;
                        }
                        else
                        {
                            category.includedIfConditionsMet[i].dccs = Addressables.LoadAssetAsync<DirectorCardCategorySelection>(address).WaitForCompletion();
                            AddressableDCCS.toDCCSs.Add(address, category.includedIfConditionsMet[i].dccs);
                        }
                    }
					LoadAddressablesInDCCS(ref category.includedIfConditionsMet[i].dccs);
                }

                for(int i = 0; i < category.includedIfNoConditionsMet.Length; i++)
                {
                    if ((category.includedIfNoConditionsMet[i].dccs as AddressableDCCS) != null)
                    {
                        var addressable = category.includedIfNoConditionsMet[i].dccs as AddressableDCCS;
                        string address = addressable.address;

						DirectorCardCategorySelection alreadyLoaded = null;
						PlasmaLog.Log("AddressableDCCSPool: Loading DCCS " + category.includedIfNoConditionsMet[i].dccs.name, true);
                        if (AddressableDCCS.toDCCSs.TryGetValue(address, out alreadyLoaded))
                        {
                            category.includedIfNoConditionsMet[i].dccs = alreadyLoaded;
                        }
                        else
                        {
                            category.includedIfNoConditionsMet[i].dccs = Addressables.LoadAssetAsync<DirectorCardCategorySelection>(address).WaitForCompletion();
                            AddressableDCCS.toDCCSs.Add(address, category.includedIfNoConditionsMet[i].dccs);
                        }
                    }
                    LoadAddressablesInDCCS(ref category.includedIfNoConditionsMet[i].dccs);
                }
            }
        }

        public void LoadAddressablesInDCCS(ref DirectorCardCategorySelection dccs)
        {
            // Four parallel lists: index k of each describes the same pending load (category
            // index, card index, address, handle).
            var categoryIndex = new List<int>();
            var cardIndex = new List<int>();
            var addresses = new List<string>();
            var boundCards = new List<UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<SpawnCard>>();
            for (int i = 0; i < dccs.categories.Length; i++)
            {
                for (int j = 0; j < dccs.categories[i].cards.Length; j++)
                {
                    // Cards that are not AddressableSpawnCard, including ones already resolved by
                    // an earlier call, are left untouched.
                    if ((dccs.categories[i].cards[j].spawnCard as AddressableSpawnCard) != null)
                    {
                        var addressable = dccs.categories[i].cards[j].spawnCard as AddressableSpawnCard;
                        string address = addressable.address;

                        SpawnCard alreadyLoaded = null;
                        if (AddressableSpawnCard.toSpawnCards.TryGetValue(address, out alreadyLoaded))
                        {
                            dccs.categories[i].cards[j].spawnCard = alreadyLoaded;
                        }
                        else
                        {
						    // Loads are only started here and awaited in the second loop, so all
						    // uncached cards of this selection load concurrently rather than one
						    // after another.
						    categoryIndex.Add(i);
						    cardIndex.Add(j);
						    addresses.Add(address);
						    boundCards.Add(Addressables.LoadAssetAsync<SpawnCard>(address));
                        }
                    }
                }
            }
            // The cache is written only after waiting, so two cards sharing an uncached address in
            // one selection both start a load; e.g. address A on cards (0,1) and (2,3) gives two
            // handles, and the indexer assignment stores A twice instead of throwing.
            for(int i = 0; i < boundCards.Count; i++)
            {
                var spawnCard = boundCards[i].WaitForCompletion();
                dccs.categories[categoryIndex[i]].cards[cardIndex[i]].spawnCard = spawnCard;
                AddressableSpawnCard.toSpawnCards[addresses[i]] = spawnCard;
            }
        }
    }
}

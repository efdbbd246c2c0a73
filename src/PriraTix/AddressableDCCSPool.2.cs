/*
 * Turns a pool asset whose entries point at placeholder assets into one that points at real game
 * assets. SwapAddressables first sets the expansion requirement on each category's first
 * conditional entry. It then walks the always, conditional and fallback entries. Placeholder
 * selections are replaced by the asset loaded from their address, using AddressableDCCS.toDCCSs so
 * each address is loaded once. Every entry's selection then goes to LoadAddressablesInDCCS, which
 * does the same for placeholder spawn cards through AddressableSpawnCard.toSpawnCards. All loads
 * block until complete, and results are written back into the pool's own arrays.
 */
using System.Collections.Generic;
using RoR2;
using RoR2.ExpansionManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace PriraTix
{
    [CreateAssetMenu(menuName = "PlasmaCore/DCCS/AddressableDirectorCardCategorySelectionPool", order = 0)]
    public class AddressableDCCSPool : DccsPool
    {

        public void SwapAddressables()
        {
            // Only entry 0 of each category's conditional list is touched. Its requiredExpansions
            // is replaced outright by a new one-element array, dropping whatever the asset had.
            // Categories with no conditional entries are skipped.
            for (int categoryIndex = 0; categoryIndex < this.poolCategories.Length; categoryIndex++)
                if (this.poolCategories[categoryIndex].includedIfConditionsMet.Length >= 1)
                {
                    this.poolCategories[categoryIndex].includedIfConditionsMet[0].requiredExpansions = new RoR2.ExpansionManagement.ExpansionDef[] { VF2ContentPackProvider.SoTV };
                }
            DccsPool.Category[] categories = this.poolCategories;
            for (int i = 0; i < categories.Length; i++)
            {
                DccsPool.Category category = categories[i];
                for (int j = 0; j < category.alwaysIncluded.Length; j++)
                {
                    // Only placeholder selections are swapped; an ordinary selection keeps its
                    // reference but still has its spawn cards scanned below.
                    if (category.alwaysIncluded[j].dccs is AddressableDCCS)
                    {
                        string key = (category.alwaysIncluded[j].dccs as AddressableDCCS).address;
                        DirectorCardCategorySelection value = null;
                        PlasmaLog.Log("AddressableDCCSPool: Loading DCCS " + category.alwaysIncluded[j].dccs.name, true);
                        // On a cache hit, every entry sharing this address, in this pool or any
                        // other, points at the same loaded object.
                        if (AddressableDCCS.toDCCSs.TryGetValue(key, out value))
                        {
                            category.alwaysIncluded[j].dccs = value;
                        }
                        else
                        {
                            // Blocks until the load finishes. The result is cached right after, so
                            // later entries with this address take the branch above and Add never
                            // meets a duplicate key.
                            category.alwaysIncluded[j].dccs = Addressables.LoadAssetAsync<DirectorCardCategorySelection>(key).WaitForCompletion();
                            AddressableDCCS.toDCCSs.Add(key, category.alwaysIncluded[j].dccs);
                        }
                    }
                    // Runs for every entry, placeholder or not, and after the swap, so it scans
                    // the cards of the real selection.
                    this.LoadAddressablesInDCCS(ref category.alwaysIncluded[j].dccs);
                }
                for (int k = 0; k < category.includedIfConditionsMet.Length; k++)
                {
                    for (int l = 0; l < category.includedIfConditionsMet[k].requiredExpansions.Length; l++)
                    {
                        // The second test also catches a reference Unity reports as destroyed
                        // without being a true null. Each such slot is filled from a fixed
                        // addressable key, so entry 0 only reaches this if SoTV itself is null or
                        // destroyed.
                        if (category.includedIfConditionsMet[k].requiredExpansions[l] == null || !category.includedIfConditionsMet[k].requiredExpansions[l])
                        {
                            category.includedIfConditionsMet[k].requiredExpansions[l] = Addressables.LoadAssetAsync<ExpansionDef>("d4f30c23b971a9b428e2796dc04ae099").WaitForCompletion();
                        }
                    }
                    if (category.includedIfConditionsMet[k].dccs is AddressableDCCS)
                    {
                        string key = (category.includedIfConditionsMet[k].dccs as AddressableDCCS).address;
                        DirectorCardCategorySelection value = null;
                        PlasmaLog.Log("AddressableDCCSPool: Loading DCCS " + category.includedIfConditionsMet[k].dccs.name, true);
                        if (AddressableDCCS.toDCCSs.TryGetValue(key, out value))
                        {
                            category.includedIfConditionsMet[k].dccs = value;
                        }
                        else
                        {
                            category.includedIfConditionsMet[k].dccs = Addressables.LoadAssetAsync<DirectorCardCategorySelection>(key).WaitForCompletion();
                            AddressableDCCS.toDCCSs.Add(key, category.includedIfConditionsMet[k].dccs);
                        }
                    }
                    this.LoadAddressablesInDCCS(ref category.includedIfConditionsMet[k].dccs);
                }
                // Fallback entries get the same selection swap, without the expansion patching.
                for (int m = 0; m < category.includedIfNoConditionsMet.Length; m++)
                {
                    if (category.includedIfNoConditionsMet[m].dccs is AddressableDCCS)
                    {
                        string key = (category.includedIfNoConditionsMet[m].dccs as AddressableDCCS).address;
                        DirectorCardCategorySelection value = null;
                        PlasmaLog.Log("AddressableDCCSPool: Loading DCCS " + category.includedIfNoConditionsMet[m].dccs.name, true);
                        if (AddressableDCCS.toDCCSs.TryGetValue(key, out value))
                        {
                            category.includedIfNoConditionsMet[m].dccs = value;
                        }
                        else
                        {
                            category.includedIfNoConditionsMet[m].dccs = Addressables.LoadAssetAsync<DirectorCardCategorySelection>(key).WaitForCompletion();
                            AddressableDCCS.toDCCSs.Add(key, category.includedIfNoConditionsMet[m].dccs);
                        }
                    }
                    this.LoadAddressablesInDCCS(ref category.includedIfNoConditionsMet[m].dccs);
                }
            }
        }

        /// <summary>
        /// Swaps placeholder spawn cards in one selection in two passes. The first pass resolves
        /// cache hits at once and starts a load for each miss, recording category index, card index
        /// and address at the same position in parallel lists. The second pass waits on each load
        /// in order and writes the result back. Example: uncached cards at [0][1] and [2][0] get
        /// handles 0 and 1, and handle 1's result goes to categories[2].cards[0].
        /// </summary>
        public void LoadAddressablesInDCCS(ref DirectorCardCategorySelection dccs)
        {
            List<int> categoryIndex = new List<int>();
            List<int> cardIndex = new List<int>();
            List<string> addresses = new List<string>();
            List<AsyncOperationHandle<SpawnCard>> handles = new List<AsyncOperationHandle<SpawnCard>>();
            for (int i = 0; i < dccs.categories.Length; i++)
            {
                for (int j = 0; j < dccs.categories[i].cards.Length; j++)
                {
                    if (dccs.categories[i].cards[j].spawnCard is AddressableSpawnCard)
                    {
                        string key = (dccs.categories[i].cards[j].spawnCard as AddressableSpawnCard).address;
                        SpawnCard alreadyLoaded = null;
                        if (AddressableSpawnCard.toSpawnCards.TryGetValue(key, out alreadyLoaded))
                        {
                            dccs.categories[i].cards[j].spawnCard = alreadyLoaded;
                        }
                        else
                        {
                            categoryIndex.Add(i);
                            cardIndex.Add(j);
                            addresses.Add(key);
                            // The load is started here without waiting, so no miss waits for an
                            // earlier one to finish before its own load begins.
                            handles.Add(Addressables.LoadAssetAsync<SpawnCard>(key));
                        }
                    }
                }
            }
            for (int i = 0; i < handles.Count; i++)
            {
                SpawnCard spawnCard = handles[i].WaitForCompletion();
                dccs.categories[categoryIndex[i]].cards[cardIndex[i]].spawnCard = spawnCard;
                // Two cards in one table may share an uncached address and both be queued, so the
                // indexer is used rather than Add; the last load wins.
                AddressableSpawnCard.toSpawnCards[addresses[i]] = spawnCard;
            }
        }
    }
}

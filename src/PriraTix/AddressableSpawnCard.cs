/*
 * Spawn card asset carrying an Addressables key; the static dictionary caches loaded spawn cards
 * by that key for reuse.
 */
using RoR2;
using System.Collections.Generic;
using UnityEngine;

namespace PriraTix
{
    [CreateAssetMenu(menuName = "PlasmaCore/DCCS/AddressableSpawnCard", order = 2)]
    public class AddressableSpawnCard : SpawnCard
    {
        public string address = "";
        public static Dictionary<string, SpawnCard> toSpawnCards = new Dictionary<string, SpawnCard>();
    }
}

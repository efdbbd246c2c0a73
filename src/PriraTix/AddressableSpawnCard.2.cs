/*
 * Placeholder spawn card holding an addressable key; its static cache maps each loaded key to its
 * spawn card for reuse.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace PriraTix
{
    [CreateAssetMenu(menuName = "PlasmaCore/DCCS/AddressableSpawnCard", order = 2)]
    public class AddressableSpawnCard : SpawnCard
    {
        public string address = "";
        public static Dictionary<string, SpawnCard> toSpawnCards = new Dictionary<string, SpawnCard>();
    }
}

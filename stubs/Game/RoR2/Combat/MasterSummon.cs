// Stand-in for the game (RoR2.MasterSummon): summons a character master (a minion) for a summoner:
// the master prefab is instantiated, given the team, items and owner, network-spawned, and its body
// spawned at the position. Not the game (see README).
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public class MasterSummon
    {
        /// <summary>Members a team may have before summons without ignoreTeamMemberLimit fail.</summary>
        const int teamMemberLimit = 40;

        public GameObject masterPrefab;
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public GameObject summonerBodyObject;
        public TeamIndex? teamIndexOverride;
        public bool ignoreTeamMemberLimit;
        public Inventory inventoryToCopy;

        /// <summary>The summoned master (its body spawned), or null when it could not be summoned.</summary>
        public CharacterMaster Perform()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] MasterSummon.Perform() called on client.");
                return null;
            }
            CharacterMaster prefabMaster = masterPrefab ? masterPrefab.GetComponent<CharacterMaster>() : null;
            if (!prefabMaster) return null;
            CharacterBody summonerBody = summonerBodyObject ? summonerBodyObject.GetComponent<CharacterBody>() : null;
            CharacterMaster summonerMaster = summonerBody ? summonerBody.master : null;
            TeamIndex team = teamIndexOverride ?? (summonerBodyObject ? TeamComponent.GetObjectTeam(summonerBodyObject) : prefabMaster.teamIndex);
            if (!ignoreTeamMemberLimit && team >= 0 && TeamComponent.GetTeamMembers(team).Count >= teamMemberLimit) return null;

            GameObject masterObject = Object.Instantiate(masterPrefab, position, rotation);
            CharacterMaster master = masterObject.GetComponent<CharacterMaster>();
            master.teamIndex = team;
            if (inventoryToCopy && master.inventory) master.inventory.CopyItemsFrom(inventoryToCopy);
            if (summonerMaster)
            {
                MinionOwnership ownership = masterObject.GetComponent<MinionOwnership>();
                if (ownership) ownership.SetOwner(summonerMaster);
                CharacterAI.AIOwnership aiOwnership = masterObject.GetComponent<CharacterAI.AIOwnership>();
                if (aiOwnership) aiOwnership.ownerMaster = summonerMaster;
            }
            NetworkServer.Spawn(masterObject);
            master.SpawnBody(position, rotation);
            return master;
        }
    }
}

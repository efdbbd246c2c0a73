// Stand-in for the game (RoR2.GlobalEventManager): the game-wide hit and death events. A hit on
// an enemy and a player's death go through hookable methods (the game's item procs and obituary
// effects are not stood in); damage dealt is raised to the static listeners. Not the
// game (see README).
using System;
using UnityEngine;

namespace RoR2
{
    public class GlobalEventManager : MonoBehaviour
    {
        static GlobalEventManager current;

        /// <summary>The manager; made on a persistent object when none is in the scene yet (in the
        /// game it lives on the application object).</summary>
        public static GlobalEventManager instance => current ? current : (current = StandInCombat.Persistent<GlobalEventManager>());

        public static event Action<DamageReport> onServerDamageDealt;

        void OnEnable() { if (!current) current = this; }
        void OnDisable() { if (current == this) current = null; }

        /// <summary>A hit of damageInfo landed on victim (its procs would run here).</summary>
        public void OnHitEnemy(DamageInfo damageInfo, GameObject victim) =>
            StandIn.Hooks.Chain<On.RoR2.GlobalEventManager.orig_OnHitEnemy>("RoR2.GlobalEventManager::OnHitEnemy", (g, d, v) => g.OnHitEnemyOrig(d, v))(this, damageInfo, victim);
        void OnHitEnemyOrig(DamageInfo damageInfo, GameObject victim) { }

        /// <summary>A body died: for a player's body, the player's death is announced.</summary>
        public void OnCharacterDeath(DamageReport damageReport)
        {
            CharacterMaster victimMaster = damageReport.victimMaster;
            if (victimMaster && victimMaster.playerCharacterMasterController)
                OnPlayerCharacterDeath(damageReport, victimMaster.playerCharacterMasterController.networkUser);
        }

        public void OnPlayerCharacterDeath(DamageReport damageReport, NetworkUser victimNetworkUser) =>
            StandIn.Hooks.Chain<On.RoR2.GlobalEventManager.orig_OnPlayerCharacterDeath>("RoR2.GlobalEventManager::OnPlayerCharacterDeath", (g, r, u) => g.OnPlayerCharacterDeathOrig(r, u))(this, damageReport, victimNetworkUser);

        const int deathQuoteCount = 5;
        /// <summary>Broadcasts one of the death quotes (PLAYER_DEATH_QUOTE_0..4) for the player.</summary>
        void OnPlayerCharacterDeathOrig(DamageReport damageReport, NetworkUser victimNetworkUser)
        {
            if (!victimNetworkUser) return;
            Chat.SendBroadcastChat(new Chat.PlayerDeathChatMessage
            {
                subjectAsNetworkUser = victimNetworkUser,
                baseToken = "PLAYER_DEATH_QUOTE_" + UnityEngine.Random.Range(0, deathQuoteCount),
            });
        }

        public static void ServerDamageDealt(DamageReport damageReport) => onServerDamageDealt?.Invoke(damageReport);
    }

    /// <summary>Plumbing for the combat managers that the game keeps on its application object.</summary>
    internal static class StandInCombat
    {
        const string holderName = "StandIn Combat Managers";

        /// <summary>The component on a persistent holder object (made if missing).</summary>
        public static T Persistent<T>() where T : Component
        {
            GameObject holder = GameObject.Find(holderName);
            if (!holder)
            {
                holder = new GameObject(holderName);
                UnityEngine.Object.DontDestroyOnLoad(holder);
            }
            T component = holder.GetComponent<T>();
            return component ? component : holder.AddComponent<T>();
        }
    }
}

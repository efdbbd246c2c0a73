/*
 * Runs a one-shot challenge on a broken teleporter. A player holding the relic item pays one to
 * start it, and on the server that wakes the attached CombatDirector with extra credit and a
 * forced boss spawn, and spawns a player-team relic character at relicPosition. Defeat of this
 * object's boss group completes the event unless the relic died first, in which case Break has
 * already marked it failed. Three synced flags (locked, complete, broken) carry the state to
 * clients and decide what interaction offers; once complete, interacting starts the
 * SceneExitController to leave the stage. Clients only watch complete so they can show the end
 * effect once.
 */
using R2API.Networking.Interfaces;
using RoR2;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;
using JetBrains.Annotations;

namespace PriraTix
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(SceneExitController))]
    [RequireComponent(typeof(CombatDirector))]
    [RequireComponent(typeof(CombatSquad))]
    public class ShatteredTeleporterInteractible : NetworkBehaviour, IInteractable, IDisplayNameProvider
    {
        /// <summary>
        /// Set by Begin to the spawned relic; End kills it on success, and its death before that
        /// fails the event through Break.
        /// </summary>
        [HideInInspector]
        public GameObject relicInstance;
        public SpawnCard relicSpawnCard;
        public GameObject relicPosition;

        /// <summary>
        /// Setters go through SetSyncVar so each change sets its dirty bit (1 locked, 2 complete, 4
        /// broken) and reaches clients; assigning the fields directly on the server would not mark
        /// them for the next update.
        /// </summary>
        public bool Networklocked
        {
            get => locked;
            [param: In]
            set => SetSyncVar(value, ref locked, 1u);
        }
        public bool Networkcomplete
        {
            get => complete;
            [param: In]
            set => SetSyncVar(value, ref complete, 2u);
        }
        public bool Networkbroken
        {
            get => broken;
            [param: In]
            set => SetSyncVar(value, ref broken, 4u);
        }

        /// <summary>
        /// locked blocks new purchases from the start of the event onward; complete turns
        /// interaction into leaving the stage; broken records that the relic died, so End will not
        /// complete.
        /// </summary>
        [SyncVar]
        public bool locked;
        [SyncVar]
        public bool complete;
        [SyncVar]
        public bool broken;

        /// <summary>
        /// Client-side guard so the end effect and sound happen once, even after leaving the stage
        /// later clears complete.
        /// </summary>
        public bool completeClient = false;

        public GameObject endEffect;

        /// <summary>
        /// On clients only, waits for the synced complete flag, then shows the end effect and plays
        /// the completion sound; the server does the same directly in End.
        /// </summary>
        public void FixedUpdate()
        {
            if(!NetworkServer.active && complete)
            {
                if(!endEffect.activeInHierarchy && !completeClient)
                {
                    endEffect.SetActive(true);
                    completeClient = true;
                    Util.PlaySound("Play_UI_teleporter_event_complete", gameObject);
                }
            }
        }

        public void Begin()
        {
            if(NetworkServer.active)
            {
                CombatDirector combatDirector = gameObject.GetComponent<CombatDirector>();
                combatDirector.enabled = true;
                combatDirector.hasStartedWave = false;
                // Adds credit that grows with the square root of the run's difficulty coefficient,
                // truncated to int: a coefficient of 4 adds 900 × 2 = 1800, a coefficient of 1
                // adds 900.
                combatDirector.monsterCredit += (int)(900f * Mathf.Pow(Run.instance.compensatedDifficultyCoefficient, 0.5f));
                combatDirector.currentSpawnTarget = gameObject;
                combatDirector.SetNextSpawnAsBoss();

                // Listens to every boss group defeat on the server; End filters for this object's
                // group and unsubscribes, and OnDestroy unsubscribes if the event never ends.
                BossGroup.onBossGroupDefeatedServer += End;

                DirectorCore directorCore = DirectorCore.instance;
                if(directorCore)
                {
                    Xoroshiro128Plus relicRng = RoR2Application.rng;
                    // Direct placement with zero minimum and maximum distance puts the relic
                    // exactly on relicPosition.
                    DirectorPlacementRule relicPlacementRule = new DirectorPlacementRule { placementMode = DirectorPlacementRule.PlacementMode.Direct, position = relicPosition.transform.position, minDistance = 0, maxDistance = 0, spawnOnTarget = relicPosition.transform};
                    relicInstance = directorCore.TrySpawnObject(new DirectorSpawnRequest(relicSpawnCard, relicPlacementRule, relicRng) { teamIndexOverride = TeamIndex.Player });
                    if(relicInstance && relicInstance.GetComponent<CharacterMaster>())
                    {
                        // Losing the relic character fails the event through Break.
                        relicInstance.GetComponent<CharacterMaster>().onBodyDeath.AddListener(Break);
                    }
                    else
                    {
                        PlasmaLog.LogWarn("ShatteredTeleporterInteraction: No spawned relic instance!");
                    }
                }
                else
                {
                    PlasmaLog.LogWarn("ShatteredTeleporterInteraction: No DirectorCore instance!");
                }

                Chat.SendBroadcastChat(new Chat.SimpleChatMessage { baseToken = "INTERACTIBLE_BROKENTELEPORTER_ACTIVATED" });
                Util.PlaySound("Play_ui_obj_nullWard_activate", gameObject);

                // Locks the teleporter so a second purchase cannot start while the fight runs.
                Networklocked = true;
                Networkcomplete = false;
            }
            else
            {
                PlasmaLog.LogWarn("ShatteredTeleporterInteraction: Begin called on client!");
            }
        }

        /// <summary>
        /// Marks the event failed when the relic character dies, unless it already completed;
        /// locked stays true so nothing more can be bought, and once broken is set End skips the
        /// reward.
        /// </summary>
        public void Break()
        {
            if(!complete)
            {
                PlasmaLog.Log("Relic Of Volatility event was failed.");
                Networklocked = true;
                Chat.SendBroadcastChat(new Chat.PlayerDeathChatMessage { baseToken = "INTERACTIBLE_BROKENTELEPORTER_FAILED"});
                Networkbroken = true;
            }
        }

        public void OnDestroy()
        {
            BossGroup.onBossGroupDefeatedServer -= End;
        }

        /// <summary>
        /// Handles a boss group defeat: a null group or the group on this same object ends the
        /// event, and any other group is ignored.
        /// </summary>
        public void End(BossGroup bossGroup)
        {
            if(bossGroup && bossGroup.gameObject != gameObject)
            {
            }
            else
            {
                // Unsubscribes first so a later defeat cannot run completion again.
                BossGroup.onBossGroupDefeatedServer -= End;
                if(!broken)
                {
                    PlasmaLog.Log("Relic Of Volatility event was completed successfully.");
                    // complete is set before the relic is killed below, so if that kill fires the
                    // relic's death listener, Break sees complete and does not fail the event.
                    Networkcomplete = true;
                    Networklocked = true;
                    endEffect.SetActive(true);
                    Util.PlaySound("Play_UI_teleporter_event_complete", gameObject);
                    CreatePickupDroplet createPickupDroplet = gameObject.GetComponent<CreatePickupDroplet>();
                    if (createPickupDroplet)
                    {
                        // The reward only drops if this object carries a CreatePickupDroplet;
                        // without one, completion gives no item.
                        createPickupDroplet.Begin(true);
                    }
                    if (relicInstance && relicInstance.GetComponent<CharacterMaster>())
                    {
                        relicInstance.GetComponent<CharacterMaster>().TrueKill();
                        // After the relic is removed, locked and broken are cleared, and complete
                        // still holds, so interaction is offered as the stage exit.
                        Networklocked = false;
                        Networkbroken = false;
                    }
                }
            }
        }

        /// <summary>
        /// Once complete, the prompt switches to the teleporter's leave text.
        /// </summary>
        public string GetContextString([NotNull] Interactor activator)
        {
            if(complete)
            {
                return Language.GetString("TELEPORTER_END_CONTEXT");
            }
            return Language.GetString("INTERACTIBLE_BROKENTELEPORTER_CONTEXT");
        }

        public string GetDisplayName()
        {
            return Language.GetString("INTERACTIBLE_BROKENTELEPORTER_NAME");
        }

        /// <summary>
        /// Order matters: complete wins over locked, because completion also sets locked and the
        /// exit must stay available. Otherwise the activator needs at least one permanent relic
        /// item; an interactor without a body or inventory gets Disabled rather than
        /// ConditionsNotMet.
        /// </summary>
        public Interactability GetInteractability([NotNull] Interactor activator)
        {
            if(complete)
            {
                return Interactability.Available;
            }
            if(locked)
            {
                return Interactability.Disabled;
            }
            if (activator.gameObject.GetComponent<CharacterBody>() && activator.gameObject.GetComponent<CharacterBody>().inventory)
            {
                if (activator.gameObject.GetComponent<CharacterBody>().inventory.GetItemCountPermanent(VF2ContentPackProvider.relicOfVolatilityDef) < 1)
                {
                    return Interactability.ConditionsNotMet;
                }
                return Interactability.Available;
            }
            return Interactability.Disabled;
        }

        /// <summary>
        /// Follows the same order as GetInteractability. When complete, it starts the scene exit
        /// and clears complete with locked set, so further presses only log; otherwise a relic
        /// holder pays one item and Begin starts the event.
        /// </summary>
        public void OnInteractionBegin([NotNull] Interactor activator)
        {
            if(complete)
            {
                PlasmaLog.Log("ShatteredTeleporter: Complete");
                gameObject.GetComponent<SceneExitController>().Begin();
                Networkcomplete = false;
                Networklocked = true;
                Util.PlaySound("Play_ui_teleporter_activate", gameObject);
            }
            else if(locked)
            {
                PlasmaLog.Log("ShatteredTeleporter: locked");
            }
            else if (activator.gameObject.GetComponent<CharacterBody>() && activator.gameObject.GetComponent<CharacterBody>().inventory && activator.gameObject.GetComponent<CharacterBody>().inventory.GetItemCountPermanent(VF2ContentPackProvider.relicOfVolatilityDef) >= 1)
            {
                PlasmaLog.Log("ShatteredTeleporter: purchasing");
                activator.gameObject.GetComponent<CharacterBody>().inventory.RemoveItemPermanent(VF2ContentPackProvider.relicOfVolatilityDef, 1);
                Util.PlaySound("Play_ui_teleporter_activate", gameObject);
                Begin();
            }
            else
            {
                PlasmaLog.Log("ShatteredTeleporter: activator has no Relic of Energy");
            }
        }

        public bool ShouldIgnoreSpherecastForInteractibility([NotNull] Interactor activator)
        {
            return false;
        }

        public bool ShouldShowOnScanner()
        {
            return false;
        }

        public bool ShouldProximityHighlight()
        {
            return true;
        }

        private void UNetVersion()
        {
        }

        /// <summary>
        /// A full send writes all three flags in a fixed order. A delta send writes the dirty mask
        /// once, before the first changed flag, then each changed flag in bit order 1, 2, 4; with
        /// nothing dirty the mask is still written and false is returned. OnDeserialize must read
        /// in exactly this order.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            if (forceAll)
            {
                writer.Write(locked);
                writer.Write(complete);
                writer.Write(broken);
                return true;
            }
            bool flag = false;
            if ((base.syncVarDirtyBits & 1u) != 0u)
            {
                if (!flag)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    flag = true;
                }
                writer.Write(locked);
            }
            if ((base.syncVarDirtyBits & 2u) != 0u)
            {
                if (!flag)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    flag = true;
                }
                writer.Write(complete);
            }
            if ((base.syncVarDirtyBits & 4u) != 0u)
            {
                if (!flag)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    flag = true;
                }
                writer.Write(broken);
            }
            if (!flag)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
            }
            return flag;
        }
        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            if (initialState)
            {
                locked = reader.ReadBoolean();
                complete = reader.ReadBoolean();
                broken = reader.ReadBoolean();
                return;
            }
            // Reads the mask written by OnSerialize, then only the flags whose bits are set, in
            // the same order.
            int dirtyBits = (int)reader.ReadPackedUInt32();
            if ((dirtyBits & 1) != 0)
            {
                locked = reader.ReadBoolean();
            }
            if ((dirtyBits & 2) != 0)
            {
                complete = reader.ReadBoolean();
            }
            if ((dirtyBits & 4) != 0)
            {
                broken = reader.ReadBoolean();
            }
        }

        public override void PreStartClient()
        {
        }
    }
}

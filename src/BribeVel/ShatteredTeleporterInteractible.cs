/*
 * Runs a relic fight at a broken teleporter. A player spends one relic item to start a boss wave
 * from this object's CombatDirector and spawn the relic body, and the defeat of this object's boss
 * group marks the event complete. Progress is kept in the synced flags locked, complete and
 * broken, and FixedUpdate mirrors the completion effect on clients. Break locks an unfinished
 * event and, through broken, stops End from completing it. Using a completed teleporter broadcasts
 * an unavailability message and relocks it rather than leaving the stage.
 */
using JetBrains.Annotations;
using RoR2;
using RoR2.Navigation;
using RoR2.Networking;
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace BribeVel
{
    [RequireComponent(typeof(SceneExitController))]
    [RequireComponent(typeof(CombatDirector))]
    [RequireComponent(typeof(CombatSquad))]
    [DisallowMultipleComponent]
    public class ShatteredTeleporterInteractible : NetworkBehaviour, IInteractable, IDisplayNameProvider
    {
        /// <summary>
        /// Stays inactive until Begin, and must carry Inventory and CharacterMaster components,
        /// which Begin uses to spawn its body.
        /// </summary>
        public GameObject targetRelic;

        /// <summary>
        /// While true, interaction does nothing and players see the conditions as not met.
        /// </summary>
        [SyncVar]
        public bool locked;

        [SyncVar]
        public bool complete;

        [SyncVar]
        public bool broken;

        /// <summary>
        /// Client-local guard so the completion effect is spawned once; unlike the flags above, it
        /// is not synced.
        /// </summary>
        public bool completeClient;

        public GameObject endEffect;

        public void Start()
        {
            base.gameObject.GetComponent<SceneExitController>().destinationScene = VF2Plugin.VF2Def;
        }

        public void FixedUpdate()
        {
            // The server shows the effect in End. Clients wait for the synced complete flag, and
            // completeClient keeps the effect from being instantiated again on every physics step.
            if (!NetworkServer.active && complete && !endEffect.activeInHierarchy && !completeClient)
            {
                endEffect.SetActive(true);
                completeClient = true;
                // Each GetChild index must exist in the loaded prefab's hierarchy, or Unity throws
                // an exception.
                var chargeEffect = UnityEngine.Object.Instantiate<GameObject>(Resources.Load<GameObject>("prefabs/networkedobjects/teleporters/LunarTeleporter Variant").transform.GetChild(0).GetChild(6).GetChild(8).gameObject);
                chargeEffect.transform.SetParent(endEffect.transform.parent);
                // Zeroed local position and rotation place the copy at the origin of endEffect's
                // parent.
                chargeEffect.transform.localPosition = Vector3.zero;
                chargeEffect.transform.localRotation = Quaternion.identity;
                chargeEffect.SetActive(true);
            }
        }

        public void Begin()
        {
            CombatDirector director = base.gameObject.GetComponent<CombatDirector>();
            director.enabled = true;
            director.hasStartedWave = false;
            // Adds 900 times the square root of the difficulty coefficient, truncated to an int: a
            // coefficient of 4 adds 1800, and 2.25 adds 1350.
            director.monsterCredit += (int)(900f * Mathf.Pow(Run.instance.compensatedDifficultyCoefficient, 0.5f));
            director.currentSpawnTarget = base.gameObject;
            director.SetNextSpawnAsBoss();
            // The handler hears every boss group defeat on the server; End ignores other
            // objects' groups, and End or OnDestroy removes it again.
            BossGroup.onBossGroupDefeatedServer += this.End;
            this.targetRelic.SetActive(true);
            // One UseAmbientLevel stack makes the relic's level follow the run's ambient level.
            this.targetRelic.GetComponent<Inventory>().GiveItem(RoR2Content.Items.UseAmbientLevel, 1); 
            this.targetRelic.GetComponent<CharacterMaster>().SpawnBody(targetRelic.transform.position, targetRelic.transform.rotation);
            Chat.SendBroadcastChat(new Chat.SimpleChatMessage
            {
                baseToken = "The Relic of Energy resonates."
            });
            RoR2.Util.PlaySound("Play_ui_obj_nullWard_activate", this.gameObject);
            locked = false;
            complete = false;
        }
        /// <summary>
        /// A completed event keeps its locked value; either way broken is set, which makes End skip
        /// the completion steps.
        /// </summary>
        public void Break()
        {
            Chat.PlayerDeathChatMessage message = new Chat.PlayerDeathChatMessage();
            message.baseToken = "The Relic of Energy explodes!";
            Chat.SendBroadcastChat(message);
            if (!this.complete)
            {
                locked = true;
            }
            broken = true;
        }

        public void OnDestroy()
        {
            BossGroup.onBossGroupDefeatedServer -= this.End;
        }

        /// <summary>
        /// A null or destroyed bossGroup passes this filter because its bool cast is false; only a
        /// live group on another object is ignored.
        /// </summary>
        public void End(BossGroup bossGroup)
        {
            if ((bool)bossGroup && bossGroup.gameObject != this.gameObject)
            {
                return;
            }
            PlasmaLog.Log("Relic Of Volatility event was completed successfully.");
            // A broken relic never completes, and in that case the End handler stays subscribed
            // until OnDestroy.
            if (!this.broken)
            {
                // complete makes GetInteractability report Disabled, and locked takes over once
                // OnInteractionBegin clears complete.
                this.complete = true;
                this.locked = true;
                BossGroup.onBossGroupDefeatedServer -= this.End;
                this.endEffect.SetActive(true);
                var chargeEffect = UnityEngine.Object.Instantiate<GameObject>(Resources.Load<GameObject>("prefabs/networkedobjects/teleporters/LunarTeleporter Variant").transform.GetChild(0).GetChild(6).GetChild(8).gameObject);
                chargeEffect.transform.SetParent(endEffect.transform.parent);
                chargeEffect.transform.localPosition = Vector3.zero;
                chargeEffect.transform.localRotation = Quaternion.identity;
                chargeEffect.SetActive(true);
            }
        }

        /// <summary>
        /// Only complete changes the prompt; the locked and broken states still read Place Relic.
        /// </summary>
        public string GetContextString([NotNull] Interactor activator)
        {
            if (this.complete)
            {
                return "Activate Teleporter";
            }
            return "Place Relic";
        }

        public string GetDisplayName()
        {
            return "Broken Teleporter";
        }

        /// <summary>
        /// Players without the relic see it as conditions not met; complete and locked take
        /// precedence over that check.
        /// </summary>
        public Interactability GetInteractability([NotNull] Interactor activator)
        {
            if (this.complete)
            {
                return Interactability.Disabled;
            }
            if (this.locked)
            {
                return Interactability.ConditionsNotMet;
            }
            // An activator with no body, or a body with no inventory, also gets conditions not
            // met.
            if ((bool)activator.gameObject.GetComponent<CharacterBody>() && activator.gameObject.GetComponent<CharacterBody>().inventory)
            {
                if (activator.gameObject.GetComponent<CharacterBody>().inventory.GetItemCount(VF2ContentPackProvider.relicOfVolatilityDef) < 1)
                {
                    return Interactability.ConditionsNotMet;
                }
                return Interactability.Available;
            }
            return Interactability.ConditionsNotMet;
        }



        public void OnInteractionBegin([NotNull] Interactor activator)
        {
            // Checked before locked because End sets both; this branch clears complete but keeps
            // locked, so every later use stops at the locked check.
            if (this.complete)
            {
                Debug.LogWarning("[VF2Plugin]: ShatteredTeleporter: Complete");
                Chat.SendBroadcastChat(new Chat.SimpleChatMessage
                {
                    baseToken = "Sorry, but due to the maps not currently being added, this content is unavailable. Please check back later!"
                });

                complete = false;
                locked = true;
                RoR2.Util.PlaySound("Play_ui_teleporter_activate", this.gameObject);
                return;
            }
            if (this.locked)
            {
                Debug.LogWarning("[VF2Plugin]: ShatteredTeleporter: locked");
                return;
            }
            // Requires at least one relic, the same test GetInteractability uses, and removes
            // exactly one before starting the event.
            if ((bool)activator.gameObject.GetComponent<CharacterBody>() && activator.gameObject.GetComponent<CharacterBody>().inventory && activator.gameObject.GetComponent<CharacterBody>().inventory.GetItemCount(VF2ContentPackProvider.relicOfVolatilityDef) >= 1)
            {
                Debug.LogWarning("[VF2Plugin]: ShatteredTeleporter: purchasing");
                activator.gameObject.GetComponent<CharacterBody>().inventory.RemoveItem(VF2ContentPackProvider.relicOfVolatilityDef, 1);
                RoR2.Util.PlaySound("Play_ui_teleporter_activate", this.gameObject);
                this.Begin();
            }
            Debug.LogWarning("[VF2Plugin]: ShatteredTeleporter: nothing");
        }

        public bool ShouldIgnoreSpherecastForInteractibility([NotNull] Interactor activator)
        {
            return false;
        }

        public bool ShouldShowOnScanner()
        {
            return false;
        }
    }
}

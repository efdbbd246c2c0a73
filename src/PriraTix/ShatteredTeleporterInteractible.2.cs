/*
 * Runs a one-use event teleporter. An activator who holds a Relic of Volatility item spends one to
 * start a boss wave and spawn a player-team relic character. Defeating this object's boss group
 * completes the event, while the relic dying first fails it. Begin, Break and End run on the
 * server and change three synced flags, locked, complete and broken, through the Network
 * properties, so OnSerialize sends them as dirty bits 1, 2 and 4. GetInteractability and
 * OnInteractionBegin check complete, then locked, then the item count, so a completed teleporter
 * becomes a stage exit, and clients react to complete only in FixedUpdate to show the end effect.
 */
using System.Runtime.InteropServices;
using JetBrains.Annotations;
using UnityEngine;
using RoR2;
using UnityEngine.Networking;

namespace PriraTix
{
	[DisallowMultipleComponent]
	[RequireComponent(typeof(SceneExitController))]
	[RequireComponent(typeof(CombatDirector))]
	[RequireComponent(typeof(CombatSquad))]
	public class ShatteredTeleporterInteractible : NetworkBehaviour, IInteractable, IDisplayNameProvider
	{
        //Used to spawn the relic and where to place it
        public SpawnCard relicSpawnCard;
        /// <summary>
        /// The relicPosition transform is both the exact spawn position and the spawn-on target for
        /// the relic in Begin, so it must be assigned before Begin runs.
        /// </summary>
        public GameObject relicPosition;

        //Used to detect if the Teleporter instance was broken or not
        [SyncVar]
		public bool locked;
		[SyncVar]
		public bool complete;
		[SyncVar]
		public bool broken;

        //The spawned Relic of Volatility
        [HideInInspector]
		public GameObject relicInstance;

        //Used to display which effect to play and when
		public bool completeClient;
        public GameObject endEffect;
		/// <summary>
		/// Clients learn of completion only through the synced complete flag; the server skips this
		/// because End already showed endEffect and played the sound there.
		/// </summary>
		public void FixedUpdate()
		{
			if (!NetworkServer.active && complete && !endEffect.activeInHierarchy && !completeClient)
			{
				endEffect.SetActive(true);
				completeClient = true;
				Util.PlaySound("Play_UI_teleporter_event_complete", gameObject);
			}
		}

        //Called when this instance is activated
		public void Begin()
		{
			//Start director, as this directs the relic
            if (NetworkServer.active)
			{
				// Enabling the required CombatDirector with hasStartedWave false lets it start a
				// fresh wave aimed at this object.
				CombatDirector combatDirector = gameObject.GetComponent<CombatDirector>();
                combatDirector.enabled = true;
				combatDirector.hasStartedWave = false;
				// Credit grows with the square root of the difficulty coefficient, so a
				// coefficient of 4 adds 900 × 2 = 1800 credits; the int cast drops any fraction.
				combatDirector.monsterCredit += (int)(900f * Mathf.Pow(Run.instance.compensatedDifficultyCoefficient, 0.5f));
                combatDirector.currentSpawnTarget = gameObject;
				combatDirector.SetNextSpawnAsBoss();
                // The handler is added once per Begin and removed in End or OnDestroy; End ignores
                // defeats of boss groups that belong to other objects.
                BossGroup.onBossGroupDefeatedServer += End;

                DirectorPlacementRule directorPlacementRule = new DirectorPlacementRule();
				directorPlacementRule.placementMode = DirectorPlacementRule.PlacementMode.Direct;
				directorPlacementRule.position = relicPosition.transform.position;
				// With Direct placement and both distances at zero, the relic appears exactly at
				// relicPosition rather than somewhere near it.
				directorPlacementRule.minDistance = 0f;
				directorPlacementRule.maxDistance = 0f;
				directorPlacementRule.spawnOnTarget = relicPosition.transform;

                DirectorCore directorCore = DirectorCore.instance;
				if (directorCore)
				{
                    // The relic is forced onto the player team, and its master's body death is
                    // what fails the event through Break.
                    relicInstance = directorCore.TrySpawnObject(new DirectorSpawnRequest(relicSpawnCard, directorPlacementRule, RoR2Application.rng)
					{
						teamIndexOverride = TeamIndex.Player
					});
                    if (relicInstance && relicInstance.GetComponent<CharacterMaster>())
                    {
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
                // The broadcast, sound and locked flag happen even when the relic did not spawn,
                // so the teleporter stays locked either way.
                Chat.SendBroadcastChat(new Chat.SimpleChatMessage
				{
					baseToken = "INTERACTIBLE_BROKENTELEPORTER_ACTIVATED"
				});
                Util.PlaySound("Play_ui_obj_nullWard_activate", gameObject);
				Networklocked = true;
				// Clearing complete with locked true keeps GetInteractability at Disabled while
				// the event runs.
				Networkcomplete = false;
			}
			else
			{
				PlasmaLog.LogWarn("ShatteredTeleporterInteraction: Begin called on client!");
			}
		}

        //Called when the relic is destroyed before the event is done
        public void Break()
		{
			// This guard means that if killing the relic in End reaches this listener after
			// complete is already true, a success is not turned into a failure.
			if (!complete)
			{
                PlasmaLog.Log("Relic Of Volatility event was failed.");
                Networklocked = true;
				Chat.PlayerDeathChatMessage playerDeathChatMessage = new Chat.PlayerDeathChatMessage();
				playerDeathChatMessage.baseToken = "INTERACTIBLE_BROKENTELEPORTER_FAILED";
				Chat.SendBroadcastChat(playerDeathChatMessage);
                // The broken flag is written after the failure message, and End reads it to skip
                // its success branch.
                Networkbroken = true;
			}
		}

        //Called when the object is destroyed
        public void OnDestroy()
        {
            // Removes the static handler so a destroyed teleporter is not called back; removing a
            // delegate that End already removed leaves the event unchanged.
            BossGroup.onBossGroupDefeatedServer -= End;
        }

        //Called when the event is finished
        public void End(BossGroup bossGroup)
		{
			// A null bossGroup passes this check, while a defeat of any other boss group returns
			// early and keeps the subscription alive.
			if (bossGroup && bossGroup.gameObject != gameObject) return;

			// Unsubscribing before the work below means End runs its success path at most once per
			// Begin.
			BossGroup.onBossGroupDefeatedServer -= End;

			//Play broken effect, turn off teleporter and move on to next state
			if (!broken)
			{
                PlasmaLog.Log("Relic Of Volatility event was completed successfully.");
                Networkcomplete = true;
				Networklocked = true;
				// The server shows the effect directly; clients show it through FixedUpdate once
				// complete arrives.
				endEffect.SetActive(true);
				Util.PlaySound("Play_UI_teleporter_event_complete", gameObject);

                CreatePickupDroplet createPickupDroplet = gameObject.GetComponent<CreatePickupDroplet>();
                if (createPickupDroplet)
                {
                    // The reward drop is optional: without a CreatePickupDroplet component the
                    // event completes with no drop.
                    createPickupDroplet.Begin(true);
                }

                if (relicInstance && relicInstance.GetComponent<CharacterMaster>())
                {
                    // If killing the relic reaches its onBodyDeath listener, Break returns at once
                    // because complete is already true; locked and broken are then cleared, though
                    // complete alone already makes the teleporter Available.
                    relicInstance.GetComponent<CharacterMaster>().TrueKill();
                    Networklocked = false;
                    Networkbroken = false;
                }
            }
		}

        //Called to handle string names
		public string GetContextString([NotNull] Interactor activator)
		{
            // After completion the prompt switches to the teleporter's end-of-stage text.
            if (complete)
			{
				return Language.GetString("TELEPORTER_END_CONTEXT");
			}
			return Language.GetString("INTERACTIBLE_BROKENTELEPORTER_CONTEXT");
		}
		public string GetDisplayName() => Language.GetString("INTERACTIBLE_BROKENTELEPORTER_NAME");

        //Called to get if the interaction icon turns green
		public Interactability GetInteractability([NotNull] Interactor activator)
		{
            // The complete check comes first, so a finished event stays usable as an exit even
            // while locked is true.
            if (complete)
            {
                return Interactability.Available;
            }
            if (locked)
            {
                return Interactability.Disabled;
            }
            // An activator without a CharacterBody or inventory falls through to Disabled; one
            // with an inventory but no relic item gets ConditionsNotMet.
            if (activator.gameObject.GetComponent<CharacterBody>() && activator.gameObject.GetComponent<CharacterBody>().inventory)
            {
                if (activator.gameObject.GetComponent<CharacterBody>().inventory.GetItemCountPermanent(VF2ContentPackProvider.relicOfVolatilityDef) >= 1)
                {
                    return Interactability.Available;
                }
                else
                {
                    return Interactability.ConditionsNotMet;
				}
			}
            return Interactability.Disabled;
		}

        //Called when interaction begins
		public void OnInteractionBegin([NotNull] Interactor activator)
		{
            // On the exit path, SceneExitController.Begin starts the stage exit, then complete
            // false with locked true leaves the teleporter Disabled, so the exit is started only
            // once.
            if (complete)
			{
                PlasmaLog.Log("ShatteredTeleporter: Complete");
                gameObject.GetComponent<SceneExitController>().Begin();
                Networkcomplete = false;
				Networklocked = true;
                Util.PlaySound("Play_ui_teleporter_activate", gameObject);
            }
			else if (locked)
			{
                PlasmaLog.Log("ShatteredTeleporter: locked");
            }
            else if (activator.gameObject.GetComponent<CharacterBody>() && activator.gameObject.GetComponent<CharacterBody>().inventory && activator.gameObject.GetComponent<CharacterBody>().inventory.GetItemCountPermanent(VF2ContentPackProvider.relicOfVolatilityDef) >= 1)
			{
                PlasmaLog.Log("ShatteredTeleporter: purchasing");
                // One relic item is consumed before Begin starts the event; the checks above
                // repeat those in GetInteractability.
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
		public bool ShouldShowOnScanner() => false;
		public bool ShouldProximityHighlight() => true;

        private void UNetVersion()
        {
        }

		public override bool OnSerialize(NetworkWriter writer, bool forceAll)
		{
			// The full form writes all three flags in declaration order with no mask, matching the
			// initialState branch of OnDeserialize.
			if (forceAll)
			{
				writer.Write(locked);
				writer.Write(complete);
				writer.Write(broken);
				return true;
			}
			bool flag = false;
			// The dirty mask is written once, before the first changed flag, and each changed flag
			// follows in bit order; for example, with locked and broken dirty, the mask 5 is
			// followed by locked and then broken.
			if ((base.syncVarDirtyBits & 1U) != 0U)
			{
				if (!flag)
				{
					writer.WritePackedUInt32(base.syncVarDirtyBits);
					flag = true;
				}
				writer.Write(locked);
			}
			if ((base.syncVarDirtyBits & 2U) != 0U)
			{
				if (!flag)
				{
					writer.WritePackedUInt32(base.syncVarDirtyBits);
					flag = true;
				}
				writer.Write(complete);
			}
			if ((base.syncVarDirtyBits & 4U) != 0U)
			{
				if (!flag)
				{
					writer.WritePackedUInt32(base.syncVarDirtyBits);
					flag = true;
				}
				writer.Write(broken);
			}
			// When nothing is dirty, the mask 0 is still written and false is returned.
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
			// Flags are read in the same bit order the writer used, and a clear bit leaves the
			// local value unchanged.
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

		/// <summary>
		/// Writes must go through these setters, because SetSyncVar stores the value and marks its
		/// dirty bit (1 locked, 2 complete, 4 broken), while a direct field write is not marked
		/// dirty and so is not sent as an update.
		/// </summary>
		public bool Networklocked
		{
			get
			{
				return locked;
			}
			[param: In]
			set
			{
				SetSyncVar<bool>(value, ref locked, 1U);
			}
		}
		public bool Networkcomplete
		{
			get
			{
				return complete;
			}
			[param: In]
			set
			{
				SetSyncVar<bool>(value, ref complete, 2U);
			}
		}

		public bool Networkbroken
		{
			get
			{
				return broken;
			}
			[param: In]
			set
			{
				SetSyncVar<bool>(value, ref broken, 4U);
			}
		}

		public override void PreStartClient()
		{
		}
	}
}

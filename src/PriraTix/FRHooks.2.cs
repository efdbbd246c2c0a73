/*
 * Installs game hooks that change how the next stage is picked, place extra interactables and
 * hazards after a stage is populated, and apply item effects for essence of tar, void stompers,
 * the sanctum wisp ward and the Sages Book seed. Awake loads five stage scene collections up front
 * so the reversed-order stage picker can read them. OnEnable subscribes the hooks and OnDisable
 * removes the same set, so enabling or disabling the component toggles them. The tar hooks share
 * the static ForgottenRelics.Main.isHealTar flag: TakeDamage raises it around its own Heal call so
 * the Heal hook lets that lifesteal through while blocking other healing on tar carriers. Further
 * handlers follow the same orig-wrapping pattern for scrap conversion, prime scrap manager
 * spawning and HUD setup.
 */
using RoR2;
using System;
using System.Linq;
using RoR2.UI;
using UnityEngine.Networking;
using RoR2.ExpansionManagement;
using UnityEngine.AddressableAssets;
using R2API;
using UnityEngine.UI;
using UnityEngine;
using MonoMod.Cil;
using Mono.Cecil.Cil;
using Mono.Cecil;
using EntityStates.GameOver;
using EntityStates.Missions.Moon2;
using UnityEngine.SceneManagement;
using RoR2.Artifacts;
using BepInEx.Configuration;
using static RoR2.Chat;

namespace PriraTix
{
    public class FRHooks : MonoBehaviour
	{
        /// <summary>
        /// Filled once by Awake and read only by the reversed-order picker; stage1 serves an
        /// upcoming stage order of 2, and stage5 is the fallback for any order the switch does not
        /// list.
        /// </summary>
        public SceneCollection stage1;
		public SceneCollection stage2;
		public SceneCollection stage3;
		public SceneCollection stage4;
		public SceneCollection stage5;

		public void Awake()
		{
			// All five loads are started before any wait so they can progress together; each
			// WaitForCompletion then blocks Awake until its collection is ready.
			var stageCollection1 = Addressables.LoadAssetAsync<SceneCollection>("f29d26a41a237d442b128887018341d3");
			var stageCollection2 = Addressables.LoadAssetAsync<SceneCollection>("d44f256f31b98be45bbaeab9a6629b22");
			var stageCollection3 = Addressables.LoadAssetAsync<SceneCollection>("b51820fb42ac86548a66eed8e8116cdc");
			var stageCollection4 = Addressables.LoadAssetAsync<SceneCollection>("9bbbffc3a699dee4a88a283b8421d6a8");
			var final_stageCollection = Addressables.LoadAssetAsync<SceneCollection>("bc7ac47b4f9fefe4581293809704fcb9");
			stage1 = stageCollection1.WaitForCompletion();
			stage2 = stageCollection2.WaitForCompletion();
			stage3 = stageCollection3.WaitForCompletion();
			stage4 = stageCollection4.WaitForCompletion();
			stage5 = final_stageCollection.WaitForCompletion();
		}

		public void OnEnable()
		{
            // Each subscription here has a matching removal in OnDisable; a hook added here
            // without its removal stays attached after the component is disabled.
            On.RoR2.GameOverController.SetRunReport += GameOverController_SetRunReport;
			On.RoR2.UI.HealthBar.ApplyBars += HealthBar_ApplyBars;
			On.RoR2.Run.PickNextStageSceneFromCurrentSceneDestinations += Run_PickNextStageSceneFromCurrentSceneDestinations;
			SceneDirector.onPostPopulateSceneServer += SceneDirector_onPostPopulateSceneServer;
			On.RoR2.HealthComponent.Heal += HealthComponent_Heal;
			On.RoR2.HealthComponent.TakeDamage += HealthComponent_TakeDamage;
			On.RoR2.CharacterModel.UpdateOverlays += CharacterModel_UpdateOverlays;
			On.RoR2.GlobalEventManager.OnHitEnemy += GlobalEventManager_OnHitEnemy;
			On.RoR2.CharacterBody.RecalculateStats += CharacterBody_RecalculateStats;
			CharacterBody.onBodyInventoryChangedGlobal += CharacterBody_onBodyInventoryChangedGlobal;
			On.RoR2.CharacterMaster.GetDeployableSameSlotLimit += CharacterMaster_GetDeployableSameSlotLimit;
			On.RoR2.GlobalEventManager.OnPlayerCharacterDeath += GlobalEventManager_OnPlayerCharacterDeath;
		}

		public void OnDisable()
		{
			On.RoR2.GameOverController.SetRunReport -= GameOverController_SetRunReport;
			On.RoR2.UI.HealthBar.ApplyBars -= HealthBar_ApplyBars;
			On.RoR2.Run.PickNextStageSceneFromCurrentSceneDestinations -= Run_PickNextStageSceneFromCurrentSceneDestinations;
			SceneDirector.onPostPopulateSceneServer -= SceneDirector_onPostPopulateSceneServer;
			On.RoR2.HealthComponent.Heal -= HealthComponent_Heal;
			On.RoR2.HealthComponent.TakeDamage -= HealthComponent_TakeDamage;
			On.RoR2.CharacterModel.UpdateOverlays -= CharacterModel_UpdateOverlays;
			On.RoR2.GlobalEventManager.OnHitEnemy -= GlobalEventManager_OnHitEnemy;
			CharacterBody.onBodyInventoryChangedGlobal -= CharacterBody_onBodyInventoryChangedGlobal;
			On.RoR2.CharacterBody.RecalculateStats -= CharacterBody_RecalculateStats;
			On.RoR2.CharacterMaster.GetDeployableSameSlotLimit -= CharacterMaster_GetDeployableSameSlotLimit;
			On.RoR2.GlobalEventManager.OnPlayerCharacterDeath -= GlobalEventManager_OnPlayerCharacterDeath;
		}

		/// <summary>
		/// Keeps one VoidStompersItemBehavior on the body in step with the effective item count: an
		/// existing component only gets its stack updated, the first stack adds and initializes
		/// one, and a count of zero zeroes and destroys it.
		/// </summary>
		private void CharacterBody_onBodyInventoryChangedGlobal(CharacterBody characterBody)
		{
			//Void Stompers PURL addition
			int itemCount = characterBody.inventory.GetItemCountEffective(VF2ContentPackProvider.voidStompersDef);
			VoidStompersItemBehavior behavior = characterBody.gameObject.GetComponent<VoidStompersItemBehavior>();
			if (itemCount > 0)
			{
				if (behavior)
				{
					behavior.stack = itemCount;
					return;
				}
				behavior = characterBody.gameObject.AddComponent<VoidStompersItemBehavior>();
				behavior.body = characterBody;
				behavior.enabled = true;
				behavior.stack = itemCount;
			}
			else if (behavior)
			{
				// Stack is zeroed first because Unity's Destroy takes effect at the end of the
				// frame, so anything reading the component in the meantime sees no stacks.
				behavior.stack = 0;
				Destroy(behavior);
			}
		}

		private void GameOverController_SetRunReport(On.RoR2.GameOverController.orig_SetRunReport orig, GameOverController self, RunReport newRunReport)
		{
            // The original runs first so self.runReport holds the new report before it is scanned.
            orig(self, newRunReport);
			if (!VF2ContentPackProvider.sagesBookDef)
			{
				return;
			}
			// Records whether any player ended the run holding the Sages Book: the run seed is
			// saved to config on the first match, otherwise the stored seed is reset to "0".
			PlasmaLog.Log("Checking for book on " + self.runReport.playerInfoCount + " players", true);
			String itemsLog = "items: ";
			foreach (RunReport.PlayerInfo playerInfo in self.runReport.playerInfos)
			{
				for (int j = 0; j < playerInfo.itemAcquisitionOrder.Length; j++)
				{
					// The item log is only written when no book is found, because a match returns
					// before the log line.
					itemsLog += ", " + ItemCatalog.GetItemDef(playerInfo.itemAcquisitionOrder[j]).nameToken + ":" + playerInfo.itemStacks[(int)playerInfo.itemAcquisitionOrder[j]];
					// The stack check indexes itemStacks by item index, so a book that appears in
					// the acquisition order but has no stacks left does not count.
					if (playerInfo.itemAcquisitionOrder[j] == VF2ContentPackProvider.sagesBookDef.itemIndex && playerInfo.itemStacks[(int)VF2ContentPackProvider.sagesBookDef.itemIndex] > 0)
					{
						PlasmaLog.Log("Saving Sages Book seed " + self.runReport.seed);
						VF2ConfigManager.sagesBookSeed.SetSerializedValue(self.runReport.seed.ToString());
						return;
					}
				}
			}
			PlasmaLog.Log(itemsLog);
			VF2ConfigManager.sagesBookSeed.SetSerializedValue("0");
			return;
		}

		private void Run_PickNextStageSceneFromCurrentSceneDestinations(On.RoR2.Run.orig_PickNextStageSceneFromCurrentSceneDestinations orig, Run self)
		{
			// Event flags pick one replacement picker, checked in this order: fully random,
			// reversed, repeating; the game's own picker runs only when none of them applies.
			if (self.GetEventFlag("VF2RandomRandomOrder"))
			{
				WeightedSelection<SceneDef> selection = new WeightedSelection<SceneDef>(8);
				// Every stage scene that has destinations and is valid for random selection gets
				// the same weight of 1, whatever its place in the normal loop.
				foreach (SceneDef stageSceneDef in SceneCatalog.allStageSceneDefs.Where(
						(SceneDef sceneDef) => sceneDef.hasAnyDestinations && sceneDef.validForRandomSelection && sceneDef.sceneType == SceneType.Stage
						))
				{
					selection.AddChoice(stageSceneDef, 1f);
				}
				self.PickNextStageScene(selection);
				return;
			}
			if (self.GetEventFlag("VF2ReversedStageOrder"))
			{
				// The pool depends on the stageOrder of the currently set nextStageScene: order 2
				// draws from stage1, 3 from stage2, 4 from stage3, 5 from stage4, and any other
				// value, including 1, draws from stage5.
				SceneCollection scenes = self.nextStageScene.stageOrder switch 
				{
					2 => stage1,
					3 => stage2,
					4 => stage3,
					5 => stage4,
					_ => stage5
				};
				WeightedSelection<SceneDef> selection = new WeightedSelection<SceneDef>(8);
				// Entry weights are copied as they are, so the collection's own relative odds
				// carry over to the pick.
				foreach (SceneCollection.SceneEntry sceneEntry in scenes._sceneEntries) 
				{
					selection.AddChoice(sceneEntry.sceneDef, sceneEntry.weight);
				}
				self.PickNextStageScene(selection);
				return;
			}
			// Applies only when the current scene is a regular stage; from any other scene type it
			// falls through to the original picker.
			if (self.GetEventFlag("VF2RepeatingStageOrder") && SceneCatalog.currentSceneDef.sceneType == SceneType.Stage)
			{
				WeightedSelection<SceneDef> selection = new WeightedSelection<SceneDef>(8);
                selection.AddChoice(SceneCatalog.currentSceneDef, 1f);
				self.PickNextStageScene(selection);
				return;
			}
			orig(self);
		}

		/// <summary>
		/// Replaces the aim parameter update for every model except one named mdlCommandoDualies,
		/// which keeps the original. When aim weight is enabled, angles are scaled by the
		/// animator's weight first, so a weight of 0.5 halves the angle before remapping.
		/// </summary>
		private void AimAnimator_UpdateAnimatorParameters(On.RoR2.AimAnimator.orig_UpdateAnimatorParameters orig, AimAnimator self, Animator animator, float pitchRangeMin, float pitchRangeMax, float yawRangeMin, float yawRangeMax)
		{
			if (self.gameObject.name != "mdlCommandoDualies")
			{
				//Override the values with our new ones.
				float aimWeight = 1f;
				if (self.enableAimWeight)
				{
					aimWeight = self.animatorComponent.GetFloat(AimAnimator.aimWeightHash);
				}
				// Pitch maps from its range onto pitchClipCycleEnd down to 0, so the minimum pitch
				// lands at the clip end; yaw maps the other way, from 0 up to yawClipCycleEnd.
				float pitchCycle = AimAnimator.Remap(self.currentLocalAngles.pitch * aimWeight, pitchRangeMin, pitchRangeMax, self.pitchClipCycleEnd, 0f);
				float yawCycle = AimAnimator.Remap(self.currentLocalAngles.yaw * aimWeight, yawRangeMin, yawRangeMax, 0f, self.yawClipCycleEnd);
				// Logs on every call, once per update for each affected model.
				PlasmaLog.Log("AimAnimator for " + self.gameObject.name + " pitch:" + pitchRangeMin + "/" + pitchCycle + "/" + pitchRangeMax + " yaw:" + yawRangeMin + "/" + yawCycle + "/" + yawRangeMax);
				animator.SetFloat(AimAnimator.aimPitchCycleHash, pitchCycle);
				animator.SetFloat(AimAnimator.aimYawCycleHash, yawCycle);
			}
			else
			{
				orig(self, animator, pitchRangeMin, pitchRangeMax, yawRangeMin, yawRangeMax);
			}
		}
		private void GlobalEventManager_OnPlayerCharacterDeath(On.RoR2.GlobalEventManager.orig_OnPlayerCharacterDeath orig, GlobalEventManager self, DamageReport damageReport, NetworkUser victimNetworkUser)
		{
			// Without a network user the message cannot name the victim, so the original handler
			// runs unchanged.
			if (!victimNetworkUser)
			{
				orig(self, damageReport, victimNetworkUser);
				return;
			}
			CharacterBody body = damageReport.victimBody;
			// For a body holding essence of tar, one of two tar quotes replaces the default death
			// message and the original handler is skipped.
			if (body && body.inventory && body.inventory.GetItemCountEffective(VF2ContentPackProvider.essenceOfTarDef) > 0)
			{
				// A permanent hidden tar corruption item decides which of the two tokens is
				// broadcast.
				if (body.inventory.GetItemCountPermanent(VF2ContentPackProvider.tarCorruptionHiddenDef) > 0) //overdose death
                {
					Chat.PlayerDeathChatMessage deathMessage = new Chat.PlayerDeathChatMessage
					{
						subjectAsNetworkUser = victimNetworkUser
					};
					deathMessage.baseToken = "PLAYER_TARCORRUPTION_QUOTE";
					SendBroadcastChat(deathMessage);
				}
				else //normal tar scream
                {
					Chat.PlayerDeathChatMessage deathMessage = new Chat.PlayerDeathChatMessage
					{
						subjectAsNetworkUser = victimNetworkUser
					};
					deathMessage.baseToken = "PLAYER_TARDEATH_QUOTE";
					SendBroadcastChat(deathMessage);
                }
			}
			else
            {
				orig(self, damageReport, victimNetworkUser);
				return;
			}
		}
		private void HealthBar_ApplyBars(On.RoR2.UI.HealthBar.orig_ApplyBars orig, HealthBar self)
		{
			// Colors are written into barInfoCollection before orig runs, so the original draw of
			// a tar carrier's bars uses these dark red tones.
			if (self.source && self.source.body && self.source.body.inventory && self.source.body.inventory.GetItemCountEffective(VF2ContentPackProvider.essenceOfTarDef) > 0)
            {
				self.barInfoCollection.instantHealthbarInfo.color = new Color32(90, 0, 0, 255);
				self.barInfoCollection.trailingOverHealthbarInfo.color = new Color32(30, 2, 0, 255);
				self.barInfoCollection.trailingUnderHealthbarInfo.color = new Color32(30, 2, 0, 255);
				self.barInfoCollection.ospBarInfo.color = new Color32(152, 0, 51, 139);
			}
			orig(self);
		}

		public float HealthComponent_Heal(On.RoR2.HealthComponent.orig_Heal orig, HealthComponent self, float amount, ProcChainMask procChainMask, bool nonRegen)
		{
			// Tar carriers receive zero healing from every source except while isHealTar is true,
			// which TakeDamage sets around its own lifesteal. The original is still called with 0
			// rather than skipped, so the returned value still comes from it.
			if (self.body && self.body.inventory && self.body.inventory.GetItemCountEffective(VF2ContentPackProvider.essenceOfTarDef) > 0 && !ForgottenRelics.Main.isHealTar)
			{
				return orig(self, 0f, procChainMask, nonRegen);
			}
			return orig(self, amount, procChainMask, nonRegen);
		}

		public void GlobalEventManager_OnHitEnemy(On.RoR2.GlobalEventManager.orig_OnHitEnemy orig, GlobalEventManager self, DamageInfo damageInfo, GameObject victim)
		{
			// Hits on a target with the sanctum wisp ward buff have their proc coefficient cut to
			// a quarter before on-hit effects run, e.g. 1.0 becomes 0.25; hits with a coefficient
			// of 0 are left alone.
			if (damageInfo.procCoefficient > 0f && victim && victim.GetComponent<CharacterBody>() && victim.GetComponent<CharacterBody>().HasBuff(VF2ContentPackProvider.sanctumWispWard)) 
			{
				// The change is made on the shared DamageInfo, so anything reading it after this
				// hook sees the reduced value.
				damageInfo.procCoefficient *= 0.25f;
			}
			orig(self, damageInfo, victim);
		}

		public void CharacterModel_UpdateOverlays(On.RoR2.CharacterModel.orig_UpdateOverlays orig, CharacterModel self)
		{
			// The original rebuilds the overlays first; the tar overlay is then added or removed
			// to match whether the body holds essence of tar.
			orig(self);
			bool hasTar = self.body && self.body.inventory && self.body.inventory.GetItemCountEffective(VF2ContentPackProvider.essenceOfTarDef) > 0;
			// Only the active prefix of the array is searched, so stale entries past
			// activeOverlayCount are ignored.
			int index = Array.IndexOf<Material>(self.currentOverlays, VF2ContentPackProvider.essenceOfTarOverlay, 0, self.activeOverlayCount);
			// The material is appended only when it is absent and a slot is free; once maxOverlays
			// are in use it is skipped.
			if (hasTar && index < 0 && self.activeOverlayCount < CharacterModel.maxOverlays)
			{
				self.currentOverlays[self.activeOverlayCount] = VF2ContentPackProvider.essenceOfTarOverlay;
				self.activeOverlayCount++;
				self.materialsDirty = true;
				return;
			}
			if (!hasTar && index >= 0)
			{
				// Removal shifts later overlays down one slot to keep the active prefix
				// contiguous, then clears the freed last slot; materialsDirty makes the model
				// reapply its materials.
				for (int i = index; i < self.activeOverlayCount - 1; i++)
				{
					self.currentOverlays[i] = self.currentOverlays[i + 1];
				}
				self.activeOverlayCount--;
				self.currentOverlays[self.activeOverlayCount] = null;
				self.materialsDirty = true;
			}
		}

		public void HealthComponent_TakeDamage(On.RoR2.HealthComponent.orig_TakeDamage orig, HealthComponent self, DamageInfo damageInfo)
		{
			// Health is captured before the original so the damage actually dealt can be measured
			// after it.
			float health = self.health;
			orig(self, damageInfo);
			// When the attacker holds essence of tar, the victim gets ClayGoo for 3 seconds times
			// proc coefficient, and the attacker heals a tenth of the health lost, also scaled:
			// 200 health lost at coefficient 1 heals 20, at 0.5 heals 10.
			if (damageInfo.attacker && damageInfo.attacker.GetComponent<CharacterBody>() && damageInfo.attacker.GetComponent<CharacterBody>().inventory && damageInfo.attacker.GetComponent<CharacterBody>().inventory.GetItemCountEffective(VF2ContentPackProvider.essenceOfTarDef) > 0)
			{
				self.body.AddTimedBuff(RoR2Content.Buffs.ClayGoo, 3f * damageInfo.procCoefficient);
				// The flag is raised only around this Heal call so the Heal hook lets the
				// lifesteal through, and lowered right after so other heals stay blocked.
				ForgottenRelics.Main.isHealTar = true;
				damageInfo.attacker.GetComponent<CharacterBody>().healthComponent.Heal((health - self.health) / 10f * damageInfo.procCoefficient, damageInfo.procChainMask, false);
				ForgottenRelics.Main.isHealTar = false;
			}
		}

		public void SceneDirector_onPostPopulateSceneServer(SceneDirector self)
		{
			// Runs after a stage is populated, only on scenes with a teleporter spawn card. It may
			// place the shattered teleporter and loose relic pair, may place the Sages Shrine,
			// then spends a random share of the scene's interactable credits on hazards unless
			// hazards are disabled.
			if (!self.teleporterSpawnCard)
			{
				return;
			}
			if (VF2ContentPackProvider.iscShatteredTeleporter && VF2ContentPackProvider.iscLooseRelic && !VF2ConfigManager.disableForgottenHaven.Value)
			{
				//Prevent forgotten haven from steamrolling the next stage... need Stage2 for the vanilla drifting void..
				if (Run.instance.stageClearCount > 0 && Run.instance.stageRng.RangeInt(0, 100) < 12 && !VF2ConfigManager.disableForgottenHaven.Value)
				{
					PlasmaLog.Log("Placing ForgottenHaven entry prefabs...");
					// The two spawns are made separately, so either one can fail to find a spot
					// while the other succeeds.
					DirectorCore.instance.TrySpawnObject(new DirectorSpawnRequest(VF2ContentPackProvider.iscShatteredTeleporter, new DirectorPlacementRule
					{
						placementMode = DirectorPlacementRule.PlacementMode.Random
					}, self.rng));
					DirectorCore.instance.TrySpawnObject(new DirectorSpawnRequest(VF2ContentPackProvider.iscLooseRelic, new DirectorPlacementRule
					{
						placementMode = DirectorPlacementRule.PlacementMode.Random
					}, self.rng));
				}
			}
			else
			{
				Debug.LogWarning("[VF2Plugin]: iscShatteredTeleporter or iscLooseRelic do not exist!");
			}

			//Sages Shrine Fix!
			if (VF2ContentPackProvider.iscSagesShrine)
			{
				// A 5 in 100 chance, only once more than one stage has been cleared.
				if (Run.instance.stageClearCount > 1 && Run.instance.stageRng.RangeInt(0, 100) < 5)
                {
					// The shrine is placed only while the stored Sages Book seed is 0, so a seed
					// saved by the run-report hook keeps it out.
					if (VF2ConfigManager.sagesBookSeed.Value == 0 && !VF2ConfigManager.disableSagesShrine.Value)
					{
						PlasmaLog.Log("Placing Sages Shrine");
						GameObject sagesShrine = DirectorCore.instance.TrySpawnObject(new DirectorSpawnRequest(VF2ContentPackProvider.iscSagesShrine, new DirectorPlacementRule
						{
							placementMode = DirectorPlacementRule.PlacementMode.Random
						}, self.rng));
						if (sagesShrine)
                        {
							PurchaseInteraction purchaseInteraction = sagesShrine.GetComponent<PurchaseInteraction>();
							// Money costs are rescaled with the run's difficulty; other cost types
							// keep their base cost.
							if (purchaseInteraction && purchaseInteraction.costType == CostTypeIndex.Money)
								purchaseInteraction.Networkcost = Run.instance.GetDifficultyScaledCost(purchaseInteraction.cost);
						}

					}
                    else
                    {
						PlasmaLog.Log("Not placing Sages Shrine, as it is already active");
					}
				}
			}
			else
			{
				Debug.LogWarning("[VF2Plugin]: iscSagesShrine does not exist!");
			}

			// This setting is checked only after the relic and shrine steps, so it does not affect
			// them.
			if (VF2ConfigManager.disableHazards.Value)
			{
				return;
			}
			if (VF2ContentPackProvider.dccsHazards)
			{
				if (ClassicStageInfo.instance)
				{
					// A temporary copy of the hazard selection is made and destroyed once its
					// weighted card list exists, so only the copy is used to build the list.
					DirectorCardCategorySelection cardCategorySelection = ScriptableObject.CreateInstance<DirectorCardCategorySelection>();
					cardCategorySelection.CopyFrom(VF2ContentPackProvider.dccsHazards);
					WeightedSelection<DirectorCard> weightedSelection = cardCategorySelection.GenerateDirectorCardWeightedSelection();
					Destroy(cardCategorySelection);
					// Credits are drawn below the scene's interactable credits; e.g. 200 scene
					// credits gives 0 to 199, and a draw of 0 places nothing.
					int credits = self.rng.RangeInt(0, ClassicStageInfo.instance.sceneDirectorInteractibleCredits);
					PlasmaLog.Log("Attempting to place hazards with " + credits + " credits.");
					int attempts = 0;
					// The loop stops when credits run out, when no card fits the remaining
					// credits, or after 100 cards, which bounds it even when costs are zero.
					while (credits > 0 && attempts++ < 100)
					{
						DirectorCard directorCard = self.SelectCard(weightedSelection, credits);
						if (directorCard == null)
						{
							break;
						}
						if (!directorCard.IsAvailable())
						{
							// An unavailable card still takes at least 1 credit, so drawing it
							// again and again still moves the loop toward its end.
							credits -= Mathf.Max(directorCard.cost, 1);
						}
						else
						{
							// Credits are spent before placement, then up to 10 random placements
							// are tried; if all fail, the credits stay spent.
							credits -= directorCard.cost;
							for (int i = 0; i < 10; i++)
							{
								DirectorPlacementRule directorPlacementRule = new DirectorPlacementRule
								{
									placementMode = DirectorPlacementRule.PlacementMode.Random
								};
								if (DirectorCore.instance.TrySpawnObject(new DirectorSpawnRequest(directorCard.spawnCard, directorPlacementRule, self.rng)))
								{
									break;
								}
							}
						}
					}
					return;
				}
				Debug.LogWarning("[VF2Plugin]: Cannot place hazards as no ClassicStageInfo exists!");
				return;
			}
			Debug.LogWarning("[VF2Plugin]: dccsHazards does not exist!");
			return;
		}

		public void Inventory_GiveItem_ItemIndex_int(On.RoR2.Inventory.orig_GiveItem_ItemIndex_int orig, Inventory self, ItemIndex itemIndex, int count)
		{
			//Multiplayer checks
			if (NetworkServer.active && PlayerCharacterMasterController.instances.Count > 1)
			{
				//Upgrade Item
				int primeCoinValue = 0;
				if (itemIndex == RoR2Content.Items.ScrapWhite.itemIndex)
				{
					//Convert from base tier
					if (RoR2Application.rng.RangeInt(0, 10) < 1)
                    {
						primeCoinValue = 1;
					}
				}
				else if (itemIndex == RoR2Content.Items.ScrapGreen.itemIndex)
				{
					//Convert to tier 2
					if (RoR2Application.rng.RangeInt(0, 10) < 1)
					{
						primeCoinValue = 3;
					}
				}
				else if (itemIndex == RoR2Content.Items.ScrapRed.itemIndex)
				{
					//Convert to tier 3
					if (RoR2Application.rng.RangeInt(0, 10) < 1)
					{
						primeCoinValue = 10;
					}
				}
				else if (itemIndex == RoR2Content.Items.ScrapYellow.itemIndex)
				{
					if (RoR2Application.rng.RangeInt(0, 10) < 1)
					{
						primeCoinValue = 5;
					}
				}

				//Give upgrade if exists
				if (primeCoinValue > 0 && self.GetComponent<CharacterMaster>() && self.GetComponent<CharacterMaster>().GetBody() && PlayerCharacterMasterController.instances.Count > 1)
				{
					CharacterMaster characterMaster = self.GetComponent<CharacterMaster>();
					NetworkUser user = Util.LookUpBodyNetworkUser(characterMaster.GetBody());
					if (user)
					{
						if (characterMaster)
						{
							// The pickup message always shows the tier 1 prime scrap pickup,
							// whatever the tier of the scrap converted.
							GenericPickupController.SendPickupMessage(characterMaster, new UniquePickup(VF2ContentPackProvider.primeScrapDefT1.pickupIndex));
						}
						// Coins are keyed by network user id and scaled by count, e.g. 3 green
						// scrap converting at value 3 adds 9.
						PrimeScrapManager.instance.AddIDCoinCount(user.id.value, primeCoinValue * count);
					}
				}
				else
				{
					orig(self, itemIndex, count);
				}
			}
			else
				orig(self, itemIndex, count);
		}

		public void PickupDropletController_CreatePickupDroplet(On.RoR2.PickupDropletController.orig_CreatePickupDroplet_PickupIndex_Vector3_Vector3 orig, PickupIndex pickupIndex, Vector3 position, Vector3 velocity)
		{
			//Convert items
			ItemIndex myItem = PickupCatalog.GetPickupDef(pickupIndex).itemIndex;

			if (myItem == RoR2Content.Items.ScrapWhite.itemIndex)
			{
				//Convert from base tier
				if (RoR2Application.rng.RangeInt(0, 10) < 1)
				{
					pickupIndex = VF2ContentPackProvider.primeScrapDefT1.pickupIndex;
				}
			}
			else if (myItem == RoR2Content.Items.ScrapGreen.itemIndex)
			{
				//Convert to tier 2
				if (RoR2Application.rng.RangeInt(0, 10) < 1)
				{
					pickupIndex = VF2ContentPackProvider.primeScrapDefT2.pickupIndex;
				}
			}
			else if (myItem == RoR2Content.Items.ScrapRed.itemIndex)
			{
				//Convert to tier 3
				if (RoR2Application.rng.RangeInt(0, 10) < 1)
				{
					pickupIndex = VF2ContentPackProvider.primeScrapDefT3.pickupIndex;
				}
			}
			else if (myItem == RoR2Content.Items.ScrapYellow.itemIndex)
			{
				if (RoR2Application.rng.RangeInt(0, 10) < 1)
				{
					pickupIndex = VF2ContentPackProvider.primeScrapDefBoss.pickupIndex;
				}
			}
			orig(pickupIndex, position, velocity);
		}

		public void Run_Awake(On.RoR2.Run.orig_Awake orig, Run self)
		{
			// Only the server instantiates the prime scrap manager under the run's transform and
			// spawns it on the network, before the run's own Awake.
			if (NetworkServer.active)
			{
				NetworkServer.Spawn(Instantiate(VF2ContentPackProvider.primeScrapManager, self.transform));
			}
			orig(self);
		}

		public void CameraRigController_Start(On.RoR2.CameraRigController.orig_Start orig, CameraRigController self)
		{
			orig(self);
			// The prime scrap UI is attached beside the money text only when this rig builds a HUD
			// with a money text parent and the UI asset exists.
			if (self.createHud && self.hud && self.hud.moneyText && self.hud.moneyText.gameObject.transform.parent && VF2ContentPackProvider.uiPrimeScrap)
			{
				PrimeScrapUI primeScrapUI = self.hud.moneyText.gameObject.transform.parent.gameObject.AddComponent<PrimeScrapUI>();
				primeScrapUI.cameraRigController = self;
			}
		}

		//Brass Monolith 4x instance support with PURL
		public int CharacterMaster_GetDeployableSameSlotLimit(On.RoR2.CharacterMaster.orig_GetDeployableSameSlotLimit orig, CharacterMaster self, DeployableSlot slot)
		{
			// Slot 1219 is capped at 4 deployables; every other slot keeps the game's own limit.
			if (slot == (DeployableSlot)1219)
			{
				return 4;
			}
			return orig(self, slot);
		}

		public void CharacterBody_RecalculateStats(On.RoR2.CharacterBody.orig_RecalculateStats orig, CharacterBody self)
		{
			// On the server, a permanent temp-stun item moves the body's first state machine to
			// BTMinionDelayedSpawn at Death priority, then removes two of that item before the
			// original recalculates stats.
			if (NetworkServer.active && !VF2ConfigManager.disableBrassMonolith.Value && self.inventory && self.inventory.GetItemCountPermanent(VF2ContentPackProvider.itemTempStun.itemIndex) > 0)
			{
				self.GetComponent<NetworkStateMachine>().stateMachines[0].SetInterruptState(new BTEntityStates.BellTower.BTMinionDelayedSpawn(), EntityStates.InterruptPriority.Death);
				self.inventory.RemoveItemPermanent(VF2ContentPackProvider.itemTempStun.itemIndex, 2);
			}
			orig(self);
		}
	}
}

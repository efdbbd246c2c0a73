/*
 * Installs game hooks while the component is enabled and layers gameplay changes over the base
 * game. The changes are item-driven behaviour for Void Stompers and the Essence of Tar (bar
 * colours, overlay, death quotes, healing from damage dealt, blocked healing), prime scrap in
 * place of ordinary scrap, stage orders chosen by run event flags, a deployable cap, a Brass
 * Monolith state switch and a proc cut under a ward buff. After a stage is populated on the
 * server, it also places extra interactables and hazards. Awake loads the five stage collections
 * read by the reversed stage order; OnEnable attaches the handlers and OnDisable detaches the same
 * set. The TakeDamage and Heal hooks cooperate through the static ForgottenRelics.Main.isHealTar
 * flag, and the run report and scene population hooks share the saved Sages Book seed in
 * VF2ConfigManager.
 */
using BepInEx;
using BTEntityStates.BellTower;
using EntityStates;
using RoR2;
using RoR2.Items;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using static RoR2.Inventory;

namespace PriraTix
{
    /// <summary>
    /// Its own state is only the five stage collections; the rest of what it reads lives in the
    /// content pack provider, the config manager and the hooked game objects.
    /// </summary>
    public class FRHooks : MonoBehaviour
    {
        /// <summary>
        /// Stage pools by stage number, filled once in Awake and read only by the reversed stage
        /// order branch, which mirrors each stage order onto one of them.
        /// </summary>
        public SceneCollection stage1;
        public SceneCollection stage2;
        public SceneCollection stage3;
        public SceneCollection stage4;
        public SceneCollection stage5;

        /// <summary>
        /// WaitForCompletion blocks until each addressable collection is loaded, so the fields are
        /// set before any stage pick can read them.
        /// </summary>
        public void Awake()
        {
            stage1 = Addressables.LoadAssetAsync<SceneCollection>("f29d26a41a237d442b128887018341d3").WaitForCompletion();
            stage2 = Addressables.LoadAssetAsync<SceneCollection>("d44f256f31b98be45bbaeab9a6629b22").WaitForCompletion();
            stage3 = Addressables.LoadAssetAsync<SceneCollection>("b51820fb42ac86548a66eed8e8116cdc").WaitForCompletion();
            stage4 = Addressables.LoadAssetAsync<SceneCollection>("9bbbffc3a699dee4a88a283b8421d6a8").WaitForCompletion();
            stage5 = Addressables.LoadAssetAsync<SceneCollection>("bc7ac47b4f9fefe4581293809704fcb9").WaitForCompletion();
        }
        /// <summary>
        /// Each On.* subscription installs a detour whose handler receives the original method as
        /// orig; a handler that skips orig replaces the game's behaviour instead of adding to it.
        /// </summary>
        public void OnEnable()
        {
            On.RoR2.GameOverController.SetRunReport += GameOverController_SetRunReport;
            On.RoR2.UI.HealthBar.ApplyBars += HealthBar_ApplyBars;
            On.RoR2.Run.PickNextStageSceneFromCurrentSceneDestinations += Run_PickNextStageSceneFromCurrentSceneDestinations;
            SceneDirector.onPostPopulateSceneServer += SceneDirector_onPostPopulateSceneServer;
            On.RoR2.HealthComponent.Heal += HealthComponent_Heal;
            On.RoR2.HealthComponent.TakeDamage += HealthComponent_TakeDamage;
            On.RoR2.CharacterModel.UpdateOverlays += CharacterModel_UpdateOverlays;
            On.RoR2.GlobalEventManager.OnHitEnemy += GlobalEventManager_OnHitEnemy;
            On.RoR2.CharacterBody.RecalculateStats += CharacterBody_RecalculateStats;
            On.RoR2.CharacterMaster.GetDeployableSameSlotLimit += CharacterMaster_GetDeployableSameSlotLimit;
            On.RoR2.GlobalEventManager.OnPlayerCharacterDeath += GlobalEventManager_OnPlayerCharacterDeath;
            CharacterBody.onBodyInventoryChangedGlobal += CharacterBody_onBodyInventoryChangedGlobal;
            On.RoR2.CameraRigController.Start += CameraRigController_Start;
            On.RoR2.Inventory.GiveItem_ItemIndex_int += Inventory_GiveItem_ItemIndex_int;
            On.RoR2.PickupDropletController.CreatePickupDroplet_PickupIndex_Vector3_Vector3 += PickupDropletController_CreatePickupDroplet;
            On.RoR2.AimAnimator.UpdateAnimatorParameters += AimAnimator_UpdateAnimatorParameters;
        }
        /// <summary>
        /// Detaches the same sixteen handlers attached in OnEnable, removing every hook this class
        /// added.
        /// </summary>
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
            On.RoR2.CameraRigController.Start -= CameraRigController_Start;
            On.RoR2.Inventory.GiveItem_ItemIndex_int -= Inventory_GiveItem_ItemIndex_int;
            On.RoR2.PickupDropletController.CreatePickupDroplet_PickupIndex_Vector3_Vector3 -= PickupDropletController_CreatePickupDroplet;
            On.RoR2.AimAnimator.UpdateAnimatorParameters -= AimAnimator_UpdateAnimatorParameters;
        }

        /// <summary>
        /// Keeps a VoidStompersItemBehavior on each body in step with its effective Void Stompers
        /// count: added and bound to the body on the first copy, its stack refreshed on every
        /// change, removed when the count reaches zero.
        /// </summary>
        private void CharacterBody_onBodyInventoryChangedGlobal(CharacterBody characterBody)
        {
            int stack = characterBody.inventory.GetItemCountEffective(VF2ContentPackProvider.voidStompersDef);
            // Typed as BaseItemBodyBehavior so body and stack can be set the same way on a new or
            // an existing component.
            BaseItemBodyBehavior behavior = characterBody.gameObject.GetComponent<VoidStompersItemBehavior>();
            if (stack > 0)
            {
                if (!behavior)
                {
                    behavior = characterBody.gameObject.AddComponent<VoidStompersItemBehavior>();
                    behavior.body = characterBody;
                    behavior.enabled = true;
                }
                behavior.stack = stack;
            }
            else
            {
                if (behavior)
                {
                    // Destroy only takes effect at the end of the frame, so the stack is zeroed
                    // first to make the component act as empty until it is gone.
                    behavior.stack = 0;
                    GameObject.Destroy(behavior);
                }
            }
        }

        /// <summary>
        /// Saves the run's seed to the config when any player in the final report holds the Sages
        /// Book and writes 0 otherwise; the scene population hook reads 0 as no active book and
        /// only then may place a Sages Shrine.
        /// </summary>
        private void GameOverController_SetRunReport(On.RoR2.GameOverController.orig_SetRunReport orig, GameOverController self, RunReport newRunReport)
        {
            // orig runs first because the report is read back from self.runReport rather than from
            // the argument.
            orig(self, newRunReport);
            // Without the Sages Book item loaded, the saved seed is left as it was.
            if (!VF2ContentPackProvider.sagesBookDef)
            {
                return;
            }

            PlasmaLog.Log("Checking for book on " + self.runReport.playerInfoCount.ToString() + " players", true);
            string itemsGained = "items: ";
            foreach (RunReport.PlayerInfo player in self.runReport.playerInfos)
            {
                for (int i = 0; i < player.itemAcquisitionOrder.Length; i++)
                {

                    // itemStacks is indexed by item index, so each entry pairs an acquired item's
                    // name token with its stack count for the log line.
                    itemsGained += ", " + ItemCatalog.GetItemDef(player.itemAcquisitionOrder[i]).nameToken + ":" + player.itemStacks[(int)player.itemAcquisitionOrder[i]];
                    // The first holder found ends the scan: the seed is saved and the item list is
                    // not logged. Example: with two players where only the second holds one book,
                    // the first player's items are appended, then the seed is saved on reaching
                    // the book in the second player's order.
                    if (player.itemAcquisitionOrder[i] == VF2ContentPackProvider.sagesBookDef.itemIndex && player.itemStacks[(int)VF2ContentPackProvider.sagesBookDef.itemIndex] > 0)
                    {
                        PlasmaLog.Log("Saving Sages Book seed " + self.runReport.seed);
                        VF2ConfigManager.sagesBookSeed.SetSerializedValue(self.runReport.seed.ToString());
                        return;
                    }
                }
            }
            PlasmaLog.Log(itemsGained);

            // Reached only when no player holds the book, clearing any seed saved by an earlier
            // run.
            VF2ConfigManager.sagesBookSeed.SetSerializedValue(0.ToString());
        }



        //Used to change the stage order based on the run's event flags
        private void Run_PickNextStageSceneFromCurrentSceneDestinations(On.RoR2.Run.orig_PickNextStageSceneFromCurrentSceneDestinations orig, Run self)
        {
            // The flags are tested in a fixed order, so random beats reversed and reversed beats
            // repeating when several are set; with none set, or repeating set outside a Stage
            // scene, the game's own pick runs.
            if (self.GetEventFlag("VF2RandomRandomOrder"))
            {
                var selection = new WeightedSelection<SceneDef>(8);
                // Every stage scene with destinations, allowed in random selection and of type
                // Stage, gets the same weight, so the next stage is drawn uniformly from all of
                // them whatever the current stage number.
                foreach (var sceneDef in SceneCatalog.allStageSceneDefs.Where((SceneDef sceneDef) => sceneDef.hasAnyDestinations && sceneDef.validForRandomSelection && sceneDef.sceneType == SceneType.Stage))
                {
                    selection.AddChoice(sceneDef, 1f); //Weights all as equal as its a random
                }
                self.PickNextStageScene(selection);
            }
            else if (self.GetEventFlag("VF2ReversedStageOrder"))
            {
                SceneCollection scenes;
                // Reversed order maps the current stage's stageOrder onto the mirrored pool. Order
                // 2 draws from stage1 and order 5 from stage4; order 1 or any value outside 2 to 5
                // draws from stage5.
                switch (SceneCatalog.currentSceneDef.stageOrder)
                {
                    case 2: scenes = stage1; break;
                    case 3: scenes = stage2; break;
                    case 4: scenes = stage3; break;
                    case 5: scenes = stage4; break;
                    default: scenes = stage5; break;
                }
                var selection = new WeightedSelection<SceneDef>(8);
                // Each entry keeps its own weight, preserving the relative odds the collection
                // defines.
                var sceneEntries = scenes._sceneEntries;
                for (int i = 0; i < sceneEntries.Length; i++)
                {
                    SceneCollection.SceneEntry sceneEntry = sceneEntries[i];
                    selection.AddChoice(sceneEntry.sceneDef, sceneEntry.weight);
                }
                self.PickNextStageScene(selection);
            }
            else if (self.GetEventFlag("VF2RepeatingStageOrder") && SceneCatalog.currentSceneDef.sceneType == SceneType.Stage)
            {
                var selection = new WeightedSelection<SceneDef>(8);
                // With one choice of weight 1 the pick can only return the current scene, so the
                // run repeats the same stage.
                selection.AddChoice(SceneCatalog.currentSceneDef, 1f); //Weights as just the current scene in the run
                self.PickNextStageScene(selection);
            }
            else
            {
                orig(self);
            }
        }

        /// <summary>
        /// For every animator object except the one named mdlCommandoDualies, orig is replaced by a
        /// local computation of the aim cycle parameters; that one object keeps the game's method.
        /// </summary>
        private void AimAnimator_UpdateAnimatorParameters(On.RoR2.AimAnimator.orig_UpdateAnimatorParameters orig, AimAnimator self, Animator animator, float pitchRangeMin, float pitchRangeMax, float yawRangeMin, float yawRangeMax)
        {
            if (self.gameObject.name != "mdlCommandoDualies")
            {
                // Aim weight defaults to 1, leaving the angles unscaled; when enabled, the
                // animator's aim weight float scales both angles, so a weight of 0.5 halves them
                // before remapping.
                float aimWeight = 1f;
                if (self.enableAimWeight)
                {
                    aimWeight = self.animatorComponent.GetFloat(AimAnimator.aimWeightHash);
                }
                // Pitch is remapped with pitchClipCycleEnd and 0 as its output bounds, the reverse
                // of yaw's 0 and yawClipCycleEnd.
                float pitchCycle = AimAnimator.Remap(self.currentLocalAngles.pitch * aimWeight, pitchRangeMin, pitchRangeMax, self.pitchClipCycleEnd, 0f);
                float yawCycle = AimAnimator.Remap(self.currentLocalAngles.yaw * aimWeight, yawRangeMin, yawRangeMax, 0f, self.yawClipCycleEnd);
                PlasmaLog.Log("AimAnimator for " + self.gameObject.name + " pitch:" + pitchRangeMin.ToString() + "/" + pitchCycle.ToString() + "/" + pitchRangeMax.ToString() + " yaw:" + yawRangeMin.ToString() + "/" + yawCycle.ToString() + "/" + yawRangeMax.ToString());
                animator.SetFloat(AimAnimator.aimPitchCycleHash, pitchCycle);
                animator.SetFloat(AimAnimator.aimYawCycleHash, yawCycle);
            }
            else
            {
                orig(self, animator, pitchRangeMin, pitchRangeMax, yawRangeMin, yawRangeMax);
            }
        }

        
        /// <summary>
        /// For a player holding the Essence of Tar, the game's death message is replaced by one of
        /// two quote tokens, picked by whether the hidden tar corruption item is held permanently;
        /// orig is skipped in that branch, so the default message is not sent.
        /// </summary>
        private void GlobalEventManager_OnPlayerCharacterDeath(On.RoR2.GlobalEventManager.orig_OnPlayerCharacterDeath orig, GlobalEventManager self, DamageReport damageReport, NetworkUser victimNetworkUser)
        {
            // Deaths with no network user go straight to the game's handling.
            if (!victimNetworkUser)
            {
                orig(self, damageReport, victimNetworkUser);
                return;
            }
            CharacterBody victimBody = damageReport.victimBody;
            if (victimBody && victimBody.inventory && victimBody.inventory.GetItemCountEffective(VF2ContentPackProvider.essenceOfTarDef) > 0)
            {
                // The permanent count is checked here, not the effective count used for the
                // essence itself.
                if (victimBody.inventory.GetItemCountPermanent(VF2ContentPackProvider.tarCorruptionHiddenDef) > 0)
                {
                    Chat.PlayerDeathChatMessage deathMessage = new Chat.PlayerDeathChatMessage();
                    deathMessage.subjectAsNetworkUser = victimNetworkUser;
                    deathMessage.baseToken = "PLAYER_TARCORRUPTION_QUOTE";
                    Chat.SendBroadcastChat(deathMessage);
                }
                else
                {
                    Chat.PlayerDeathChatMessage deathMessage = new Chat.PlayerDeathChatMessage();
                    deathMessage.subjectAsNetworkUser = victimNetworkUser;
                    deathMessage.baseToken = "PLAYER_TARDEATH_QUOTE";
                    Chat.SendBroadcastChat(deathMessage);
                }
            }
            else
            {
                orig(self, damageReport, victimNetworkUser);
            }
        }

        private void HealthBar_ApplyBars(On.RoR2.UI.HealthBar.orig_ApplyBars orig, RoR2.UI.HealthBar self)
        {
            // The colours are written into the bar info before orig, which then draws the bars
            // with them; the ospBarInfo colour has alpha 139 of 255, so that bar is partly
            // transparent.
            if (self.source && self.source.body && self.source.body.inventory && self.source.body.inventory.GetItemCountEffective(VF2ContentPackProvider.essenceOfTarDef) > 0)
            {
                self.barInfoCollection.instantHealthbarInfo.color = new Color32(90, 0, 0, 255);
                self.barInfoCollection.trailingOverHealthbarInfo.color = new Color32(30, 2, 0, 255);
                self.barInfoCollection.trailingUnderHealthbarInfo.color = new Color32(30, 2, 0, 255);
                self.barInfoCollection.ospBarInfo.color = new Color32(152, 0, 51, 139);
            }

                orig(self);
        }

        //Hook To give PrimeScrap instead of the base scrap
        public void Inventory_GiveItem_ItemIndex_int(On.RoR2.Inventory.orig_GiveItem_ItemIndex_int orig, Inventory self, ItemIndex itemIndex, int count)
        {
            // Only the server with more than one player takes this path; clients and single-player
            // runs get the item through orig unchanged.
            if (NetworkServer.active && PlayerCharacterMasterController.instances.Count > 1)
            {
                // Coins per scrap on a successful roll: white 1, green 3, red 10, yellow 5; 0
                // means no roll succeeded or the item is not scrap.
                int LocalPrimeCoinValue = 0;
                if (itemIndex == RoR2Content.Items.ScrapWhite.itemIndex)
                {
                    // RangeInt's upper bound is exclusive, so the roll yields 0 to 9 and passes
                    // one time in ten.
                    if (RoR2Application.rng.RangeInt(0, 10) < 1)
                        LocalPrimeCoinValue = 1;
                }
                else if (itemIndex == RoR2Content.Items.ScrapGreen.itemIndex)
                {
                    if (RoR2Application.rng.RangeInt(0, 10) < 1)
                        LocalPrimeCoinValue = 3;
                }
                else if (itemIndex == RoR2Content.Items.ScrapRed.itemIndex)
                {
                    if (RoR2Application.rng.RangeInt(0, 10) < 1)
                        LocalPrimeCoinValue = 10;
                }
                else if (itemIndex == RoR2Content.Items.ScrapYellow.itemIndex)
                {
                    if (RoR2Application.rng.RangeInt(0, 10) < 1)
                        LocalPrimeCoinValue = 5;
                }

                // On success the scrap is not given: a pickup message for the tier-one prime scrap
                // is shown and value times count coins are credited. Example: two green scrap with
                // a successful roll credit 3 × 2 = 6 coins.
                if (LocalPrimeCoinValue > 0
                    && self.GetComponent<CharacterMaster>()
                    && self.GetComponent<CharacterMaster>().GetBody()
                    && PlayerCharacterMasterController.instances.Count > 1)
                {
                    CharacterMaster charMaster = self.GetComponent<CharacterMaster>();
                    NetworkUser networkUser = Util.LookUpBodyNetworkUser(charMaster.GetBody());
                    if (networkUser)
                    {
                        if (charMaster)
                        {
                            GenericPickupController.SendPickupMessage(charMaster, new UniquePickup(VF2ContentPackProvider.primeScrapDefT1.pickupIndex));
                        }
                        // Coins are recorded under the network user's id value.
                        PrimeScrapManager.instance.AddIDCoinCount(networkUser.id.value, LocalPrimeCoinValue * count);
                    }
                }
                else
                {
                    // A failed roll, a non-scrap item or a master without a body goes through
                    // orig, and the item is given as usual.
                    orig(self, itemIndex, count);
                }
            }
            else
            {

                orig(self, itemIndex, count);
            }
        }

        /// <summary>
        /// Each scrap droplet has its own one-in-ten chance to become the prime scrap of its tier
        /// (white to T1, green to T2, red to T3, yellow to Boss); there is no server or
        /// player-count check here.
        /// </summary>
        public void PickupDropletController_CreatePickupDroplet(On.RoR2.PickupDropletController.orig_CreatePickupDroplet_PickupIndex_Vector3_Vector3 orig, PickupIndex pickupIndex, Vector3 position, Vector3 velocity)
        {
            // A droplet of no pickup (PickupIndex.none) has no def and passes through unchanged.
            ItemIndex index = PickupCatalog.GetPickupDef(pickupIndex)?.itemIndex ?? ItemIndex.None;
            // Non-item pickups give ItemIndex.None, which matches no scrap and leaves the pickup
            // unchanged.
            if (index == RoR2Content.Items.ScrapWhite.itemIndex)
            {
                if (RoR2Application.rng.RangeInt(0, 10) < 1)
                    pickupIndex = VF2ContentPackProvider.primeScrapDefT1.pickupIndex;
            }
            else if (index == RoR2Content.Items.ScrapGreen.itemIndex)
            {
                if (RoR2Application.rng.RangeInt(0, 10) < 1)
                    pickupIndex = VF2ContentPackProvider.primeScrapDefT2.pickupIndex;
            }
            else if (index == RoR2Content.Items.ScrapRed.itemIndex)
            {
                if (RoR2Application.rng.RangeInt(0, 10) < 1)
                    pickupIndex = VF2ContentPackProvider.primeScrapDefT3.pickupIndex;
            }
            else if (index == RoR2Content.Items.ScrapYellow.itemIndex)
            {
                if (RoR2Application.rng.RangeInt(0, 10) < 1)
                    pickupIndex = VF2ContentPackProvider.primeScrapDefBoss.pickupIndex;
            }
            // The possibly swapped pickup is created at the original position and velocity.
            orig(pickupIndex, position, velocity);


        }

        //Hook to spawn PrimeScrapManager in the game itself, which manages and syncs PrimeScrap data
        public static void Run_Awake(On.RoR2.Run.orig_Awake orig, Run self)
        {
            // Before orig, a networked PrimeScrapManager is spawned as a child of the run on the
            // server only, and clients receive it through network spawning. Being static, this
            // handler needs no FRHooks instance, and OnEnable does not attach it.
            if (NetworkServer.active)
            {
                NetworkServer.Spawn(UnityEngine.Object.Instantiate<GameObject>(VF2ContentPackProvider.primeScrapManager, self.transform));
            }
            orig(self);
        }


        public void CameraRigController_Start(On.RoR2.CameraRigController.orig_Start orig, CameraRigController self)
        {
            orig(self);

            // orig has run, so the HUD exists; the PrimeScrapUI joins the money counter's parent
            // object and only when the prime scrap UI asset is loaded and the rig creates a HUD.
            if (self.createHud && self.hud && self.hud.moneyText && self.hud.moneyText.gameObject.transform.parent && VF2ContentPackProvider.uiPrimeScrap)
            {
                self.hud.moneyText.gameObject.transform.parent.gameObject.AddComponent<PrimeScrapUI>().cameraRigController = self;
            }

        }

        public int CharacterMaster_GetDeployableSameSlotLimit(On.RoR2.CharacterMaster.orig_GetDeployableSameSlotLimit orig, CharacterMaster self, DeployableSlot slot)
        {
            // The deployable slot with numeric value 1219 is capped at 4 regardless of the
            // master's items; other slots keep the game's limit.
            if ((int)slot == 1219)
                return 4;
            return orig(self, slot);
        }

        //Hook to put the body into the BTMinionDelayedSpawn entitystate, since that controls its buff
        public void CharacterBody_RecalculateStats(On.RoR2.CharacterBody.orig_RecalculateStats orig, CharacterBody self)
        {
            // Server-only; with the Brass Monolith enabled and the temporary stun item held
            // permanently, the first networked state machine is forced into BTMinionDelayedSpawn
            // at Death priority and two copies of the item are removed. The removal comes before
            // orig, so orig computes stats from the reduced inventory.
            if (NetworkServer.active && !VF2ConfigManager.disableBrassMonolith.Value && self.inventory && self.inventory.GetItemCountPermanent(VF2ContentPackProvider.itemTempStun.itemIndex) > 0)
            {
                self.GetComponent<NetworkStateMachine>().stateMachines[0].SetInterruptState(new BTMinionDelayedSpawn(), InterruptPriority.Death);
                self.inventory.RemoveItemPermanent(VF2ContentPackProvider.itemTempStun.itemIndex, 2);
            }
            orig(self);
        }

        public void GlobalEventManager_OnHitEnemy(On.RoR2.GlobalEventManager.orig_OnHitEnemy orig, GlobalEventManager self, DamageInfo damageInfo, GameObject victim)
        {
            // When the victim has the sanctumWispWard buff, the proc coefficient drops to a
            // quarter before orig, e.g. 1.0 becomes 0.25; the same DamageInfo object is changed,
            // so later readers of this hit see the reduced value. Zero-proc hits are left alone.
            if (damageInfo.procCoefficient > 0.0f && victim && victim.GetComponent<CharacterBody>() && victim.GetComponent<CharacterBody>().HasBuff(VF2ContentPackProvider.sanctumWispWard))
            {
                damageInfo.procCoefficient *= 0.25f;
            }
            orig(self, damageInfo, victim);
        }

        //Hook to add the overlay to create the essenceOfTarOverlay
        public void CharacterModel_UpdateOverlays(On.RoR2.CharacterModel.orig_UpdateOverlays orig, CharacterModel self)
        {
            // orig rebuilds the overlay list first; the tar overlay is then searched for, added or
            // removed within the first activeOverlayCount slots.
            orig(self);
            bool hasTar = self.body && self.body.inventory && self.body.inventory.GetItemCountEffective(VF2ContentPackProvider.essenceOfTarDef) > 0;
            int index = Array.IndexOf(self.currentOverlays, VF2ContentPackProvider.essenceOfTarOverlay, 0, self.activeOverlayCount);
            // Added at the end only when absent and below CharacterModel.maxOverlays; with a full
            // list the overlay is left out for this update.
            if (hasTar && index < 0 && self.activeOverlayCount < CharacterModel.maxOverlays)
            {
                self.currentOverlays[self.activeOverlayCount] = VF2ContentPackProvider.essenceOfTarOverlay;
                ++self.activeOverlayCount;
                self.materialsDirty = true;
            }
            else if (!hasTar && index >= 0)
            {
                // Removal shifts later overlays left and clears the freed last slot. Example: [A,
                // Tar, B] with count 3 becomes [A, B, null] with count 2; materialsDirty makes the
                // model rebuild its materials.
                for (int i = index; i < self.activeOverlayCount - 1; ++i)
                    self.currentOverlays[i] = self.currentOverlays[i + 1];
                --self.activeOverlayCount;
                self.currentOverlays[self.activeOverlayCount] = null;
                self.materialsDirty = true;
            }
        }

        //Hook to fix conflicts with essenceOfTar
        public void HealthComponent_TakeDamage(On.RoR2.HealthComponent.orig_TakeDamage orig, HealthComponent self, DamageInfo damageInfo)
        {
            // Health is taken before orig so the health actually lost can be measured after it.
            float health = self.health;
            orig(self, damageInfo);
            // When the attacker holds the Essence of Tar, the victim gets ClayGoo for 3 seconds
            // times the proc coefficient and the attacker heals a tenth of the health lost times
            // the proc coefficient. Example: health 500 to 400 at proc 1 gives 3 seconds of
            // ClayGoo and a 10 point heal.
            if (damageInfo.attacker && damageInfo.attacker.GetComponent<CharacterBody>() && damageInfo.attacker.GetComponent<CharacterBody>().inventory && damageInfo.attacker.GetComponent<CharacterBody>().inventory.GetItemCountEffective(VF2ContentPackProvider.essenceOfTarDef) > 0)
            {
                self.body.AddTimedBuff(RoR2Content.Buffs.ClayGoo, 3f * damageInfo.procCoefficient);
                // isHealTar is set only around this Heal call so the Heal hook lets this heal
                // through while blocking the attacker's other healing.
                ForgottenRelics.Main.isHealTar = true;
                damageInfo.attacker.GetComponent<CharacterBody>().healthComponent.Heal((health - self.health) / 10f * damageInfo.procCoefficient, damageInfo.procChainMask, false);
                ForgottenRelics.Main.isHealTar = false;
            }
        }

        //Hook to fix conflicts with essenceOfTar
        public float HealthComponent_Heal(On.RoR2.HealthComponent.orig_Heal orig, HealthComponent self, float amount, ProcChainMask procChainMask, bool nonRegen)
        {
            // For a body holding the Essence of Tar, each heal reaches orig with an amount of 0
            // unless isHealTar is set; orig still runs. The ternary binds last, so the whole chain
            // of checks picks which call runs.
            return self.body && self.body.inventory && (self.body.inventory.GetItemCountEffective(VF2ContentPackProvider.essenceOfTarDef) > 0 && !ForgottenRelics.Main.isHealTar) ? orig(self, 0.0f, procChainMask, nonRegen) : orig(self, amount, procChainMask, nonRegen);
        }

        /// <summary>
        /// Runs on the server after the scene director populates a stage: it may add the Forgotten
        /// Haven entry objects and a Sages Shrine, then spends a random share of the stage's
        /// interactable credits on hazards.
        /// </summary>
        public void SceneDirector_onPostPopulateSceneServer(SceneDirector self)
        {
            // Without a teleporter spawn card nothing below runs, hazards included.
            if (!self.teleporterSpawnCard)
            {//Simulacrum doesn't want these added
                return;
            }
            if (VF2ContentPackProvider.iscShatteredTeleporter && VF2ContentPackProvider.iscLooseRelic && !VF2ConfigManager.disableForgottenHaven.Value)
            {
                // Needs at least one cleared stage and a stageRng roll below 12 out of 0 to 99, a
                // 12% chance; the roll is only drawn once the first check passes.
                if (Run.instance.stageClearCount > 0 && Run.instance.stageRng.RangeInt(0, 100) < 12 && !VF2ConfigManager.disableForgottenHaven.Value)
                {
                    PlasmaLog.Log("Placing ForgottenHaven entry prefabs...");

                    // Both objects use random placement and the scene director's rng; each spawn
                    // can fail on its own, leaving one without the other.
                    DirectorCore.instance.TrySpawnObject(new DirectorSpawnRequest(VF2ContentPackProvider.iscShatteredTeleporter, new DirectorPlacementRule()
                    {
                        placementMode = DirectorPlacementRule.PlacementMode.Random
                    }, self.rng));

                    DirectorCore.instance.TrySpawnObject(new DirectorSpawnRequest(VF2ContentPackProvider.iscLooseRelic, new DirectorPlacementRule()
                    {
                        placementMode = DirectorPlacementRule.PlacementMode.Random
                    }, self.rng));
                }
            }
            else
            {
                UnityEngine.Debug.LogWarning("[VF2Plugin]: iscShatteredTeleporter or iscLooseRelic do not exist!");
            }

            if (VF2ContentPackProvider.iscSagesShrine)
            {
                // Needs two cleared stages and a roll below 5 out of 0 to 99, a 5% chance.
                if (Run.instance.stageClearCount > 1 && Run.instance.stageRng.RangeInt(0, 100) < 5) //This shifts any seed placement
                {
                    // A saved seed of 0, written by the run report hook when no player ended the
                    // last reported run holding the book, allows the shrine.
                    if (VF2ConfigManager.sagesBookSeed.Value == 0 && !VF2ConfigManager.disableSagesShrine.Value)
                    {
                        PlasmaLog.Log("Placing Sages Shrine");
                        GameObject sagesShrine = DirectorCore.instance.TrySpawnObject(new DirectorSpawnRequest(VF2ContentPackProvider.iscSagesShrine, new DirectorPlacementRule()
                        {
                            placementMode = DirectorPlacementRule.PlacementMode.Random
                        }, self.rng));
                        if (sagesShrine)
                        {
                            PurchaseInteraction purchaseInteraction = sagesShrine.GetComponent<PurchaseInteraction>();
                            // Only money costs are rescaled; Networkcost carries the
                            // difficulty-scaled price to clients.
                            if (purchaseInteraction && purchaseInteraction.costType == CostTypeIndex.Money)//set the cost to the difficulty scaled stage cost
                            {
                                purchaseInteraction.Networkcost = Run.instance.GetDifficultyScaledCost(purchaseInteraction.cost);
                            }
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
                UnityEngine.Debug.LogWarning("[VF2Plugin]: iscSagesShrine does not exist!");
            }

            if (VF2ConfigManager.disableHazards.Value)
            {
                return;
            }

            if (VF2ContentPackProvider.dccsHazards)
            {
                if (ClassicStageInfo.instance)
                {
                    // The category selection is copied into a temporary instance, turned into a
                    // weighted card selection and destroyed, leaving the shared asset unchanged.
                    DirectorCardCategorySelection source = UnityEngine.ScriptableObject.CreateInstance<DirectorCardCategorySelection>();
                    source.CopyFrom(VF2ContentPackProvider.dccsHazards);
                    WeightedSelection<DirectorCard> cards = source.GenerateDirectorCardWeightedSelection();
                    UnityEngine.Object.Destroy(source);
                    // The budget runs from 0 to one less than the stage's interactable credits, so
                    // a stage can get no hazards at all.
                    int credits = self.rng.RangeInt(0, ClassicStageInfo.instance.sceneDirectorInteractibleCredits);
                    PlasmaLog.Log("Attempting to place hazards with " + credits.ToString() + " credits.");
                    int attempts = 0;
                    // At most 100 cards are drawn; SelectCard returning null means nothing fits
                    // the remaining credits and ends the loop.
                    while (credits > 0 && attempts++ < 100)
                    {
                        DirectorCard choice = self.SelectCard(cards, credits);
                        if (choice == null)
                        {
                            break;
                        }
                        if (!choice.IsAvailable())
                        {
                            // An unavailable card still costs at least 1 credit, so the budget
                            // keeps shrinking toward the end of the loop.
                            credits -= Mathf.Max(choice.cost, 1);
                            continue;
                        }
                        // Credits are spent before placement, so a card whose tries all fail is
                        // still paid for. Example: 50 credits and a card costing 20 leave 30
                        // whether or not it spawns.
                        credits -= choice.cost;
                        // Up to ten random placements are tried per card, stopping at the first
                        // success.
                        for (int i = 0; i < 10; i++)
                        {
                            DirectorPlacementRule placementRule = new DirectorPlacementRule()
                            {
                                placementMode = DirectorPlacementRule.PlacementMode.Random
                            };
                            if (DirectorCore.instance.TrySpawnObject(new DirectorSpawnRequest(choice.spawnCard, placementRule, self.rng)))
                            {
                                break;
                            }
                        }
                    }
                }
                else
                {
                    UnityEngine.Debug.LogWarning("[VF2Plugin]: Cannot place hazards as no ClassicStageInfo exists!");
                }
            }
            else
            {
                UnityEngine.Debug.LogWarning("[VF2Plugin]: dccsHazards does not exist!");
            }
        }
    }
}

/*
 * Installs game hooks while a component is enabled and removes the same set when it is disabled.
 * Most of them act on characters whose inventory holds essenceOfTarDef: their health bar turns
 * dark red, their model gets a goo overlay, their death message changes, their hits apply ClayGoo,
 * and they can only heal through the lifesteal path. TakeDamage and Heal share the static
 * VF2Plugin.isHealTar flag, which lets that one heal through. Other handlers swap scrap for prime
 * scrap, place relic props on a stage, and cap a deployable slot. An entity state fires a
 * self-damaging explosion, and a worm body subclass swaps in its own effect prefabs.
 */
using BepInEx;
using BepInEx.Configuration;
using EntityStates;
using EntityStates.Scrapper;
using Facepunch;
using On;
using RoR2;
using RoR2.Audio;
using RoR2.Navigation;
using RoR2.UI;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.Rendering;
using EntityStates.VagrantMonster;
using EntityStates.VagrantMonster.Weapon;
using BTEntityStates.BellTower;
using RoR2.CharacterAI;

namespace BribeVel
{
	public class VF2Hooks : MonoBehaviour
	{
		/// <summary>
		/// Each subscription here is paired with a removal in OnDisable. Adding a handler is
		/// additive, so enabling again without disabling first would run every handler twice.
		/// </summary>
		public void OnEnable()
		{
			On.RoR2.UI.HealthBar.UpdateBarInfos += HealthBar_UpdateBarInfos;
			SceneDirector.onPostPopulateSceneServer += SceneDirector_onPostPopulateSceneServer;
			On.RoR2.HealthComponent.Heal += HealthComponent_Heal;
			On.RoR2.HealthComponent.TakeDamage += HealthComponent_TakeDamage;
			On.RoR2.CharacterModel.UpdateOverlays += CharacterModel_UpdateOverlays;
			On.RoR2.GlobalEventManager.OnHitEnemy += GlobalEventManager_OnHitEnemy;
			On.RoR2.CharacterBody.RecalculateStats += CharacterBody_RecalculateStats;
			On.RoR2.CharacterMaster.GetDeployableSameSlotLimit += CharacterMaster_GetDeployableSameSlotLimit;
			On.RoR2.GlobalEventManager.OnPlayerCharacterDeath += GlobalEventManager_OnPlayerCharacterDeath;
			On.RoR2.UI.MainMenu.MainMenuController.Start += MainMenuController_Start;
		}

		/// <summary>
		/// Must remove exactly the method groups added in OnEnable, or the removed hooks would keep
		/// running after the component is disabled.
		/// </summary>
		public void OnDisable()
		{
			On.RoR2.UI.HealthBar.UpdateBarInfos -= HealthBar_UpdateBarInfos;
			SceneDirector.onPostPopulateSceneServer -= SceneDirector_onPostPopulateSceneServer;
			On.RoR2.HealthComponent.Heal -= HealthComponent_Heal;
			On.RoR2.HealthComponent.TakeDamage -= HealthComponent_TakeDamage;
			On.RoR2.CharacterModel.UpdateOverlays -= CharacterModel_UpdateOverlays;
			On.RoR2.GlobalEventManager.OnHitEnemy -= GlobalEventManager_OnHitEnemy;
			On.RoR2.CharacterBody.RecalculateStats -= CharacterBody_RecalculateStats;
			On.RoR2.CharacterMaster.GetDeployableSameSlotLimit -= CharacterMaster_GetDeployableSameSlotLimit;
			On.RoR2.GlobalEventManager.OnPlayerCharacterDeath -= GlobalEventManager_OnPlayerCharacterDeath;
			On.RoR2.UI.MainMenu.MainMenuController.Start -= MainMenuController_Start;
		}

		/// <summary>
		/// Every model except the one named here skips the original and sets the aim parameters
		/// here. The current angles are scaled by the animator's aim weight when that is enabled,
		/// then remapped into clip cycles. Yaw maps yawRangeMin to 0 and yawRangeMax to
		/// yawClipCycleEnd. Pitch is reversed: pitchRangeMin maps to pitchClipCycleEnd and
		/// pitchRangeMax to 0. Each call also writes a log line.
		/// </summary>
		private void AimAnimator_UpdateAnimatorParameters(On.RoR2.AimAnimator.orig_UpdateAnimatorParameters orig, AimAnimator self, Animator animator, float pitchRangeMin, float pitchRangeMax, float yawRangeMin, float yawRangeMax)
		{
			if (self.gameObject.name != "mdlCommandoDualies")
			{
				float aimWeight = 1f;
				if (self.enableAimWeight)
				{
					aimWeight = self.animatorComponent.GetFloat(AimAnimator.aimWeightHash);
				}
				float pitchCycle = AimAnimator.Remap(self.currentLocalAngles.pitch * aimWeight, pitchRangeMin, pitchRangeMax, self.pitchClipCycleEnd, 0f);
				float yawCycle = AimAnimator.Remap(self.currentLocalAngles.yaw * aimWeight, yawRangeMin, yawRangeMax, 0f, self.yawClipCycleEnd);
				PlasmaLog.Log("AimAnimator for " + self.gameObject.name + " pitch:" + pitchRangeMin + "/" + pitchCycle + "/" + pitchRangeMax + " yaw:" + yawRangeMin + "/" + yawCycle + "/" + yawRangeMax, false);
				animator.SetFloat(AimAnimator.aimPitchCycleHash, pitchCycle);
				animator.SetFloat(AimAnimator.aimYawCycleHash, yawCycle);
			}
			else
			{
				orig.Invoke(self, animator, pitchRangeMin, pitchRangeMax, yawRangeMin, yawRangeMax);
			}
		}

		/// <summary>
		/// Victims without a network user keep the game's handling. For essenceOfTarDef carriers,
		/// orig is never invoked, so one tar chat broadcast replaces the normal death handling. The
		/// hidden corruption item picks the corruption quote over the plain tar quote.
		/// </summary>
		private void GlobalEventManager_OnPlayerCharacterDeath(On.RoR2.GlobalEventManager.orig_OnPlayerCharacterDeath orig, GlobalEventManager self, DamageReport damageReport, NetworkUser victimNetworkUser)
		{
			if (!victimNetworkUser)
			{
				orig.Invoke(self, damageReport, victimNetworkUser);
				return;
			}
			CharacterBody victimBody = damageReport.victimBody;
			if (victimBody && victimBody.inventory && victimBody.inventory.GetItemCount(VF2ContentPackProvider.essenceOfTarDef) > 0)
			{
				if (victimBody.inventory.GetItemCount(VF2ContentPackProvider.tarCorruptionHiddenDef) > 0)
				{
					Chat.PlayerDeathChatMessage tarCorruptionMessage = new Chat.PlayerDeathChatMessage();
					tarCorruptionMessage.subjectAsNetworkUser = victimNetworkUser;
					tarCorruptionMessage.baseToken = "PLAYER_TARCORRUPTION_QUOTE";
					Chat.SendBroadcastChat(tarCorruptionMessage);
					return;
				}
				Chat.PlayerDeathChatMessage tarDeathMessage = new Chat.PlayerDeathChatMessage();
				tarDeathMessage.subjectAsNetworkUser = victimNetworkUser;
				tarDeathMessage.baseToken = "PLAYER_TARDEATH_QUOTE";
				Chat.SendBroadcastChat(tarDeathMessage);
				return;
			}
			orig(self, damageReport, victimNetworkUser);
		}

		public void HealthBar_UpdateBarInfos(On.RoR2.UI.HealthBar.orig_UpdateBarInfos orig, HealthBar self)
		{
			// The original runs first, so the colours set below overwrite whatever it chose for
			// this bar.
			orig(self);
			if (self.source && self.source.body && self.source.body.inventory)
			{
				if (self.source.body.inventory.GetItemCount(VF2ContentPackProvider.essenceOfTarDef) > 0)
				{
					self.barInfoCollection.instantHealthbarInfo.color = new Color32(35, 5, 5, 255);
					self.barInfoCollection.trailingUnderHealthbarInfo.color = new Color32(70, 10, 10, 255);
					self.barInfoCollection.ospBarInfo.color = new Color32(255, 255, 255, 255);
				}
			}
		}

		/// <summary>
		/// The relic is kept in a static field so that returning to the menu does not stack copies.
		/// A destroyed instance tests as false, so a fresh one is placed.
		/// </summary>
		public void MainMenuController_Start(On.RoR2.UI.MainMenu.MainMenuController.orig_Start orig, RoR2.UI.MainMenu.MainMenuController self)
		{
			orig.Invoke(self);
			if (!VF2Plugin.mainMenuRelicInstance && VF2ContentPackProvider.iscLooseRelic && VF2ContentPackProvider.iscLooseRelic.prefab)
			{
				VF2Plugin.mainMenuRelicInstance = Instantiate(VF2ContentPackProvider.iscLooseRelic.prefab, new Vector3(5.2712f, -7.1436f, 74.463f), Quaternion.identity);
				VF2Plugin.mainMenuRelicInstance.transform.localScale = new Vector3(2.645209f, 2.645209f, 2.645209f);
				// GetChild(1) needs the prefab to have at least two children.
				Transform child = VF2Plugin.mainMenuRelicInstance.transform.GetChild(1);
				if (child)
				{
					// Three random turns about different axes give the child a random orientation
					// on each menu load.
					child.Rotate(Vector3.up, RoR2Application.rng.RangeFloat(0f, 360f));
					child.Rotate(Vector3.forward, RoR2Application.rng.RangeFloat(0f, 360f));
					child.Rotate(Vector3.left, RoR2Application.rng.RangeFloat(0f, 360f));
				}
			}
		}

		/// <summary>
		/// Applies only on the server with more than one player. Otherwise the item is granted
		/// normally.
		/// </summary>
		public void Inventory_GiveItem_ItemIndex_int(On.RoR2.Inventory.orig_GiveItem_ItemIndex_int orig, Inventory self, ItemIndex itemIndex, int count)
		{
			if (!NetworkServer.active || PlayerCharacterMasterController.instances.Count <= 1)
			{
				orig.Invoke(self, itemIndex, count);
				return;
			}
			int amount = 0;
			if (itemIndex == RoR2Content.Items.ScrapWhite.itemIndex)
			{
				// RangeInt's upper bound is exclusive, so only 0 of the ten values 0–9 passes: a
				// 1-in-10 chance. White gives 1, green 3, red 10 and yellow 5. For example, two
				// green scrap on a hit credit 6 coins.
				if (RoR2Application.rng.RangeInt(0, 10) < 1)
				{
					amount = 1;
				}
			}
			else if (itemIndex == RoR2Content.Items.ScrapGreen.itemIndex)
			{
				if (RoR2Application.rng.RangeInt(0, 10) < 1)
				{
					amount = 3;
				}
			}
			else if (itemIndex == RoR2Content.Items.ScrapRed.itemIndex)
			{
				if (RoR2Application.rng.RangeInt(0, 10) < 1)
				{
					amount = 10;
				}
			}
			else if (itemIndex == RoR2Content.Items.ScrapYellow.itemIndex)
			{
				if (RoR2Application.rng.RangeInt(0, 10) < 1)
				{
					amount = 5;
				}
			}
			// A failed roll, a non-scrap item, or a master without a body falls through to the
			// normal grant.
			if (amount > 0 && self.GetComponent<CharacterMaster>() && self.GetComponent<CharacterMaster>().GetBody() && PlayerCharacterMasterController.instances.Count > 1)
			{
				CharacterMaster master = self.GetComponent<CharacterMaster>();
				NetworkUser networkUser = Util.LookUpBodyNetworkUser(master.GetBody());
				if (networkUser)
				{
					if (master)
					{
						// The pickup message always shows the tier-one prime scrap, whatever tier
						// was rolled.
						GenericPickupController.SendPickupMessage(master, VF2ContentPackProvider.primeScrapDefT1.pickupIndex);
					}
					// On a successful roll the item itself is not granted; coins are credited by
					// network user id: the tier amount for each item given.
					PrimeScrapManager.instance.AddIDCoinCount(networkUser.id.value, amount * count);
				}
			}
			else
			{
				orig.Invoke(self, itemIndex, count);
			}
		}

		/// <summary>
		/// Before the droplet is created, each scrap tier has the same 1-in-10 chance to become the
		/// prime scrap of the matching tier. Every other pickup passes through unchanged.
		/// </summary>
		public void PickupDropletController_CreatePickupDroplet(On.RoR2.PickupDropletController.orig_CreatePickupDroplet_PickupIndex_Vector3_Vector3 orig, PickupIndex pickupIndex, Vector3 position, Vector3 velocity)
		{
			ItemIndex itemIndex = PickupCatalog.GetPickupDef(pickupIndex).itemIndex;
			if (itemIndex == RoR2Content.Items.ScrapWhite.itemIndex)
			{
				if (RoR2Application.rng.RangeInt(0, 10) < 1)
				{
					pickupIndex = VF2ContentPackProvider.primeScrapDefT1.pickupIndex;
				}
			}
			else if (itemIndex == RoR2Content.Items.ScrapGreen.itemIndex)
			{
				if (RoR2Application.rng.RangeInt(0, 10) < 1)
				{
					pickupIndex = VF2ContentPackProvider.primeScrapDefT2.pickupIndex;
				}
			}
			else if (itemIndex == RoR2Content.Items.ScrapRed.itemIndex)
			{
				if (RoR2Application.rng.RangeInt(0, 10) < 1)
				{
					pickupIndex = VF2ContentPackProvider.primeScrapDefT3.pickupIndex;
				}
			}
			else if (itemIndex == RoR2Content.Items.ScrapYellow.itemIndex)
			{
				if (RoR2Application.rng.RangeInt(0, 10) < 1)
				{
					pickupIndex = VF2ContentPackProvider.primeScrapDefBoss.pickupIndex;
				}
			}
			orig.Invoke(pickupIndex, position, velocity);
		}

		/// <summary>
		/// On the server, the prime scrap manager is created as a child of the run and spawned to
		/// clients before the run's own Awake runs.
		/// </summary>
		public void Run_Awake(On.RoR2.Run.orig_Awake orig, Run self)
		{
			if (NetworkServer.active)
			{
				NetworkServer.Spawn(UnityEngine.Object.Instantiate(VF2ContentPackProvider.primeScrapManager, self.transform));
			}
			orig.Invoke(self);
		}

		public void CameraRigController_Start(On.RoR2.CameraRigController.orig_Start orig, CameraRigController self)
		{
			orig.Invoke(self);
			// The UI is attached only when this rig built a HUD with a money counter that has a
			// parent, and the prime scrap UI asset is loaded. It is added beside the money counter
			// and handed this rig.
			if (self.createHud && self.hud)
			{
				if (self.hud.moneyText && self.hud.moneyText.gameObject.transform.parent)
				{
					if (VF2ContentPackProvider.uiPrimeScrap)
					{
						self.hud.moneyText.gameObject.transform.parent.gameObject.AddComponent<PrimeScrapUI>().cameraRigController = self;
					}
				}
			}
		}

		/// <summary>
		/// For the slot whose numeric value is 1219, the limit is fixed at 4 and the original is
		/// bypassed. All other slots keep the game's limit.
		/// </summary>
		public int CharacterMaster_GetDeployableSameSlotLimit(On.RoR2.CharacterMaster.orig_GetDeployableSameSlotLimit orig, CharacterMaster self, DeployableSlot slot)
		{
			if (slot == (DeployableSlot)1219)
			{
				return 4;
			}
			return orig(self, slot);
		}

		public void CharacterBody_RecalculateStats(On.RoR2.CharacterBody.orig_RecalculateStats orig, CharacterBody self)
		{
			// The interrupt is set on the first state machine at Vehicle priority, then two stacks
			// of itemTempStun are removed, all before the original recalculates. The body needs a
			// NetworkStateMachine with at least one machine and a main hurt box.
			if (self.inventory && self.inventory.GetItemCount(VF2ContentPackProvider.itemTempStun.itemIndex) > 0)
			{
				self.GetComponent<NetworkStateMachine>().stateMachines[0].SetInterruptState(new BTMinionDelayedSpawn(self.mainHurtBox.gameObject), InterruptPriority.Vehicle);
				self.inventory.RemoveItem(VF2ContentPackProvider.itemTempStun.itemIndex, 2);
			}
			orig.Invoke(self);
		}

		public void GlobalEventManager_OnHitEnemy(On.RoR2.GlobalEventManager.orig_OnHitEnemy orig, GlobalEventManager self, DamageInfo damageInfo, UnityEngine.GameObject victim)
		{
			// Hits on a body with the sanctumWispWard buff have their proc coefficient zeroed
			// before the original runs, so on-hit effects see zero.
			if (damageInfo.procCoefficient > 0f && victim && victim.GetComponent<CharacterBody>() && victim.GetComponent<CharacterBody>().HasBuff(VF2ContentPackProvider.sanctumWispWard))
			{
				damageInfo.procCoefficient = 0f;
			}
			orig.Invoke(self, damageInfo, victim);
		}

		public void CharacterModel_UpdateOverlays(On.RoR2.CharacterModel.orig_UpdateOverlays orig, CharacterModel self)
		{
			orig.Invoke(self);
			// The original rebuilds the overlay list first. The bounds check keeps the extra goo
			// material from writing past maxOverlays.
			if (self.activeOverlayCount < CharacterModel.maxOverlays && self.body && self.body.inventory && self.body.inventory.GetItemCount(VF2ContentPackProvider.essenceOfTarDef) > 0)
			{
				self.currentOverlays[self.activeOverlayCount] = CharacterModel.clayGooMaterial;
				self.activeOverlayCount++;
			}
		}

		public void HealthComponent_TakeDamage(On.RoR2.HealthComponent.orig_TakeDamage orig, HealthComponent self, DamageInfo damageInfo)
		{
			// Health is read before the original so the health actually lost can be measured
			// afterwards.
			float healthBeforeDamage = self.health;
			orig(self, damageInfo);
			if (damageInfo.attacker && damageInfo.attacker.GetComponent<CharacterBody>() && damageInfo.attacker.GetComponent<CharacterBody>().inventory && damageInfo.attacker.GetComponent<CharacterBody>().inventory.GetItemCount(VF2ContentPackProvider.essenceOfTarDef) > 0)
			{
				// Both the buff length and the heal scale with the proc coefficient. For example,
				// a hit taking health from 400 to 300 with coefficient 1 gives 3 s of ClayGoo and
				// heals the attacker 25. At coefficient 0.5, that becomes 1.5 s and 12.5.
				self.body.AddTimedBuff(RoR2Content.Buffs.ClayGoo, 3f * damageInfo.procCoefficient);
				// The flag tells HealthComponent_Heal to let this one heal through. It is cleared
				// right after so later heals are blocked again.
				VF2Plugin.isHealTar = true;
				damageInfo.attacker.GetComponent<CharacterBody>().healthComponent.Heal((healthBeforeDamage - self.health) / 4f * damageInfo.procCoefficient, damageInfo.procChainMask, false);
				VF2Plugin.isHealTar = false;
			}
		}

		public float HealthComponent_Heal(On.RoR2.HealthComponent.orig_Heal orig, HealthComponent self, float amount, ProcChainMask procChainMask, bool nonRegen)
		{
			// Carriers still run the original, but with an amount of 0, so ordinary healing does
			// nothing. Only heals made while isHealTar is set keep their amount.
			if (self.body && self.body.inventory && self.body.inventory.GetItemCount(VF2ContentPackProvider.essenceOfTarDef) > 0 && !VF2Plugin.isHealTar)
			{
				return orig.Invoke(self, 0f, procChainMask, nonRegen);
			}
			return orig.Invoke(self, amount, procChainMask, nonRegen);
		}

		public void SceneDirector_onPostPopulateSceneServer(SceneDirector self)
		{
			// Runs only on stages whose director has a teleporter card. From the second stage on
			// (stageClearCount above 0), RangeInt(0, 100) below 1 gives a 1-in-100 roll from the
			// run's spawn RNG. Both props are then placed at random points using the scene
			// director's RNG.
			if (self.teleporterSpawnCard)
			{
				if (VF2ContentPackProvider.iscShatteredTeleporter && VF2ContentPackProvider.iscLooseRelic)
				{
					if (Run.instance.stageClearCount > 0 && Run.instance.spawnRng.RangeInt(0, 100) < 1)
					{
						PlasmaLog.Log("Placing ForgottenHaven entry prefabs...", false);
						DirectorCore.instance.TrySpawnObject(new DirectorSpawnRequest(VF2ContentPackProvider.iscShatteredTeleporter, new DirectorPlacementRule
						{
							placementMode = DirectorPlacementRule.PlacementMode.Random
						}, self.rng));
						PlasmaLog.Log("Placed iscShatteredTeleporter.", false);
						DirectorCore.instance.TrySpawnObject(new DirectorSpawnRequest(VF2ContentPackProvider.iscLooseRelic, new DirectorPlacementRule
						{
							placementMode = DirectorPlacementRule.PlacementMode.Random
						}, self.rng));
						PlasmaLog.Log("Placed iscLooseRelic.", false);
					}
				}
				else
				{
					// Reached only on teleporter stages where either card is missing, before any
					// roll is made.
					Debug.LogWarning("[VF2Plugin]: iscShatteredTeleporter or iscLooseRelic do not exist!");
				}
			}
		}
	}

	/// <summary>
	/// An entity state that, on entering, reveals the explosion child and stops the main effect,
	/// then destroys the model child and fires one blast from the object's position.
	/// </summary>
	public class VolatilityBlast : BaseCharacterMain
	{
		public override void OnEnter()
		{
			base.OnEnter();
			ChildLocator childLocator = outer.gameObject.GetComponent<ChildLocator>();
			if (childLocator && childLocator.FindChild("ExplosionEffect"))
			{
				childLocator.FindChild("ExplosionEffect").gameObject.SetActive(true);
			}
			if (childLocator && childLocator.FindChild("MainEffect"))
			{
				// StopEmitting halts new particles but lets the ones already emitted finish.
				childLocator.FindChild("MainEffect").GetComponent<ParticleSystem>().Stop(true, ParticleSystemStopBehavior.StopEmitting);
			}
			if (childLocator && childLocator.FindChild("Model"))
			{
				GameObject.Destroy(childLocator.FindChild("Model").gameObject);
			}
			// The blast has a 15 m radius with linear falloff. AlwaysHitSelf means the firing body
			// is also damaged. Base damage is body damage times the coefficient; for example,
			// damage 12 gives 36.
			BlastAttack blastAttacker = new BlastAttack
			{
				attacker = base.characterBody.gameObject,
				inflictor = base.characterBody.gameObject,
				teamIndex = TeamComponent.GetObjectTeam(base.characterBody.gameObject),
				position = outer.gameObject.transform.position,
				procCoefficient = 3f,
				radius = 15f,
				baseForce = 200f,
				bonusForce = Vector3.zero,
				baseDamage = base.characterBody.damage * VolatilityBlast.damageCoificient,
				falloffModel = BlastAttack.FalloffModel.Linear,
				crit = Util.CheckRoll(base.characterBody.crit, base.characterBody.master),
				damageColorIndex = DamageColorIndex.Default,
				attackerFiltering = AttackerFiltering.AlwaysHitSelf
			};
			blastAttacker.Fire();


		}

		/// <summary>
		/// Static, so it is shared by every instance. Changing it affects all later blasts.
		/// </summary>
		public static float damageCoificient = 3f;

		public float exitTimer = 5f;
	}

	/// <summary>
	/// A worm body subclass whose Awake replaces the burrow and impact effect prefabs before the
	/// base Awake runs.
	/// </summary>
	public class WormBodyPositions3 : WormBodyPositions2
	{
		private void FireImpactBlastAttack(Vector3 impactPosition)
		{

			// The impact blast stuns for one second, uses sweet-spot falloff, and never hits the
			// worm itself.
			BlastAttack blastAttack = new BlastAttack
			{
				baseDamage = this.characterBody.damage * this.blastAttackDamageCoefficient,
				procCoefficient = this.blastAttackProcCoefficient,
				baseForce = this.blastAttackForce,
				bonusForce = this.blastAttackBonusVerticalForce * Vector3.up,
				crit = Util.CheckRoll(this.characterBody.crit, this.characterBody.master),
				radius = this.blastAttackRadius,
				damageType = DamageType.Stun1s,
				falloffModel = BlastAttack.FalloffModel.SweetSpot,
				attacker = base.gameObject
			};
			blastAttack.teamIndex = TeamComponent.GetObjectTeam(blastAttack.attacker);
			blastAttack.position = impactPosition;
			blastAttack.attackerFiltering = AttackerFiltering.NeverHitSelf;
			blastAttack.Fire();
			// The effect is spawned only on the server. The final true asks EffectManager to
			// transmit it to clients.
			if (NetworkServer.active)
			{
				EffectManager.SpawnEffect(this.blastAttackEffect, new EffectData
				{
					origin = impactPosition,
					scale = this.blastAttackRadius
				}, true);
			}
		}

		public void Awake()
		{
			// These must be assigned before base.Awake so that the base setup sees the replacement
			// prefabs.
			burrowEffectPrefab = VF2ContentPackProvider.coilGolemBurrow;
			blastAttackEffect = VF2ContentPackProvider.coilGolemImpactExplosion;
			base.Awake();
		}

		
	}

	public class WormBodyPositionsDriver2 : WormBodyPositionsDriver
	{
	}
}

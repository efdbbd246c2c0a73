/*
 * Networked interactable that collects a fixed number of fuel items and, once full, opens an exit
 * portal to the run's next stage. The synced counter required starts at maxRequired and drops by
 * one per item taken, whether through OnInteractionBegin, Command-artifact payment, or a death
 * hook that drains dead players' items; each path calls Begin at zero. Begin sets the local
 * activated flag, plays effects and, on the server, spawns the portal, while FixedUpdate lets
 * clients run Begin when the synced counter reaches zero. The serialization methods carry required
 * under dirty bit 1.
 */
using ForgottenRelics;
using JetBrains.Annotations;
using RoR2;
using RoR2.UI;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace PriraTix
{
	[RequireComponent(typeof(CreatePickupDroplet))]
	public class BatteryContainerInteraction : NetworkBehaviour, IInteractable, IDisplayNameProvider
	{
		/// <summary>
		/// Items still needed; the inserted count shown is |required - maxRequired|, e.g. required
		/// 3 with maxRequired 4 shows 1 of 4. Write it through Networkrequired so the change is
		/// marked for sync.
		/// </summary>
		[SyncVar]
		public int required = maxRequired;
		/// <summary>
		/// Static, so it applies to every container and to the tracker text alike.
		/// </summary>
		public static int maxRequired = 4;

		public GameObject exitEffect;
		public GameObject portalTarget;

		/// <summary>
		/// Not synced; clients set it through their own call to Begin from FixedUpdate.
		/// </summary>
		public bool activated = false;
		public GameObject chargeEffectTarget;
		public Transform batteryTarget;

		/// <summary>
		/// Created only on the server in Awake and used by PayCost to choose which green items are
		/// taken; stays null on clients.
		/// </summary>
		public Xoroshiro128Plus rng;

		public float antiSoftlockTimer = 360f;

		public StageOrderController stageOrderController;

		public void Awake()
		{
			if (NetworkServer.active)
			{
				rng = new Xoroshiro128Plus(Run.instance.treasureRng.nextUlong);
			}

			EquipmentDef equipmentDef = RoR2Content.Equipment.QuestVolatileBattery;
			GameObject pickupModel = equipmentDef.pickupModelPrefab;
			// Falls back to the Addressables reference when the equipment def has no direct
			// prefab; with neither, no battery model is shown.
			if (!pickupModel && (equipmentDef.pickupModelReference != null && equipmentDef.pickupModelReference.RuntimeKeyIsValid()))
			{
				pickupModel = Addressables.LoadAssetAsync<GameObject>(equipmentDef.pickupModelReference.RuntimeKey).WaitForCompletion();
			}			
			if (pickupModel)
			{
				// Parents the model under batteryTarget and zeroes its local offset and rotation
				// so it sits exactly at the target.
				GameObject batteryModel = UnityEngine.Object.Instantiate<GameObject>(pickupModel, this.batteryTarget, false);
				batteryModel.transform.localPosition = Vector3.zero;
				batteryModel.transform.localRotation = Quaternion.identity;
			}

			// The hook is a static event, so each container adds its own handler and OnDestroy
			// must remove it.
			On.RoR2.CharacterBody.OnDeathStart += CharacterBody_OnDeathStart;
		}

		private void CharacterBody_OnDeathStart(On.RoR2.CharacterBody.orig_OnDeathStart orig, CharacterBody self)
		{
			orig(self);

			// Acts only for player-controlled bodies whose master has no lives left; orig runs
			// first so the normal death handling is unchanged.
			if (!self.inventory || !self.master || !self.master.IsDeadAndOutOfLivesServer() || !self.isPlayerControlled)
			{
				return;
			}

			// Takes one item per pass, EquipmentMagazine first, then EquipmentMagazineVoid, then
			// LunarSun, until none are left or the container fills; e.g. two magazines and one
			// LunarSun with required 4 leave required at 1.
			while ((self.inventory.GetItemCountPermanent(RoR2Content.Items.EquipmentMagazine) > 0 || self.inventory.GetItemCountPermanent(DLC1Content.Items.EquipmentMagazineVoid) > 0 || self.inventory.GetItemCountPermanent(DLC1Content.Items.LunarSun) > 0) && !activated)
			{
				if (self.inventory.GetItemCountPermanent(RoR2Content.Items.EquipmentMagazine) > 0)
				{
					self.inventory.RemoveItemPermanent(RoR2Content.Items.EquipmentMagazine, 1);
					PurchaseInteraction.CreateItemTakenOrb(self.corePosition, gameObject, RoR2Content.Items.EquipmentMagazine.itemIndex);
				}
				else if (self.inventory.GetItemCountPermanent(DLC1Content.Items.EquipmentMagazineVoid) > 0)
				{
					self.inventory.RemoveItemPermanent(DLC1Content.Items.EquipmentMagazineVoid, 1);
					PurchaseInteraction.CreateItemTakenOrb(self.corePosition, gameObject, DLC1Content.Items.EquipmentMagazineVoid.itemIndex);
				}
				else if (self.inventory.GetItemCountPermanent(DLC1Content.Items.LunarSun) > 0)
				{
					self.inventory.RemoveItemPermanent(DLC1Content.Items.LunarSun, 1);
					PurchaseInteraction.CreateItemTakenOrb(self.corePosition, gameObject, DLC1Content.Items.LunarSun.itemIndex);
				}
				Networkrequired = required - 1;
				if (!(required > 0))
				{
					Begin();
				}
				else
				{
					Util.PlaySound("Play_env_hiddenLab_laptop_button_cycle", gameObject);
				}
			}
		}

		public void FixedUpdate ()
		{
			// activated is local, so a client learns of completion only through the synced
			// required reaching zero and runs Begin itself for animation and effects; the
			// !activated test limits it to one call.
			if (!activated && !NetworkServer.active && !(required > 0))
			{
				Begin();
			}
		}

		public string GetContextString([NotNull] Interactor activator)
		{
			// Arguments are the inserted count and maxRequired; the Command-artifact case uses its
			// own token.
			if (RoR2.RunArtifactManager.instance.IsArtifactEnabled(RoR2.RoR2Content.Artifacts.commandArtifactDef))
			{
				return Language.GetStringFormatted("INTERACTIBLE_BATTERYBANK_CONTEXTCOMMAND", Mathf.Abs(this.required - maxRequired), maxRequired.ToString());
			}
			else
			{
				return Language.GetStringFormatted("INTERACTIBLE_BATTERYBANK_CONTEXT", Mathf.Abs(this.required - maxRequired), maxRequired.ToString());
			}
		}

		public void OnDestroy()
		{
			On.RoR2.CharacterBody.OnDeathStart -= CharacterBody_OnDeathStart;
		}

		public string GetDisplayName()
		{
			if (this.activated)
			{
				return Language.GetString("INTERACTIBLE_BATTERYBANK_NAMEFULL");
			}
			else
			{
				return Language.GetString("INTERACTIBLE_BATTERYBANK_NAME");
			}
		}

		public void OnAddObjective()
		{
			// Adds this container to the static objective source list; OnDisable and Begin remove
			// it again.
			ObjectivePanelController.collectObjectiveSources += this.OnCollectObjectives;
		}

		public void OnDisable()
		{
			ObjectivePanelController.collectObjectiveSources -= this.OnCollectObjectives;
		}

		public void OnCollectObjectives(RoR2.CharacterMaster master, List<ObjectivePanelController.ObjectiveSourceDescriptor> objectiveSourcesList)
		{
			objectiveSourcesList.Add(new ObjectivePanelController.ObjectiveSourceDescriptor
			{
				master = master,
				objectiveType = typeof(BatteryObjectiveTracker),
				source = this
			});
		}

		/// <summary>
		/// Activated containers, and activators without a body or inventory, are disabled;
		/// otherwise the rules match the payment paths in OnInteractionBegin.
		/// </summary>
		public Interactability GetInteractability([NotNull] Interactor activator)
		{
			CharacterBody characterBody = activator.gameObject.GetComponent<CharacterBody>();
			if (activated)
			{
				return Interactability.Disabled;
			}
			else if(characterBody && characterBody.inventory)
			{
				if (RoR2.RunArtifactManager.instance.IsArtifactEnabled(RoR2.RoR2Content.Artifacts.commandArtifactDef))
				{
					// With the Command artifact each insertion costs two green items instead of a
					// fuel item.
					if (CostTypeCatalog.GetCostTypeDef(CostTypeIndex.GreenItem).IsAffordable(2, activator))
					{
						return Interactability.Available;
					}
					else
					{
						return Interactability.ConditionsNotMet;
					}
				}
				else
				{
					// Any one of the three fuel items, or holding QuestVolatileBattery as
					// equipment, makes it available.
					if (characterBody.inventory.GetItemCountPermanent(RoR2Content.Items.EquipmentMagazine) >= 1 || characterBody.inventory.GetItemCountPermanent(DLC1Content.Items.EquipmentMagazineVoid) >= 1 || characterBody.inventory.GetItemCountPermanent(DLC1Content.Items.LunarSun) >= 1 || characterBody.inventory.currentEquipmentIndex == RoR2Content.Equipment.QuestVolatileBattery.equipmentIndex)
					{
						return Interactability.Available;
					}
					else
					{
						return Interactability.ConditionsNotMet;
					}
				}
			}
			else
			{
				return Interactability.Disabled;
			}
		}

		public void OnInteractionBegin([NotNull] Interactor activator)
		{
			CharacterBody characterBody = activator.gameObject.GetComponent<CharacterBody>();
			if (!this.activated && characterBody && characterBody.inventory)
			{
				if (RoR2.RunArtifactManager.instance.IsArtifactEnabled(RoR2.RoR2Content.Artifacts.commandArtifactDef))
				{
					if (!CostTypeCatalog.GetCostTypeDef(CostTypeIndex.GreenItem).IsAffordable(2, activator))
					{
						return;
					}

					// PayCost picks the items using rng and returns them; an orb flies from the
					// player for each one taken.
					foreach (ItemIndex itemIndex in CostTypeCatalog.GetCostTypeDef(CostTypeIndex.GreenItem).PayCost(2, activator, base.gameObject, rng).itemsTaken)
					{
						PurchaseInteraction.CreateItemTakenOrb(characterBody.corePosition, this.gameObject, itemIndex);
					}
					Networkrequired = required - 1;
					if (!(required > 0))
					{
						Begin();
					}
					else
					{
						Util.PlaySound("Play_env_hiddenLab_laptop_button_cycle", base.gameObject);
					}
				}
				else
				{
					// QuestVolatileBattery is checked before the items and fills the container at
					// once; the equipment slot is cleared first.
					if (characterBody.inventory.currentEquipmentIndex == RoR2Content.Equipment.QuestVolatileBattery.equipmentIndex)
					{
						EquipmentLocation equipmentLocation = characterBody.inventory.activeEquipmentLocation;
						characterBody.inventory.SetEquipmentIndex(EquipmentIndex.None, ref equipmentLocation);
						// Drops one pickup per slot already filled, e.g. required 2 gives two
						// droplets and ends at 4; Begin then sets required to 0.
						while (required < maxRequired)
						{
							Networkrequired = required + 1;
							base.GetComponent<CreatePickupDroplet>().Begin(true);
						}
						Begin();
					}
					else
					{
						// One item is taken per interaction, with priority EquipmentMagazine, then
						// EquipmentMagazineVoid, then LunarSun; the two later items also cycle the
						// stage order controller, when assigned, toward the Void or Lunar progress
						// type.
						if (characterBody.inventory.GetItemCountPermanent(RoR2Content.Items.EquipmentMagazine) < 1)
						{
							if (characterBody.inventory.GetItemCountPermanent(DLC1Content.Items.EquipmentMagazineVoid) < 1)
							{
								if (characterBody.inventory.GetItemCountPermanent(DLC1Content.Items.LunarSun) < 1)
								{
									return;
								}
								else
                                {
									if (stageOrderController)
									{
										stageOrderController.Cycle((int)StageOrderController.StageProgressType.Lunar);
                                    }
									characterBody.inventory.RemoveItemPermanent(DLC1Content.Items.LunarSun, 1);
									Networkrequired = required - 1;
									if (!(required > 0))
									{
										Begin();
									}
									else
									{
										Util.PlaySound("Play_env_hiddenLab_laptop_button_cycle", base.gameObject);
									}
									PurchaseInteraction.CreateItemTakenOrb(characterBody.corePosition, this.gameObject, DLC1Content.Items.LunarSun.itemIndex);
								}
							}
							else
							{
								if (stageOrderController)
								{
									stageOrderController.Cycle((int)StageOrderController.StageProgressType.Void);
								}
								characterBody.inventory.RemoveItemPermanent(DLC1Content.Items.EquipmentMagazineVoid, 1);
								Networkrequired = required - 1;
								if (!(required > 0))
								{
									Begin();
								}
								else
								{
									Util.PlaySound("Play_env_hiddenLab_laptop_button_cycle", base.gameObject);
								}
								PurchaseInteraction.CreateItemTakenOrb(characterBody.corePosition, this.gameObject, DLC1Content.Items.EquipmentMagazineVoid.itemIndex);
							}
						}
						else
						{
							characterBody.inventory.RemoveItemPermanent(RoR2Content.Items.EquipmentMagazine, 1);
							Networkrequired = required - 1;
							if (!(required > 0))
							{
								Begin();
							}
							else
							{
								Util.PlaySound("Play_env_hiddenLab_laptop_button_cycle", base.gameObject);
							}
							PurchaseInteraction.CreateItemTakenOrb(characterBody.corePosition, this.gameObject, RoR2Content.Items.EquipmentMagazine.itemIndex);
						}
					}
				}

			}
		}

		/// <summary>
		/// Completes the container: required is forced to 0, the objective source removed and the
		/// animator's Triggered flag set.
		/// </summary>
		public void Begin()
		{
			activated = true;
			Networkrequired = 0;
			ObjectivePanelController.collectObjectiveSources -= this.OnCollectObjectives;
			this.gameObject.GetComponentInChildren<Animator>().SetBool("Triggered", true);

			// The portal is spawned only by the server and replicated with NetworkServer.Spawn;
			// useRunNextStageScene sends the exit to the run's next stage.
			if (ForgottenRelics.Main.staticPortalPrefab && NetworkServer.active)
			{
				GameObject portal = UnityEngine.Object.Instantiate<GameObject>(ForgottenRelics.Main.staticPortalPrefab, portalTarget.transform, false);
				portal.transform.SetParent(portalTarget.transform);
				portal.transform.localPosition = Vector3.zero;
				portal.transform.localRotation = Quaternion.identity;
				portal.GetComponent<SceneExitController>().useRunNextStageScene = true;
				NetworkServer.Spawn(portal);
			}
			else
			{
				Debug.LogError("[VF2Plugin]: StaticPortalPrefab does not exist!");
			}

			Util.PlaySound("Play_drone_repair", base.gameObject);
			// This sound plays on the parent object, so the container must sit under a parent.
			Util.PlaySound("Play_UI_teleporter_event_complete", base.gameObject.transform.parent.gameObject);

			exitEffect.SetActive(true);
		}

		public bool ShouldIgnoreSpherecastForInteractibility([NotNull] Interactor activator)
		{
			return false;
		}

		public bool ShouldShowOnScanner()
		{
			// Hidden from the scanner once activated.
			return !this.activated;
		}

		public bool ShouldProximityHighlight()
		{
			return true;
		}

		private void UNetVersion()
		{
		}

		/// <summary>
		/// The setter goes through SetSyncVar with dirty bit 1, which queues required for
		/// OnSerialize; assigning the field directly would skip that.
		/// </summary>
		public int Networkrequired
		{
			get
			{
				return this.required;
			}
			[param: In]
			set
			{
				base.SetSyncVar<int>(value, ref this.required, 1U);
			}
		}

		/// <summary>
		/// Full state writes only the value; a delta writes the dirty mask, then the value if bit 1
		/// is set, and returns whether anything changed.
		/// </summary>
		public override bool OnSerialize(NetworkWriter writer, bool forceAll)
		{
			if (forceAll)
			{
				writer.WritePackedUInt32((uint)this.required);
				return true;
			}
			bool flag = false;
			if ((base.syncVarDirtyBits & 1U) != 0U)
			{
				if (!flag)
				{
					writer.WritePackedUInt32(base.syncVarDirtyBits);
					flag = true;
				}
				writer.WritePackedUInt32((uint)this.required);
			}
			if (!flag)
			{
				writer.WritePackedUInt32(base.syncVarDirtyBits);
			}
			return flag;
		}

		/// <summary>
		/// Must read in the order OnSerialize writes: the bare value for initial state, otherwise
		/// the mask and then the value if bit 1 is set.
		/// </summary>
		public override void OnDeserialize(NetworkReader reader, bool initialState)
		{
			if (initialState)
			{
				this.required = (int)reader.ReadPackedUInt32();
				return;
			}
			int dirtyBits = (int)reader.ReadPackedUInt32();
			if ((dirtyBits & 1) != 0)
			{
				this.required = (int)reader.ReadPackedUInt32();
			}
		}

		public override void PreStartClient()
		{
		}
	}
}

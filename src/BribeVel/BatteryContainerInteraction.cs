/*
 * A fuel bank that counts required down from maxRequired as cells go in, and calls Begin at zero
 * to open an exit portal and play its effects. Cells come from a player interacting, from a dead
 * master's magazines through a death hook, and from GiveBattery. Clients see required through its
 * SyncVar and start their own effects in FixedUpdate. BatteryObjectiveTracker reads the same count
 * for the objective panel.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace BribeVel
{
	/// <summary>
	/// CreatePickupDroplet is required because the volatile battery path uses it to give back cells
	/// already inserted.
	/// </summary>
	[RequireComponent(typeof(CreatePickupDroplet))]
	public class BatteryContainerInteraction : NetworkBehaviour, IInteractable, IDisplayNameProvider
	{
		/// <summary>
		/// Only the server seeds rng, from the run's treasure rng. Every peer places the battery
		/// model under batteryTarget and adds the death hook, which OnDestroy removes.
		/// </summary>
		public void Awake()
		{
			if (NetworkServer.active)
			{
				this.rng = new Xoroshiro128Plus(Run.instance.treasureRng.nextUlong);
			}
			GameObject battery = UnityEngine.Object.Instantiate<GameObject>(RoR2Content.Equipment.QuestVolatileBattery.pickupModelPrefab, batteryTarget, false);
			battery.transform.localPosition = Vector3.zero;
			battery.transform.localRotation = Quaternion.identity;
			On.RoR2.CharacterBody.OnDeathStart += CharacterBody_OnDeathStart;
		}
		/// <summary>
		/// Runs after the original death logic for every body. A master that is dead with no lives
		/// left has its magazines moved in one at a time until the bank activates or they run out.
		/// With required 2 and three magazines, two are taken, then Begin fires and the loop stops.
		/// </summary>
		private void CharacterBody_OnDeathStart(On.RoR2.CharacterBody.orig_OnDeathStart orig, CharacterBody self)
		{
			orig(self);
			if (self.inventory && self.master)
			{
				if (self.master.IsDeadAndOutOfLivesServer())
				{
					while ((self.inventory.GetItemCount(RoR2Content.Items.EquipmentMagazine) > 0 && !activated))
					{
						self.inventory.RemoveItem(RoR2Content.Items.EquipmentMagazine, 1);
						required--;
						if (required <= 0)
						{
							Begin();
							break;
						}
						else
						{
							Util.PlaySound("Play_env_hiddenLab_laptop_button_cycle", gameObject);
						}
						PurchaseInteraction.CreateItemTakenOrb(self.corePosition, gameObject, RoR2Content.Items.EquipmentMagazine.itemIndex);
					}
				}
			}
			return;
		}

		/// <summary>
		/// Only activated is a plain field, while required is synced, so a client starts its own
		/// effects here once the synced count reaches zero.
		/// </summary>
		public void FixedUpdate()
		{
			if(!activated && !NetworkServer.active)
			{
				if (required <= 0)
				{
					Begin();
				}
			}
		}
		/// <summary>
		/// Shows inserted over total, where inserted is how far required is from maxRequired. With
		/// required 3 of 4 it shows 1 / 4.
		/// </summary>
		public string GetContextString([NotNull] Interactor activator)
		{
			if(RunArtifactManager.instance.IsArtifactEnabled(RoR2Content.Artifacts.commandArtifactDef) )
            {
				return "Insert 2 Green Items (" + Mathf.Abs(required-maxRequired).ToString() + " / " + maxRequired.ToString() + ")";
            }
            else
            {
				return "Replace Fuel Cells (" + Mathf.Abs(required - maxRequired).ToString() + " / " + maxRequired.ToString() + ")";
			}
		}

		public void OnDestroy()
		{
			On.RoR2.CharacterBody.OnDeathStart -= CharacterBody_OnDeathStart;
		}
		public string GetDisplayName()
		{
			if (activated)
			{
				return "Active Fuel Bank";
			}
			return "Empty Fuel Bank";
		}
		/// <summary>
		/// Begin and OnDisable unsubscribe this source, so the objective goes away once the bank
		/// activates.
		/// </summary>
		public void OnAddObjective()
		{
			ObjectivePanelController.collectObjectiveSources += OnCollectObjectives;
		}
		public void OnDisable()
		{
			ObjectivePanelController.collectObjectiveSources -= OnCollectObjectives;
		}
		/// <summary>
		/// The descriptor makes the panel build a BatteryObjectiveTracker with this bank as its
		/// source.
		/// </summary>
		public void OnCollectObjectives(CharacterMaster master, List<ObjectivePanelController.ObjectiveSourceDescriptor> objectiveSourcesList)
		{
			objectiveSourcesList.Add(new ObjectivePanelController.ObjectiveSourceDescriptor
			{
				master = master,
				objectiveType = typeof(BatteryObjectiveTracker),
				source = this
			});
		}
		/// <summary>
		/// Disabled once active, or when the activator has no body or inventory. Under the Command
		/// artifact only two affordable green items make it available. Otherwise one magazine or
		/// holding the volatile battery is enough.
		/// </summary>
		public Interactability GetInteractability([NotNull] Interactor activator)
		{
			if (activated == true) { return Interactability.Disabled; }
			if (activator.gameObject.GetComponent<CharacterBody>() && activator.gameObject.GetComponent<CharacterBody>().inventory)
			{
				if (RunArtifactManager.instance.IsArtifactEnabled(RoR2Content.Artifacts.commandArtifactDef))
				{
					if (CostTypeCatalog.GetCostTypeDef(CostTypeIndex.GreenItem).IsAffordable(2, activator))
					{
						return Interactability.Available;
					}
					else
					{
						return Interactability.ConditionsNotMet;
					}
				}
				if (activator.gameObject.GetComponent<CharacterBody>().inventory.GetItemCount(RoR2Content.Items.EquipmentMagazine) >= 1 || activator.gameObject.GetComponent<CharacterBody>().inventory.currentEquipmentIndex == RoR2Content.Equipment.QuestVolatileBattery.equipmentIndex)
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
		public void OnInteractionBegin([NotNull] Interactor activator)
		{
			if(activated)
			{
				return;
			}
			if (activator.gameObject.GetComponent<CharacterBody>() && activator.gameObject.GetComponent<CharacterBody>().inventory)
			{
				if (RunArtifactManager.instance.IsArtifactEnabled(RoR2Content.Artifacts.commandArtifactDef))
				{
					if (CostTypeCatalog.GetCostTypeDef(CostTypeIndex.GreenItem).IsAffordable(2, activator))
					{
						// PayCost uses the server-seeded rng to choose which green items are
						// taken, and each taken item gets an orb to the bank.
						var result = CostTypeCatalog.GetCostTypeDef(CostTypeIndex.GreenItem).PayCost(2, activator, gameObject, rng, ItemIndex.None);
						foreach (ItemIndex i in result.itemsTaken)
						{
							PurchaseInteraction.CreateItemTakenOrb(activator.GetComponent<CharacterBody>().corePosition, gameObject, i);
						}
						// One payment of two green items counts as a single cell.
						required--;
						if (required <= 0)
						{
							Begin();
						}
						else
						{
							Util.PlaySound("Play_env_hiddenLab_laptop_button_cycle", gameObject);
						}
					}
				}
				else
				{
					if (activator.gameObject.GetComponent<CharacterBody>().inventory.currentEquipmentIndex == RoR2Content.Equipment.QuestVolatileBattery.equipmentIndex)
					{
						activator.gameObject.GetComponent<CharacterBody>().inventory.SetEquipmentIndex(EquipmentIndex.None);
						// The volatile battery fills every missing unit at once, and each unit
						// already inserted drops back as one pickup from CreatePickupDroplet.
						// Example: required 3 of 4 drops 1.
						while (required < maxRequired)
						{
							required++;
							base.GetComponent<CreatePickupDroplet>().Begin(true);
						}
						// After the refill loop required equals maxRequired, and Begin then forces
						// it to zero.
						Begin();
					}
					else if (activator.gameObject.GetComponent<CharacterBody>().inventory.GetItemCount(RoR2Content.Items.EquipmentMagazine) >= 1)
					{
						activator.gameObject.GetComponent<CharacterBody>().inventory.RemoveItem(RoR2Content.Items.EquipmentMagazine, 1);
						required--;
						if (required <= 0)
						{
							Begin();
						}
						else
						{
							Util.PlaySound("Play_env_hiddenLab_laptop_button_cycle", gameObject);
						}
						PurchaseInteraction.CreateItemTakenOrb(activator.GetComponent<CharacterBody>().corePosition, gameObject, RoR2Content.Items.EquipmentMagazine.itemIndex);
					}
				}
			}
		}
		/// <summary>
		/// activated blocks further interaction and hides the bank from the scanner. Zeroing
		/// required makes the count read full. Only the server instantiates and network-spawns the
		/// portal, which leads to the run's next stage. The sound, the charge effect cloned from a
		/// child of the lunar teleporter prefab, and exitEffect run on every peer that calls Begin.
		/// </summary>
		public void Begin()
		{
			activated = true;
			required = 0;
			ObjectivePanelController.collectObjectiveSources -= OnCollectObjectives;
			GetComponentInChildren<Animator>().SetBool("Triggered", true);
			if (VF2Plugin.staticPortalPrefab && NetworkServer.active)
			{
				GameObject portal = Object.Instantiate<GameObject>(VF2Plugin.staticPortalPrefab, this.portalTarget.transform, false);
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
			GameObject chargeEffect = Instantiate(Resources.Load<GameObject>("prefabs/networkedobjects/teleporters/LunarTeleporter Variant").transform.GetChild(0).GetChild(6).GetChild(8).gameObject);
			chargeEffect.transform.SetParent(this.chargeEffectTarget.transform);
			chargeEffect.transform.localPosition = Vector3.zero;
			chargeEffect.transform.localRotation = Quaternion.identity;
			chargeEffect.SetActive(true);
			this.exitEffect.SetActive(true);
		}
		public bool ShouldIgnoreSpherecastForInteractibility([NotNull] Interactor activator)
		{
			return false;
		}
		public bool ShouldShowOnScanner()
		{
			return !this.activated;
		}

		public static int maxRequired = 4;

		public GameObject exitEffect;

		public GameObject portalTarget;

		public bool activated;

		public GameObject chargeEffectTarget;

		public Transform batteryTarget;

		public Xoroshiro128Plus rng;

		/// <summary>
		/// Synced to clients, where FixedUpdate and the objective tracker read it.
		/// </summary>
		[SyncVar]
		public int required = 4;

		public float antiSoftlockTimer = 360f;

	}


}

// Stand-in for the game (RoR2 interaction): the interactor and the IInteractable contract, the
// game's own interactables (purchase, generic, pickup picker), pickups and their droplets, and
// the scene exit. A player interacts by calling Interactor.AttemptInteraction on the target, as
// the game's interaction driver does. Not the game (see README).
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2.Orbs;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace RoR2
{
    public enum Interactability { Disabled, ConditionsNotMet, Available }

    public interface IInteractable
    {
        string GetContextString(Interactor activator);
        Interactability GetInteractability(Interactor activator);
        void OnInteractionBegin(Interactor activator);
        bool ShouldIgnoreSpherecastForInteractibility(Interactor activator);
        bool ShouldShowOnScanner();
        bool ShouldProximityHighlight();
    }

    public interface IDisplayNameProvider
    {
        string GetDisplayName();
    }

    /// <summary>The body's interaction driver: interacts with the first IInteractable on the
    /// target that is available, through the interface as the game does.</summary>
    public class Interactor : NetworkBehaviour
    {

        public void AttemptInteraction(GameObject interactableObject)
        {
            if (!interactableObject) return;
            foreach (IInteractable i in interactableObject.GetComponents<IInteractable>())
            {
                if (i.GetInteractability(this) != Interactability.Available) continue;
                i.OnInteractionBegin(this);
                return;
            }
        }
    }

    [Serializable] public class InteractorUnityEvent : UnityEvent<Interactor> { }

    public class PurchaseInteraction : NetworkBehaviour, IInteractable, IDisplayNameProvider
    {
        public string displayNameToken;
        public string contextToken;
        public CostTypeIndex costType;
        public bool available = true;
        public int cost;
        public bool automaticallyScaleCostWithDifficulty;
        public InteractorUnityEvent onPurchase = new InteractorUnityEvent();
        public int Networkcost { get => cost; set => SetSyncVar(value, ref cost, 1u); }

        void Awake()
        {
            if (NetworkServer.active && automaticallyScaleCostWithDifficulty && Run.instance) Networkcost = Run.instance.GetDifficultyScaledCost(cost);
        }

        public string GetDisplayName() => Language.GetString(displayNameToken);
        public string GetContextString(Interactor activator) => Language.GetString(contextToken);
        public Interactability GetInteractability(Interactor activator)
        {
            if (!available) return Interactability.Disabled;
            return CostTypeCatalog.GetCostTypeDef(costType).IsAffordable(cost, activator) ? Interactability.Available : Interactability.ConditionsNotMet;
        }
        /// <summary>Takes the cost (money from the master) and raises onPurchase.</summary>
        public void OnInteractionBegin(Interactor activator)
        {
            if (!NetworkServer.active) return;
            CharacterMaster master = activator.GetComponent<CharacterBody>()?.master;
            // Only money is paid here, and other cost types take nothing from the activator. The
            // game instead pays through the cost type's definition for every kind of cost,
            // including items, health and lunar coins.
            if (costType == CostTypeIndex.Money && master) master.money -= (uint)cost;
            onPurchase.Invoke(activator);
        }
        public bool ShouldIgnoreSpherecastForInteractibility(Interactor activator) => false;
        public bool ShouldShowOnScanner() => available;
        public bool ShouldProximityHighlight() => true;

        /// <summary>Sends the orb of a taken item from the payer to the object that took it.</summary>
        public static void CreateItemTakenOrb(Vector3 effectOrigin, GameObject targetObject, ItemIndex itemIndex)
        {
            if (!NetworkServer.active || !OrbManager.instance) return;
            OrbManager.instance.AddOrb(new ItemTakenOrb { origin = effectOrigin, targetObject = targetObject, itemIndex = itemIndex });
        }
    }

    /// <summary>An orb showing an item flying from its payer to an object.</summary>
    public class ItemTakenOrb : Orb
    {
        public GameObject targetObject;
        public ItemIndex itemIndex;
        public override void Begin()
        {
            if (targetObject) duration = Vector3.Distance(origin, targetObject.transform.position) / 30f;
        }
    }

    public class GenericInteraction : NetworkBehaviour, IInteractable
    {
        public Interactability interactability = Interactability.Available;
        public bool shouldIgnoreSpherecastForInteractibility;
        public string contextToken;
        public bool shouldShowOnScanner = true;
        public InteractorUnityEvent onActivation = new InteractorUnityEvent();
        public Interactability Networkinteractability { get => interactability; set => SetSyncVar(value, ref interactability, 1u); }
        public void SetInteractabilityDisabled() => Networkinteractability = Interactability.Disabled;
        public string GetContextString(Interactor activator) => Language.GetString(contextToken);
        public Interactability GetInteractability(Interactor activator) => interactability;
        public void OnInteractionBegin(Interactor activator) => onActivation.Invoke(activator);
        public bool ShouldIgnoreSpherecastForInteractibility(Interactor activator) => shouldIgnoreSpherecastForInteractibility;
        public bool ShouldShowOnScanner() => shouldShowOnScanner;
        public bool ShouldProximityHighlight() => true;
    }

    /// <summary>An interactable that offers a choice of pickups: interacting opens the picker for
    /// the activator.</summary>
    public class PickupPickerController : NetworkBehaviour, IInteractable
    {
        public string contextString;
        public bool available = true;
        public Interactor networkUIPromptController { get; private set; }

        public string GetContextString(Interactor activator) => Language.GetString(contextString);
        public Interactability GetInteractability(Interactor activator) => available ? Interactability.Available : Interactability.Disabled;
        public void OnInteractionBegin(Interactor activator)
        {
            // Here interacting only records the activator. Unlike the game, no picker panel of
            // options opens, and no choice can be submitted.
            networkUIPromptController = activator;
        }
        public bool ShouldIgnoreSpherecastForInteractibility(Interactor activator) => false;
        public bool ShouldShowOnScanner() => true;
        public bool ShouldProximityHighlight() => true;
    }

    /// <summary>A pickup flying from a position; it becomes a GenericPickupController where it lands.</summary>
    public class PickupDropletController : NetworkBehaviour
    {
        public PickupIndex pickupIndex = PickupIndex.none;
        public static readonly List<PickupDropletController> instances = new List<PickupDropletController>();
        void OnEnable() => instances.Add(this);
        void OnDisable() => instances.Remove(this);

        public static void CreatePickupDroplet(PickupIndex pickupIndex, Vector3 position, Vector3 velocity) =>
            StandIn.Hooks.Chain<On.RoR2.PickupDropletController.orig_CreatePickupDroplet_PickupIndex_Vector3_Vector3>("RoR2.PickupDropletController::CreatePickupDroplet_PickupIndex_Vector3_Vector3", CreatePickupDropletOrig)(pickupIndex, position, velocity);
        static void CreatePickupDropletOrig(PickupIndex pickupIndex, Vector3 position, Vector3 velocity)
        {
            if (!NetworkServer.active) return;
            var go = new GameObject("PickupDroplet");
            go.transform.position = position;
            Rigidbody rb = go.AddComponent<Rigidbody>();
            rb.velocity = velocity;
            PickupDropletController droplet = go.AddComponent<PickupDropletController>();
            droplet.pickupIndex = pickupIndex;
            NetworkServer.Spawn(go);
        }
        public static void CreatePickupDroplet(UniquePickup pickup, Vector3 position, Vector3 velocity, bool isVoidTier) => CreatePickupDroplet(pickup.pickupIndex, position, velocity);

        /// <summary>Where the droplet lands it turns into a pickup the players can take.</summary>
        public GenericPickupController Land()
        {
            GenericPickupController pickup = GenericPickupController.CreatePickup(pickupIndex, transform.position);
            Destroy(gameObject);
            return pickup;
        }
    }

    public class GenericPickupController : NetworkBehaviour
    {
        public PickupIndex pickupIndex = PickupIndex.none;

        public static GenericPickupController CreatePickup(PickupIndex pickupIndex, Vector3 position)
        {
            var go = new GameObject("GenericPickup");
            go.transform.position = position;
            GenericPickupController c = go.AddComponent<GenericPickupController>();
            c.pickupIndex = pickupIndex;
            NetworkServer.Spawn(go);
            return c;
        }

        /// <summary>Gives the pickup to a body: its item or equipment, or a coin's value.</summary>
        public void AttemptGrant(CharacterBody body)
        {
            if (!NetworkServer.active || !body || !body.inventory) return;
            PickupDef def = PickupCatalog.GetPickupDef(pickupIndex);
            if (def == null) return;
            if (def.itemIndex != ItemIndex.None) body.inventory.GiveItem(def.itemIndex, 1);
            else if (def.equipmentIndex != EquipmentIndex.None) body.inventory.SetEquipmentIndex(def.equipmentIndex);
            SendPickupMessage(body.master, new UniquePickup(pickupIndex));
            Destroy(gameObject);
        }

        /// <summary>Tells the players that a master picked something up.</summary>
        public static void SendPickupMessage(CharacterMaster master, UniquePickup pickup)
        {
            PickupDef def = PickupCatalog.GetPickupDef(pickup.pickupIndex);
            if (def == null) return;
            Chat.AddMessage((master ? master.name : "?") + " picked up " + Language.GetString(def.nameToken));
        }
    }

    /// <summary>A stage exit: Begin sends the run to its destination (the run's next stage,
    /// picked when the stage started, or a fixed scene).</summary>
    public class SceneExitController : MonoBehaviour
    {
        public enum ExitState { Idle, ExtractExp, TeleportOut, Finished }
        public bool useRunNextStageScene;
        public SceneDef destinationScene;
        public ExitState exitState { get; private set; }

        public void Begin() => StandIn.Hooks.Chain<On.RoR2.SceneExitController.orig_Begin>("RoR2.SceneExitController::Begin", s => s.BeginOrig())(this);
        void BeginOrig()
        {
            if (!NetworkServer.active || exitState != ExitState.Idle) return;
            // The exit passes through TeleportOut to Finished within this one call. The game's
            // exit instead waits in its states, such as experience extraction and teleport-out
            // timing, before the stage advances.
            exitState = ExitState.TeleportOut;
            exitState = ExitState.Finished;
            SceneDef next = useRunNextStageScene && Run.instance ? Run.instance.nextStageScene : destinationScene;
            if (Run.instance && next) Run.instance.AdvanceStage(next);
        }
    }
}

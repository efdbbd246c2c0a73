/*
 * Keeps a controller object attached to the body for as long as this item behavior is enabled,
 * creating it on enable and destroying it on disable.
 */
using RoR2;
using RoR2.Items;
using PriraTix;
using UnityEngine;

public class VoidStompersItemBehavior : BaseItemBodyBehavior
{
    /// <summary>
    /// The item is tied to this behavior on the server only.
    /// </summary>
    [ItemDefAssociation(useOnServer = true, useOnClient = false)]
    private static ItemDef GetItemDef()
    {
        return VF2ContentPackProvider.voidStompersDef;
    }

    private GameObject headstompersControllerObject;

    void OnEnable()
    {
        //Spawn the VoidStomperController
        headstompersControllerObject = Object.Instantiate(VF2ContentPackProvider.voidStompersController);
        // The controller is attached to the owning body and spawned.
        headstompersControllerObject.GetComponent<NetworkedBodyAttachment>().AttachToGameObjectAndSpawn(base.body.gameObject);
    }

    private void OnDisable()
    {
        //Destroy the controller
        if (headstompersControllerObject)
        {
            Object.Destroy(headstompersControllerObject);
            // Clearing the field stops a later disable from destroying the same object again.
            headstompersControllerObject = null;
        }
    }
}

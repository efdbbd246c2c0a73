/*
 * While enabled on a server body that holds the associated item, keeps a spawned controller
 * attached to that body, and destroys it when disabled.
 */
using R2API.Networking.Interfaces;
using RoR2;
using RoR2.Items;
using PriraTix;
using UnityEngine;
using UnityEngine.Networking;

namespace BribeVel
{
    public class VoidStompersItemBehavior : BaseItemBodyBehavior
    {
        private GameObject headstompersControllerObject;

        /// <summary>
        /// The association is server-only, so clients never create this behavior and the networked
        /// attachment is always spawned from the server.
        /// </summary>
        [BaseItemBodyBehavior.ItemDefAssociation(useOnServer = true, useOnClient = false)]
        private static ItemDef GetItemDef()
        {
            return VF2ContentPackProvider.voidStompersDef;
        }

        private void OnEnable()
        {
            headstompersControllerObject = UnityEngine.Object.Instantiate(VF2ContentPackProvider.voidStompersController);
            headstompersControllerObject.GetComponent<NetworkedBodyAttachment>().AttachToGameObjectAndSpawn(body.gameObject);
        }

        private void OnDisable()
        {
            if (headstompersControllerObject)
            {
                UnityEngine.Object.Destroy(headstompersControllerObject);
                headstompersControllerObject = null;
            }
        }
    }
}

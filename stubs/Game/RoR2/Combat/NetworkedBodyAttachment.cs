// Stand-in for the game (RoR2.NetworkedBodyAttachment): a networked object attached to a body
// (parented to it when asked), spawned on the network, and destroyed on the server once the body
// is gone. Not the game (see README).
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public class NetworkedBodyAttachment : NetworkBehaviour
    {
        public bool shouldParentToAttachedBody = true;
        public GameObject attachedBodyObject { get; private set; }
        public CharacterBody attachedBody { get; private set; }
        bool attached;

        public void AttachToGameObjectAndSpawn(GameObject newAttachedBodyObject, string attachmentName = null)
        {
            attachedBodyObject = newAttachedBodyObject;
            attachedBody = newAttachedBodyObject ? newAttachedBodyObject.GetComponent<CharacterBody>() : null;
            attached = true;
            if (shouldParentToAttachedBody && newAttachedBodyObject)
            {
                transform.SetParent(newAttachedBodyObject.transform, false);
                transform.localPosition = Vector3.zero;
                transform.localRotation = Quaternion.identity;
            }
            NetworkServer.Spawn(gameObject);
        }

        void FixedUpdate()
        {
            if (attached && !attachedBodyObject && NetworkServer.active) Destroy(gameObject);
        }
    }
}

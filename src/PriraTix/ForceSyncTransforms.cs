/*
 * Lets the server push the position, rotation and scale of chosen transforms to all clients. A
 * network message carries a transform reference and the three values. On the client it applies
 * position and rotation in world space and scale as local scale. The sender runs on the server,
 * either when the scene finishes populating (with runOnPostPopulateSceneServer set) or when a
 * stopwatch runs out. Begin disables the component, so the values are sent once per enable.
 */
using HG;
using MonoMod.Cil;
using UnityEngine;
using UnityEngine.Networking;
using R2API.Networking;
using R2API.Networking.Interfaces;
using System.Collections.Generic;
using RoR2;

namespace PriraTix
{

    public class ForceSyncTransformNetMessage : INetMessage, ISerializableObject
    {
        public Transform targetTransform;
        public Vector3 pos;
        public Quaternion rot;
        public Vector3 scl;
        /// <summary>
        /// The read order must match the write order in Serialize: transform, position, rotation,
        /// scale.
        /// </summary>
        public void Deserialize(NetworkReader reader)
        {
            this.targetTransform = reader.ReadTransform();
            this.pos = reader.ReadVector3();
            this.rot = reader.ReadQuaternion();
            this.scl = reader.ReadVector3();
        }
        public void OnReceived()
        {
            // If the transform cannot be resolved on this client, the message is dropped with a
            // warning.
            if (!this.targetTransform)
            {
                PlasmaLog.LogWarn("ForceSyncTransformNetMessage: Target transform is missing!");
                return;
            }
            this.targetTransform.position = this.pos;
            this.targetTransform.rotation = this.rot;
            // Scale is applied as local scale, while position and rotation are applied in world
            // space, matching what Begin reads.
            this.targetTransform.localScale = this.scl;
        }
        public void Serialize(NetworkWriter writer)
        {
            writer.Write(this.targetTransform);
            writer.Write(this.pos);
            writer.Write(this.rot);
            writer.Write(this.scl);
        }
    }

    public class ForceSyncTransforms : MonoBehaviour
    {
        public List<Transform> targets = new List<Transform>();
        public bool runOnPostPopulateSceneServer = false;
        /// <summary>
        /// Seconds to wait before sending when the scene event is not used; OnEnable copies it into
        /// stopwatch.
        /// </summary>
        public float baseStopwatch = 5f;
        [HideInInspector]
        public float stopwatch = 5f;

        /// <summary>
        /// The scene event is used only on the server with the flag set. The stopwatch is reset
        /// from baseStopwatch on each enable.
        /// </summary>
        public void OnEnable()
        {
            this.stopwatch = this.baseStopwatch;
            if (NetworkServer.active && runOnPostPopulateSceneServer)
            {
                SceneDirector.onPostPopulateSceneServer += this.SceneDirector_onPostPopulateSceneServer;
            }
        }

        public void OnDisable()
        {
            if (NetworkServer.active && runOnPostPopulateSceneServer)
            {
                // Uses the same condition as the subscription, so the handler is removed exactly
                // when it was added. Begin's disable goes through here, so the scene event fires
                // Begin only once.
                SceneDirector.onPostPopulateSceneServer -= this.SceneDirector_onPostPopulateSceneServer;
            }
        }

        private void SceneDirector_onPostPopulateSceneServer(SceneDirector obj)
        {
            Begin();
        }

        public void FixedUpdate()
        {
            // Without the event flag, the server sends once the stopwatch runs out.
            if (NetworkServer.active && !this.runOnPostPopulateSceneServer)
            {
                // Example: with baseStopwatch 5 and a 0.02 fixed step, the send happens after
                // about 250 ticks. On clients this never runs.
                this.stopwatch -= Time.deltaTime;
                if (this.stopwatch <= 0f)
                {
                    Begin();
                }
            }
        }

        public void Begin()
        {
            foreach (Transform target in this.targets)
            {
                // One message per target, each holding that target's values as they are at this
                // moment.
                new ForceSyncTransformNetMessage
                {
                    targetTransform = target,
                    pos = target.position,
                    rot = target.rotation,
                    scl = target.localScale
                }.Send(R2API.Networking.NetworkDestination.Clients);
            }
            // Disabling stops the FixedUpdate countdown and, through OnDisable, removes the scene
            // event handler, so nothing is sent again until the component is re-enabled.
            this.enabled = false;
        }
    }
}

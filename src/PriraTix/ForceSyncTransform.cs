/*
 * Lets the server push the current world position, rotation and local scale of a list of
 * transforms to all clients. ForceSyncTransforms sends one ForceSyncTransformNetMessage per
 * target, either when the scene director finishes populating the scene or after a countdown. It
 * then disables itself, so it fires at most once per enable. The message writes and reads its
 * fields in the same order, and a client applies them on receipt.
 */
using MonoMod.Cil;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
namespace PriraTix
{
    /// <summary>
    /// Serialize must write and Deserialize must read the fields in the same order: transform,
    /// position, rotation, scale.
    /// </summary>
    public class ForceSyncTransformNetMessage : INetMessage, ISerializableObject
    {


        public Transform targetTransform;
        public Vector3 pos;
        public Quaternion rot;
        public Vector3 scl;

        public void Deserialize(NetworkReader reader)
        {
            // The reader may yield no transform when the client cannot resolve the reference,
            // which is why OnReceived checks it first.
            targetTransform = reader.ReadTransform();
            pos = reader.ReadVector3();
            rot = reader.ReadQuaternion();
            scl = reader.ReadVector3();
        }

        public void OnReceived()
        {
            if (!targetTransform)
            {
                PlasmaCore.PlasmaLog.LogWarn("ForceSyncTransformNetMessage: Target transform is missing!", false);
                return;
            }
            // Position and rotation are world values while scale is local, matching what Begin
            // captures.
            targetTransform.position = pos;
            targetTransform.rotation = rot;
            targetTransform.localScale = scl;
        }

        public void Serialize(NetworkWriter writer)
        {
            writer.Write(targetTransform);
            writer.Write(pos);
            writer.Write(rot);
            writer.Write(scl);
        }
    }

    public class ForceSyncTransforms : MonoBehaviour
    {
        public List<Transform> targets = new List<Transform>();
        /// <summary>
        /// Chooses the trigger: true sends after the server populates the scene, false sends when
        /// the stopwatch runs out.
        /// </summary>
        public bool runOnPostPopulateSceneServer = false;

        public void OnEnable()
        {
            if (NetworkServer.active)
            {
                if (runOnPostPopulateSceneServer)
                {
                    SceneDirector.onPostPopulateSceneServer += this.SceneDirector_onPostPopulateSceneServer;
                    stopwatch = baseStopwatch;
                }
            }
        }

        public void OnDisable()
        {
            if (NetworkServer.active)
            {
                if (runOnPostPopulateSceneServer)
                {
                    SceneDirector.onPostPopulateSceneServer -= this.SceneDirector_onPostPopulateSceneServer;
                }
            }
        }

        private void SceneDirector_onPostPopulateSceneServer(SceneDirector obj)
        {
            Begin();
        }
        /// <summary>
        /// Countdown length in seconds; stopwatch starts at the same 5.
        /// </summary>
        public float baseStopwatch = 5;

        [HideInInspector]
        public float stopwatch = 5;
        public void FixedUpdate()
        {
            if (NetworkServer.active)
            {
                if (!runOnPostPopulateSceneServer)
                {
                    // Here deltaTime is the fixed step, so 5 seconds at a 0.02 s step takes 250
                    // steps.
                    stopwatch -= Time.deltaTime;
                    if (stopwatch <= 0)
                    {
                        Begin();
                    }
                }
            }
        }

        public void Begin()
        {
            foreach (var target in targets)
            {
                new ForceSyncTransformNetMessage
                {
                    targetTransform = target,
                    pos = target.position,
                    rot = target.rotation,
                    scl = target.localScale
                }.Send(NetworkDestination.Clients);
            }
            // Disabling stops FixedUpdate and, through OnDisable, removes the scene event handler,
            // so each enable sends at most once.
            this.enabled = false;
        }
    }
}

// Stand-in for Unity's UNet high-level API (UnityEngine.Networking): NetworkBehaviour and the
// attributes the UNet weaver reads. Not the real library (see README). Sync variables work as the
// weaver-generated code expects: SetSyncVar sets the field and its dirty bit, OnSerialize /
// OnDeserialize are the object's state in bytes (a NetworkWriter / NetworkReader).
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    [RequireComponent(typeof(NetworkIdentity))]
    public class NetworkBehaviour : MonoBehaviour
    {
        uint m_SyncVarDirtyBits;
        NetworkIdentity m_Identity;

        NetworkIdentity Identity
        {
            get
            {
                if (!m_Identity) m_Identity = gameObject ? gameObject.GetComponent<NetworkIdentity>() : null;
                return m_Identity;
            }
        }

        public NetworkInstanceId netId => Identity ? Identity.netId : default;

        /// <summary>One bit per sync variable that changed.</summary>
        protected uint syncVarDirtyBits => m_SyncVarDirtyBits;

        public void SetDirtyBit(uint dirtyBit) => m_SyncVarDirtyBits |= dirtyBit;

        /// <summary>What the weaver's Network* setters call: a changed value is stored and its
        /// dirty bit set.</summary>
        protected void SetSyncVar<T>(T value, ref T fieldValue, uint dirtyBit)
        {
            if (EqualityComparer<T>.Default.Equals(value, fieldValue)) return;
            SetDirtyBit(dirtyBit);
            fieldValue = value;
        }

        /// <summary>Writes the object's state; initialState writes everything. Returns whether
        /// anything was written.</summary>
        public virtual bool OnSerialize(NetworkWriter writer, bool initialState) => false;
        public virtual void OnDeserialize(NetworkReader reader, bool initialState) { }

        /// <summary>Called when the server spawns the object.</summary>
        public virtual void OnStartServer() { }
        /// <summary>Weaver hook that runs before OnStartClient when a client starts the object.</summary>
        public virtual void PreStartClient() { }
        /// <summary>Called when a client starts the spawned object (on a host, right after OnStartServer).</summary>
        public virtual void OnStartClient() { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute
    {
        public string hook;
    }
    [AttributeUsage(AttributeTargets.Method)] public class ServerAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ClientAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class CommandAttribute : Attribute { }
}

// Stand-in for the game (RoR2.Orbs): an orb travels from its origin to its target for its
// duration and then arrives; OrbManager steps the orbs with the game's fixed update. Orbs have no
// visual here. Not the game (see README).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2.Orbs
{
    public class Orb
    {
        public Vector3 origin;
        public HurtBox target;
        /// <summary>Travel time in seconds, set by Begin (usually distance / speed).</summary>
        public float duration;
        /// <summary>The OrbManager time at which the orb arrives.</summary>
        public float arrivalTime { get; internal set; }
        protected float distanceToTarget => target ? Vector3.Distance(origin, target.transform.position) : 0f;
        public virtual void Begin() { }
        public virtual void OnArrival() { }
    }

    public class OrbManager : MonoBehaviour
    {
        static OrbManager current;

        /// <summary>The manager; made on a persistent object when none is in the scene yet (in the
        /// game it lives on the application object).</summary>
        public static OrbManager instance => current ? current : (current = StandInCombat.Persistent<OrbManager>());

        readonly List<Orb> travelling = new List<Orb>();
        /// <summary>Fixed time counted by this manager.</summary>
        public float time { get; private set; }

        void OnEnable() { if (!current) current = this; }
        void OnDisable() { if (current == this) current = null; }

        /// <summary>Begins the orb; it arrives once its duration has passed in fixed steps.</summary>
        public void AddOrb(Orb orb)
        {
            if (orb == null) return;
            orb.Begin();
            orb.arrivalTime = time + orb.duration;
            travelling.Add(orb);
        }

        void FixedUpdate()
        {
            time += Time.fixedDeltaTime;
            foreach (Orb orb in travelling.ToArray())
            {
                if (orb.arrivalTime > time + 1e-5f) continue;
                travelling.Remove(orb);
                try { orb.OnArrival(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}

// Stand-in for the game (RoR2 corpses): RagdollController lets a model go limp (its animator
// stops, its bone rigidbodies take over), Corpse marks a left-over model, the oldest corpses being
// removed past a limit. Not the game (see README).
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public class RagdollController : MonoBehaviour
    {
        public Transform[] bones = new Transform[0];
        public bool isRagdolled { get; private set; }

        /// <summary>Stops the animator and hands the bones to physics, pushed by force.</summary>
        public void BeginRagdoll(Vector3 force)
        {
            isRagdolled = true;
            Animator animator = GetComponent<Animator>();
            if (animator) animator.enabled = false;
            foreach (Transform bone in bones)
            {
                if (!bone) continue;
                Rigidbody rigidbody = bone.GetComponent<Rigidbody>();
                if (!rigidbody) continue;
                rigidbody.isKinematic = false;
                rigidbody.AddForce(force, ForceMode.Impulse);
            }
        }
    }

    /// <summary>A left-over model or object; past maxCorpses the oldest one is destroyed.</summary>
    public class Corpse : MonoBehaviour
    {
        public static int maxCorpses = 25;
        static readonly List<Corpse> corpses = new List<Corpse>();

        void OnEnable()
        {
            corpses.RemoveAll(c => !c);
            corpses.Add(this);
            while (corpses.Count > maxCorpses)
            {
                Corpse oldest = corpses[0];
                corpses.RemoveAt(0);
                Destroy(oldest.gameObject);
            }
        }

        void OnDestroy() => corpses.Remove(this);
    }
}

// Stand-in for the game (RoR2.CharacterAI): the AI on a character master. BaseAI keeps its body,
// an enemy (the nearest living body of another team) and a leader, and aims the body's input bank
// at the enemy; AIOwnership makes the owner's body the leader. The game's skill drivers and
// navigation are not stood in. Not the game (see README).
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2.CharacterAI
{
    public class BaseAI : MonoBehaviour
    {
        /// <summary>A body the AI follows or fights.</summary>
        public class Target
        {
            GameObject targetObject;
            public GameObject gameObject
            {
                get => targetObject;
                set
                {
                    targetObject = value;
                    characterBody = value ? value.GetComponent<CharacterBody>() : null;
                    healthComponent = characterBody ? characterBody.healthComponent : null;
                }
            }
            public CharacterBody characterBody { get; private set; }
            public HealthComponent healthComponent { get; private set; }
            public bool hasBody => characterBody && healthComponent && healthComponent.alive;
            internal void Reset() => gameObject = null;
        }

        public CharacterMaster master { get; private set; }
        public CharacterBody body { get; private set; }
        public Target currentEnemy { get; } = new Target();
        public Target leader { get; } = new Target();

        void Awake() { master = GetComponent<CharacterMaster>(); }

        void FixedUpdate()
        {
            body = master ? master.GetBody() : null;
            if (!NetworkServer.active || !body || !body.healthComponent || !body.healthComponent.alive) return;
            if (!currentEnemy.hasBody) currentEnemy.gameObject = FindEnemy();
            if (currentEnemy.hasBody && body.inputBank)
            {
                Vector3 toEnemy = currentEnemy.characterBody.corePosition - body.aimOrigin;
                if (toEnemy.sqrMagnitude > 1e-6f) body.inputBank.aimDirection = toEnemy.normalized;
            }
        }

        /// <summary>The nearest living body of another team.</summary>
        GameObject FindEnemy()
        {
            TeamIndex myTeam = master.teamIndex;
            GameObject best = null;
            float bestSqr = float.PositiveInfinity;
            foreach (CharacterBody other in CharacterBody.readOnlyInstancesList)
            {
                if (!other || other == body || !other.healthComponent || !other.healthComponent.alive) continue;
                TeamIndex team = other.teamComponent ? other.teamComponent.teamIndex : TeamIndex.None;
                if (team == myTeam) continue;
                float d = (other.corePosition - body.corePosition).sqrMagnitude;
                if (d < bestSqr) { bestSqr = d; best = other.gameObject; }
            }
            return best;
        }

        /// <summary>The master's body died: the AI lets go of its body and targets.</summary>
        public void OnBodyDeath(CharacterBody characterBody)
        {
            body = null;
            currentEnemy.Reset();
            leader.Reset();
        }
    }

    /// <summary>On a minion's master: its owner's body is its AI's leader.</summary>
    public class AIOwnership : MonoBehaviour
    {
        public CharacterMaster ownerMaster;
        BaseAI baseAI;

        void Awake() { baseAI = GetComponent<BaseAI>(); }

        protected void FixedUpdate()
        {
            if (ownerMaster && baseAI) baseAI.leader.gameObject = ownerMaster.GetBodyObject();
        }
    }
}

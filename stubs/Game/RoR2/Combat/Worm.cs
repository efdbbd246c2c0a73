// Stand-in for the game (RoR2 worm bodies): WormBodyPositions2 lays a worm's bones along the path
// of its head, each a fixed gap behind the one before, and notices the head crossing the ground
// (a burrow effect; diving back in is an impact that blasts the area). WormBodyPositionsDriver
// moves the head: underground it turns toward the body's aim (set by its AI), above ground it
// falls. The ground is the first world-layer collider below a point, else the plane y = 0. Not
// the game (see README).
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public class WormBodyPositions2 : NetworkBehaviour
    {
        public Transform[] bones = new Transform[0];
        /// <summary>Gap between bones when the bones start on top of each other.</summary>
        public float segmentLength = 2f;
        public GameObject burrowEffectPrefab;
        public GameObject blastAttackEffect;
        public float blastAttackDamageCoefficient = 1f;
        public float blastAttackProcCoefficient = 1f;
        public float blastAttackForce;
        public float blastAttackBonusVerticalForce;
        public float blastAttackRadius = 5f;
        protected CharacterBody characterBody;
        public bool underground { get; private set; }
        public Vector3 headPosition { get; private set; }
        Vector3[] positions = new Vector3[0];
        float[] gaps = new float[0];

        protected void Awake()
        {
            characterBody = GetComponent<CharacterBody>();
            positions = new Vector3[bones.Length];
            gaps = new float[bones.Length];
            for (int i = 0; i < bones.Length; i++)
            {
                positions[i] = bones[i] ? bones[i].position : transform.position;
                float gap = i > 0 ? Vector3.Distance(positions[i], positions[i - 1]) : 0f;
                gaps[i] = gap > 1e-3f ? gap : segmentLength;
            }
            headPosition = positions.Length > 0 ? positions[0] : transform.position;
            underground = headPosition.y < GroundHeight(headPosition);
        }

        /// <summary>Moves the head; the other bones follow. Crossing the ground surface shows the
        /// burrow effect there, and the head going back under is an impact.</summary>
        internal void SetHeadPosition(Vector3 position)
        {
            Vector3 previous = headPosition;
            headPosition = position;
            for (int i = 0; i < positions.Length; i++)
            {
                if (i == 0) positions[0] = position;
                else
                {
                    Vector3 back = positions[i] - positions[i - 1];
                    positions[i] = positions[i - 1] + (back.sqrMagnitude > 1e-8f ? back.normalized : -(position - previous).normalized) * gaps[i];
                }
                if (!bones[i]) continue;
                bones[i].position = positions[i];
                Vector3 forward = i > 0 ? positions[i - 1] - positions[i] : position - previous;
                if (forward.sqrMagnitude > 1e-8f) bones[i].rotation = Quaternion.LookRotation(forward);
            }
            float ground = GroundHeight(position);
            bool nowUnderground = position.y < ground;
            if (nowUnderground == underground) return;
            underground = nowUnderground;
            if (!NetworkServer.active) return;
            Vector3 crossing = new Vector3(position.x, ground, position.z);
            if (burrowEffectPrefab) EffectManager.SpawnEffect(burrowEffectPrefab, new EffectData { origin = crossing, rotation = Quaternion.identity }, true);
            if (nowUnderground) FireImpactBlastAttack(crossing);
        }

        internal static float GroundHeight(Vector3 position) =>
            Physics.Raycast(position + Vector3.up * 1000f, Vector3.down, out RaycastHit hit, 2000f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore) ? hit.point.y : 0f;

        void FireImpactBlastAttack(Vector3 impactPosition)
        {
            if (!characterBody) return;
            new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = TeamComponent.GetObjectTeam(gameObject),
                position = impactPosition,
                radius = blastAttackRadius,
                baseDamage = characterBody.damage * blastAttackDamageCoefficient,
                procCoefficient = blastAttackProcCoefficient,
                baseForce = blastAttackForce,
                bonusForce = Vector3.up * blastAttackBonusVerticalForce,
                crit = Util.CheckRoll(characterBody.crit, characterBody.master),
                falloffModel = BlastAttack.FalloffModel.SweetSpot,
            }.Fire();
            if (blastAttackEffect) EffectManager.SpawnEffect(blastAttackEffect, new EffectData { origin = impactPosition, scale = blastAttackRadius }, true);
        }
    }

    /// <summary>Drives a worm's head (and its body object) on the server: underground the head
    /// turns toward the body's aim direction at maxTurnSpeed and moves at the body's move speed;
    /// above ground it falls.</summary>
    public class WormBodyPositionsDriver : MonoBehaviour
    {
        public WormBodyPositions2 wormBodyPositions;
        public float maxTurnSpeed = 180f;
        public float gravity = 30f;
        CharacterBody body;
        Vector3 chaserPosition, chaserVelocity;

        float speed => body && body.moveSpeed > 0f ? body.moveSpeed : 10f;

        void Start()
        {
            body = GetComponent<CharacterBody>();
            if (!wormBodyPositions) wormBodyPositions = GetComponent<WormBodyPositions2>();
            chaserPosition = wormBodyPositions ? wormBodyPositions.headPosition : transform.position;
            chaserVelocity = transform.forward * speed;
        }

        void FixedUpdate()
        {
            if (!NetworkServer.active || !wormBodyPositions) return;
            float dt = Time.fixedDeltaTime;
            if (wormBodyPositions.underground)
            {
                Vector3 aim = body && body.inputBank ? body.inputBank.aimDirection : transform.forward;
                Vector3 heading = chaserVelocity.sqrMagnitude > 1e-6f ? chaserVelocity.normalized : aim;
                chaserVelocity = Vector3.RotateTowards(heading, aim, maxTurnSpeed * Mathf.Deg2Rad * dt, 0f).normalized * speed;
            }
            else chaserVelocity += Vector3.down * gravity * dt;
            chaserPosition += chaserVelocity * dt;
            transform.position = chaserPosition;
            if (chaserVelocity.sqrMagnitude > 1e-6f) transform.rotation = Quaternion.LookRotation(chaserVelocity);
            wormBodyPositions.SetHeadPosition(chaserPosition);
        }
    }
}

namespace RoR2.Networking
{
    /// <summary>The game's networking namespace: the plug-in's worm classes import it and use none
    /// of its types.</summary>
    internal static class NamespaceAnchor { }
}

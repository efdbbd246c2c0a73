// Stand-in for the game (RoR2.Projectile and RoR2.TeamFilter): ProjectileManager instantiates a
// projectile prefab with its owner, team and damage; ProjectileSimple flies it forward and ends it
// after its lifetime; ProjectileController finds what it runs into along its path (the stand-in
// physics reports no collisions itself); ProjectileImpactExplosion blasts on impact or when its
// lifetime runs out. Not the game (see README).
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    /// <summary>The team an object (a projectile, a zone) acts for.</summary>
    public class TeamFilter : NetworkBehaviour
    {
        public TeamIndex defaultTeam = TeamIndex.None;
        TeamIndex? team;
        public TeamIndex teamIndex { get => team ?? defaultTeam; set => team = value; }
    }
}

namespace RoR2.Projectile
{
    public struct FireProjectileInfo
    {
        public GameObject projectilePrefab;
        public Vector3 position;
        public Quaternion rotation;
        public GameObject owner;
        public GameObject target;
        public float damage;
        public float force;
        public bool crit;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
        public bool useSpeedOverride;
        public float speedOverride;
        public bool useFuseOverride;
        public float fuseOverride;
        public DamageTypeCombo? damageTypeOverride;
    }

    public class ProjectileManager : MonoBehaviour
    {
        static ProjectileManager current;

        /// <summary>The manager; made on a persistent object when none is in the scene yet (in the
        /// game it lives on the application object).</summary>
        public static ProjectileManager instance => current ? current : (current = StandInCombat.Persistent<ProjectileManager>());

        void OnEnable() { if (!current) current = this; }
        void OnDisable() { if (current == this) current = null; }

        public void FireProjectile(GameObject prefab, Vector3 position, Quaternion rotation, GameObject owner, float damage, float force, bool crit,
            DamageColorIndex damageColorIndex = DamageColorIndex.Default, GameObject target = null, float speedOverride = -1f, DamageTypeCombo? damageType = null) =>
            FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = prefab,
                position = position,
                rotation = rotation,
                owner = owner,
                damage = damage,
                force = force,
                crit = crit,
                damageColorIndex = damageColorIndex,
                target = target,
                useSpeedOverride = speedOverride != -1f,
                speedOverride = speedOverride,
                damageTypeOverride = damageType,
            });

        /// <summary>Instantiates the projectile at the position and rotation, acting for its owner
        /// (owner, owner's team, damage, crit, force), and spawns it on the network.</summary>
        public void FireProjectile(FireProjectileInfo fireProjectileInfo)
        {
            GameObject prefab = fireProjectileInfo.projectilePrefab;
            if (!prefab)
            {
                Debug.LogError("ProjectileManager.FireProjectile: no projectile prefab.");
                return;
            }
            GameObject projectile = Instantiate(prefab, fireProjectileInfo.position, fireProjectileInfo.rotation);
            ProjectileController controller = projectile.GetComponent<ProjectileController>();
            if (controller)
            {
                controller.owner = fireProjectileInfo.owner;
                controller.procChainMask = fireProjectileInfo.procChainMask;
            }
            TeamFilter teamFilter = projectile.GetComponent<TeamFilter>();
            if (teamFilter) teamFilter.teamIndex = TeamComponent.GetObjectTeam(fireProjectileInfo.owner);
            ProjectileDamage projectileDamage = projectile.GetComponent<ProjectileDamage>();
            if (projectileDamage)
            {
                projectileDamage.damage = fireProjectileInfo.damage;
                projectileDamage.force = fireProjectileInfo.force;
                projectileDamage.crit = fireProjectileInfo.crit;
                projectileDamage.damageColorIndex = fireProjectileInfo.damageColorIndex;
                if (fireProjectileInfo.damageTypeOverride.HasValue) projectileDamage.damageType = fireProjectileInfo.damageTypeOverride.Value;
            }
            if (fireProjectileInfo.useSpeedOverride)
            {
                ProjectileSimple simple = projectile.GetComponent<ProjectileSimple>();
                if (simple) simple.desiredForwardSpeed = fireProjectileInfo.speedOverride;
            }
            if (fireProjectileInfo.useFuseOverride)
            {
                ProjectileImpactExplosion explosion = projectile.GetComponent<ProjectileImpactExplosion>();
                if (explosion) explosion.lifetime = fireProjectileInfo.fuseOverride;
            }
            if (NetworkServer.active) NetworkServer.Spawn(projectile);
        }
    }

    /// <summary>Who fired the projectile, and what it runs into: each fixed step the path from its
    /// last position is checked against the colliders in the scene (not its own, its owner's or
    /// its team's bodies); the first one hit is reported to its ProjectileImpactExplosion. A
    /// TeamFilter is added when the prefab has none.</summary>
    public class ProjectileController : NetworkBehaviour
    {
        public float procCoefficient = 1f;
        public GameObject owner { get; set; }
        public ProcChainMask procChainMask;
        public TeamFilter teamFilter { get; private set; }
        Vector3 lastPosition;

        void Awake()
        {
            teamFilter = GetComponent<TeamFilter>();
            if (!teamFilter) teamFilter = gameObject.AddComponent<TeamFilter>();
            lastPosition = transform.position;
        }

        void FixedUpdate()
        {
            Vector3 position = transform.position;
            Vector3 path = position - lastPosition;
            if (path.sqrMagnitude > 1e-8f)
            {
                foreach (RaycastHit hit in Physics.RaycastAll(lastPosition, path.normalized, path.magnitude, Physics.AllLayers, QueryTriggerInteraction.Ignore))
                {
                    if (hit.collider.transform.IsChildOf(transform) || (owner && hit.collider.transform.IsChildOf(owner.transform))) continue;
                    HurtBox hurtBox = hit.collider.GetComponent<HurtBox>();
                    HealthComponent hitBody = hurtBox ? hurtBox.healthComponent : hit.collider.GetComponentInParent<HealthComponent>();
                    if (hitBody && teamFilter.teamIndex != TeamIndex.None && TeamComponent.GetObjectTeam(hitBody.gameObject) == teamFilter.teamIndex) continue;
                    ProjectileImpactExplosion explosion = GetComponent<ProjectileImpactExplosion>();
                    if (explosion) explosion.OnProjectileImpact(hit.collider, hit.point, hit.normal);
                    break;
                }
            }
            lastPosition = transform.position;
        }
    }

    public class ProjectileDamage : MonoBehaviour
    {
        public float damage;
        public bool crit;
        public float force;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType = DamageType.Generic;
    }

    /// <summary>Flies the projectile forward at desiredForwardSpeed (its rigidbody's velocity, or
    /// its transform without one); it is destroyed when its lifetime is over.</summary>
    public class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed;
        public float lifetime = 5f;
        public bool updateAfterFiring;
        protected float stopwatch;
        Rigidbody body;

        protected virtual void Awake() { body = GetComponent<Rigidbody>(); }

        protected virtual void Start() { SetForwardSpeed(desiredForwardSpeed); }

        protected virtual void FixedUpdate()
        {
            if (updateAfterFiring) SetForwardSpeed(desiredForwardSpeed);
            if (!body) transform.position += transform.forward * desiredForwardSpeed * Time.fixedDeltaTime;
            stopwatch += Time.fixedDeltaTime;
            if (stopwatch > lifetime) Destroy(gameObject);
        }

        protected void SetForwardSpeed(float speed)
        {
            if (body) body.velocity = transform.forward * speed;
        }
    }

    /// <summary>Explodes (a blast for the projectile's damage, team and owner, and the explosion
    /// effect) on impact, lifetimeAfterImpact after it, or when its lifetime runs out.</summary>
    public class ProjectileImpactExplosion : MonoBehaviour
    {
        public GameObject explosionEffect;
        public NetworkSoundEventDef lifetimeExpiredSound;
        public float lifetime = 1f;
        public float lifetimeAfterImpact;
        public bool destroyOnEnemy = true;
        public bool destroyOnWorld;
        public float blastRadius = 1f;
        public float blastDamageCoefficient = 1f;
        public float blastProcCoefficient = 1f;
        public BlastAttack.FalloffModel falloffModel = BlastAttack.FalloffModel.Linear;
        public Vector3 bonusBlastForce;
        float stopwatch;
        float stopwatchAfterImpact;
        bool hasImpact;
        bool hasDetonated;

        void FixedUpdate()
        {
            if (!NetworkServer.active || hasDetonated) return;
            stopwatch += Time.fixedDeltaTime;
            if (hasImpact)
            {
                stopwatchAfterImpact += Time.fixedDeltaTime;
                if (stopwatchAfterImpact >= lifetimeAfterImpact) Detonate();
            }
            else if (stopwatch >= lifetime)
            {
                if (lifetimeExpiredSound) Audio.PointSoundManager.EmitSoundLocal(lifetimeExpiredSound.eventName, transform.position);
                Detonate();
            }
        }

        /// <summary>The projectile ran into a collider (a body's, or the world's).</summary>
        public void OnProjectileImpact(Collider collider, Vector3 point, Vector3 normal)
        {
            if (!NetworkServer.active || hasImpact || hasDetonated) return;
            HurtBox hurtBox = collider.GetComponent<HurtBox>();
            bool isEnemy = hurtBox || collider.GetComponentInParent<HealthComponent>();
            if (isEnemy ? !destroyOnEnemy : !destroyOnWorld) return;
            hasImpact = true;
            transform.position = point;
            Rigidbody rb = GetComponent<Rigidbody>();
            if (rb) rb.velocity = Vector3.zero;
            if (lifetimeAfterImpact <= 0f) Detonate();
        }

        void Detonate()
        {
            hasDetonated = true;
            ProjectileController controller = GetComponent<ProjectileController>();
            ProjectileDamage damage = GetComponent<ProjectileDamage>();
            if (explosionEffect) EffectManager.SpawnEffect(explosionEffect, new EffectData { origin = transform.position, rotation = transform.rotation, scale = blastRadius }, true);
            if (damage)
            {
                new BlastAttack
                {
                    attacker = controller ? controller.owner : null,
                    inflictor = gameObject,
                    teamIndex = controller && controller.teamFilter ? controller.teamFilter.teamIndex : TeamIndex.None,
                    position = transform.position,
                    radius = blastRadius,
                    baseDamage = damage.damage * blastDamageCoefficient,
                    baseForce = damage.force,
                    bonusForce = bonusBlastForce,
                    crit = damage.crit,
                    damageType = damage.damageType,
                    damageColorIndex = damage.damageColorIndex,
                    procCoefficient = blastProcCoefficient * (controller ? controller.procCoefficient : 1f),
                    procChainMask = controller ? controller.procChainMask : default,
                    falloffModel = falloffModel,
                }.Fire();
            }
            Destroy(gameObject);
        }
    }
}

/*
 * Makes worm segments fire projectiles at a target in a relay. The main segment re-arms itself
 * every step, while each other segment is armed by the previous one through toTrigger. An armed
 * segment above ground counts its timer down at attack speed, then fires once, resets the timer
 * and arms its successor.
 */
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;


namespace PriraTix
{
    public class WormFiringSegment : MonoBehaviour
    {
        private void FixedUpdate()
        {
            if (this.isMainSegment && !this.isTriggered)
            {
                this.isTriggered = true;
            }
            if (!this.isTriggered || this.bodyPositions.underground || !this.projectilePrefab || !this.characterBody || !this.target)
            {
                return;
            }
            // Attack speed scales the countdown: at attack speed 2, an 8 s timerMax elapses in 4
            // s.
            this.timer -= Time.fixedDeltaTime * this.characterBody.attackSpeed;
            if (this.timer <= 0f)
            {
                this.isTriggered = false;
                this.timer = this.timerMax;
                // Only the projectile is server-only; the timer reset and the arming of the next
                // segment run on every instance.
                if (NetworkServer.active && this.projectilePrefab)
                {
                    FireProjectileInfo fireProjectileInfo = new FireProjectileInfo
                    {
                        owner = this.characterBody.gameObject,
                        position = base.transform.position,
                        rotation = Util.QuaternionSafeLookRotation(this.target.transform.position - base.transform.position),
                        projectilePrefab = this.projectilePrefab,
                        useFuseOverride = false,
                        useSpeedOverride = false,
                        damage = this.characterBody.damage * 3f,
                        force = 2f
                    };
                    ProjectileManager.instance.FireProjectile(fireProjectileInfo);
                }
                if (this.toTrigger)
                {
                    this.toTrigger.isTriggered = true;
                }
            }
        }

        public GameObject projectilePrefab;

        public GameObject target;

        public CharacterBody characterBody;

        public WormBodyPositions2 bodyPositions;

        public float timerMax = 8f;

        /// <summary>
        /// Delay before the first shot; after each shot the timer resets to timerMax.
        /// </summary>
        public float timer = 0.5f;

        public bool isTriggered;

        public bool isMainSegment;

        public WormFiringSegment toTrigger;
    }
}

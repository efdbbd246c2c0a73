/*
 * Spawns copies of a character from a spawn card at a spawn point or at this object's transform,
 * either once per Begin call or repeatedly from a FixedUpdate timer. Each Begin decrements
 * toSpawn; reaching zero disables the component, which stops the timer, and can also destroy the
 * object. A static random generator is shared by every spawner.
 */
using UnityEngine;
using UnityEngine.Networking;
using RoR2;
using RoR2.Orbs;

namespace PriraTix
{
    public class SpontaneousCharacterSpawner : MonoBehaviour
    {
        /// <summary>
        /// Because this is static, all spawners share one generator, created by the first Begin
        /// that runs.
        /// </summary>
        public static Xoroshiro128Plus rng;
        [Header("Spawn Count")]
        public int toSpawn = 1;

        [Header("Spawn Data")]
        [Tooltip("If not set, will spawn at transform of this component")]
        public Transform spawnPoint;
        public CharacterSpawnCard spawnCard;
        public DirectorPlacementRule.PlacementMode placementMode;
        public float minSpawnDistance = 0f;
        public float maxSpawnDistance = 15f;
        public bool spawnOnTimer;

        [Header("Spawn Timer")]
        public float spawnTime = 5.0f;
        /// <summary>
        /// The stopwatch starts at zero, so with spawnOnTimer the first spawn happens on the first
        /// physics step; for example, spawnTime 5 and toSpawn 3 spawn at about 0, 5 and 10 seconds.
        /// </summary>
        private float spawnStopwatch;

        public bool destroyOnLastSpawn;
        public void Begin()
        {
            if (rng == null)
            {
                rng = new Xoroshiro128Plus((ulong)(UnityEngine.Random.Range(float.MinValue, float.MaxValue)));
            }

            Vector3 position;
            Quaternion rotation;
            
            if (spawnPoint)
            {
                position = spawnPoint.position;
                rotation = spawnPoint.rotation;
            }
            else
            {
                position = transform.position;
                rotation = transform.rotation;
            }

            //Setup arguments for spawn
            var placementRule = new DirectorPlacementRule();
            placementRule.placementMode = placementMode;
            placementRule.position = position;
            placementRule.minDistance = minSpawnDistance;
            placementRule.maxDistance = maxSpawnDistance;
            placementRule.preventOverhead = false;
            // The placement rule and shared generator are packed into the request, which is handed
            // to the spawn card along with the explicit position and rotation.
            var spawnRequest = new DirectorSpawnRequest(spawnCard, placementRule, rng);

            //Spawn
            var spawnResult = new SpawnCard.SpawnResult();
            spawnCard.Spawn(position, rotation, spawnRequest, ref spawnResult);

            //If done spawning all characters, disable
            toSpawn--;
            // Disabling the component stops Unity from calling FixedUpdate, which ends timed
            // spawning.
            if (toSpawn <= 0)
            {
                enabled = false;
                if (destroyOnLastSpawn)
                {
                    UnityEngine.Object.Destroy(gameObject);
                }
            }
        }

        public void FixedUpdate()
        {
            if (spawnOnTimer)
            {
                spawnStopwatch -= Time.fixedDeltaTime;
                // The stopwatch is reset before Begin, so the interval is measured from one spawn
                // to the next.
                if (spawnStopwatch <= 0f)
                {
                    spawnStopwatch = spawnTime;
                    Begin();
                }
            }
        }
    }
}

/*
 * Spawns characters from a CharacterSpawnCard, either when Begin is called or every spawnTime
 * seconds from FixedUpdate when spawnOnTimer is set. Each spawn uses spawnPoint or, without one,
 * this object's transform, and counts down toSpawn. At zero the component disables itself, which
 * stops the timer, and it can also destroy its object.
 */
using System;
using RoR2;
using UnityEngine;

namespace PriraTix
{
    public class SpontaneousCharacterSpawner : MonoBehaviour
    {
        /// <summary>
        /// Shared by every spawner and seeded once, on the first Begin.
        /// </summary>
        public static Xoroshiro128Plus rng;

        [Header("Spawn Data")]
        [Tooltip("If not set, will spawn at transform of this component")]
        public Transform spawnPoint;
        public CharacterSpawnCard spawnCard;
        public DirectorPlacementRule.PlacementMode placementMode;
        public float minSpawnDistance;
        public float maxSpawnDistance = 15f;

        public bool spawnOnTimer;
        [Header("Spawn Timer")]
        public float spawnTime = 5f;
        /// <summary>
        /// Starts at zero, so with spawnOnTimer the first spawn happens on the first FixedUpdate.
        /// With toSpawn 3 and spawnTime 5, spawns come at about 0, 5 and 10 seconds, then the
        /// component disables.
        /// </summary>
        private float spawnStopwatch;

        [Header("Spawn Count")]
        public int toSpawn = 1;
        public bool destroyOnLastSpawn;

        public void Begin()
        {
            if (rng == null)
            {
                rng = new Xoroshiro128Plus((ulong)UnityEngine.Random.Range(float.MinValue, float.MaxValue));
            }
            Vector3 spawnPosition;
            Quaternion spawnRotation;
            if (spawnPoint)
            {
                spawnPosition = spawnPoint.position;
                spawnRotation = spawnPoint.rotation;
            }
            else
            {
                spawnPosition = transform.position;
                spawnRotation = transform.rotation;
            }
            DirectorPlacementRule placementRule = new DirectorPlacementRule
            {
                placementMode = placementMode,
                position = spawnPosition,
                minDistance = minSpawnDistance,
                maxDistance = maxSpawnDistance,
                preventOverhead = false
            };
            DirectorSpawnRequest request = new DirectorSpawnRequest(spawnCard, placementRule, rng);
            SpawnCard.SpawnResult spawnResult = default;
            // Calls the card's Spawn directly with the request rather than going through a
            // director.
            spawnCard.Spawn(spawnPosition, spawnRotation, request, ref spawnResult);

            toSpawn -= 1;
            if(!(toSpawn > 0))
            {
                enabled = false;
                if (destroyOnLastSpawn)
                {
                    Destroy(gameObject);
                }
            }
        }

        public void FixedUpdate()
        {
            if (spawnOnTimer)
            {
                spawnStopwatch -= Time.fixedDeltaTime;
                if (spawnStopwatch <= 0f)
                {
                    spawnStopwatch = spawnTime;
                    Begin();
                }
            }
        }


    }
}

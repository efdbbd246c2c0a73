/*
 * Scatters prefab copies on the ground around this object by casting rays straight down from
 * random points in a horizontal circle and spawning a copy at each hit that is not too steep.
 * Place appends each copy to placedObjects, and DestroyChildren empties that list while destroying
 * the copies. rng is kept between calls so that iterateSeed can continue one seed chain.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace PriraTix
{
	public class PlantPlacer : MonoBehaviour
	{
		public void Start() => Place();
		
		[Tooltip("Path to prefab to use if prefab is null.")]
		public string plantAddress = "";
		
		[Tooltip("Seed to use for generation. Will be random, if none is provided(Only at runtime)")]
		public ulong seed = 0;
		
		[Tooltip("If enabled, the seed will change before it is used. (Unchecking will garantee the same seed will be used for future generation)")]
		public bool iterateSeed = false;
		
		[Tooltip("How many prefabs to place")]
		public int toPlace = 5;
		
		[Tooltip("Prefab to use. If null, will try to load from path instead.")]
		public GameObject plantPrefab = null;
		
		[Tooltip("Maximum distance to cast downward when placing prefabs")]
		public float maxCastRange = 20;
		
		[Tooltip("Radius to place prefabs in.")]
		public float radius = 10;
		
		[Tooltip("Steepest angle the prefab will be placed on.")]
		[Range(0, 90)]
		public float maxSlope = 35;
		
		[Tooltip("Maximum angle the prefab will randomly oriented to.")]
		public float maxPrefabAngle = 5;
		
		[Tooltip("How far down to shift the prefab into the ground.")]
		public float placementDepth = 0.1f;
		
		[Tooltip("If checked, the placed prefabs will be parented to the object the raycast hits")]
		public bool anchorToDestination = false;
		
		public List<GameObject> placedObjects = new List<GameObject>();
		
		private Xoroshiro128Plus rng;
		
		public void DestroyChildren()
		{
			PlasmaLog.Log("Destroying plants");
			while (placedObjects.Count > 0)
			{
				GameObject plant = placedObjects[0];
				// Destroy does not work outside play mode, so the editor path uses
				// DestroyImmediate.
				if (!Application.isEditor)
				{
					placedObjects.Remove(plant);
					Destroy(plant);
				}
				else
				{
					placedObjects.Remove(plant);
					DestroyImmediate(plant);
				}
			}
			placedObjects.Remove(gameObject);
		}
		
		public void Place()
		{
			PlasmaLog.Log("Placing plants");
			// A zero seed is replaced by tenths of a second since startup times the instance ID,
			// e.g. 2.5 s gives 25 times the ID.
			if (seed == 0)
			{
				seed = ((ulong)(Time.realtimeSinceStartup * 10)) * ((ulong)(gameObject.GetInstanceID()));
			}
			// With iterateSeed, the next value of the kept generator becomes the seed, so each
			// call gives a different layout that can still be reproduced.
			if (iterateSeed)
			{
				if (rng == null)
				{
					rng = new Xoroshiro128Plus(seed);
				}
				seed = rng.Next();
			}
			rng = new Xoroshiro128Plus(seed);
			if (!plantPrefab && plantAddress != "")
			{
				plantPrefab = Addressables.LoadAssetAsync<GameObject>(plantAddress).WaitForCompletion();
			}
			for (int i = 0; i < toPlace; i++)
			{
				// All five values are drawn on every attempt, hit or miss, which keeps a seed's
				// sequence fixed. E.g. angle π/2, pos 0.5 and radius 10 cast from x+5, z+0.
				float angle = rng.RangeFloat(0, 6.28318f);
				float pos = rng.RangeFloat(0, 1f);
				float angley = rng.RangeFloat(0, 360);
				float anglex = rng.RangeFloat(-maxPrefabAngle, maxPrefabAngle);
				float angleZ = rng.RangeFloat(-maxPrefabAngle, maxPrefabAngle);
				// A miss, or a surface normal tilted maxSlope degrees or more from up, skips the
				// attempt, so fewer than toPlace copies can appear.
				if (Physics.Raycast(new Vector3(transform.position.x + Mathf.Sin(angle) * radius * pos, transform.position.y, transform.position.z + Mathf.Cos(angle) * radius * pos), Vector3.down, out RaycastHit hit,maxCastRange, -1, QueryTriggerInteraction.Ignore) && Vector3.Angle(hit.normal, Vector3.up) < maxSlope)
				{
					// The copy is sunk placementDepth into the ground and aligned to the surface
					// normal. It is then turned in its own space by a random yaw and by tilts of
					// up to maxPrefabAngle.
					GameObject plant = Instantiate(plantPrefab, new Vector3(hit.point.x, hit.point.y - placementDepth, hit.point.z), Quaternion.FromToRotation(Vector3.up, hit.normal));
					plant.transform.Rotate(new Vector3(anglex, angley, angleZ));
					if (anchorToDestination && hit.collider)
					{
						plant.transform.SetParent(hit.collider.transform);
					}
					else
					{
						plant.transform.SetParent(transform, true);
					}
					placedObjects.Add(plant);
				}
			}
		}
		private void OnDrawGizmosSelected()
		{
			Gizmos.color = Color.green;
			// Outlines the circle at this height and again maxCastRange below, joined by vertical
			// lines, in steps of about a thirty-second of a turn.
			for (float angle = 0; angle <= 6.28318f; angle += 0.19634f)
			{
				var previousAngle = angle - 0.19634f;
				Gizmos.DrawLine(new Vector3(transform.position.x + Mathf.Sin(previousAngle) * radius, transform.position.y, transform.position.z + Mathf.Cos(previousAngle) * radius), new Vector3(transform.position.x + Mathf.Sin(angle) * radius, transform.position.y, transform.position.z + Mathf.Cos(angle) * radius));
				Gizmos.DrawLine(new Vector3(transform.position.x + Mathf.Sin(previousAngle) * radius,transform.position.y - maxCastRange, transform.position.z + Mathf.Cos(previousAngle) * radius), new Vector3(transform.position.x + Mathf.Sin(angle) * radius, transform.position.y - maxCastRange, transform.position.z + Mathf.Cos(angle) * radius));
				Gizmos.DrawLine(new Vector3(transform.position.x + Mathf.Sin(angle) * radius, transform.position.y , transform.position.z + Mathf.Cos(angle) * radius), new Vector3(transform.position.x + Mathf.Sin(angle) * radius, transform.position.y - maxCastRange, transform.position.z + Mathf.Cos(angle) * radius));
			}
		}
	}
}

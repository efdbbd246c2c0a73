/*
 * Scatters copies of a prefab over the ground around this object, once, at Start. A seeded
 * generator makes the random draws repeat for a fixed seed. Each attempt picks a point in a disc
 * of the given radius and casts a ray straight down from this object's height. A copy is placed
 * only where the hit surface is flatter than maxSlope. Each copy is sunk by placementDepth,
 * aligned to the surface normal, given a random tilt and spin, and parented to this object.
 * OnDrawGizmosSelected draws that disc at the ray's start and end heights, joined by vertical
 * lines.
 */
using UnityEngine;

public class PlantPlacer : MonoBehaviour
{
    [Tooltip("Seed to use for generation. Will be random, if none is provided")]
    public ulong seed = 0uL;

    [Tooltip("Path to prefab to use if prefab is null.")]
    public string plantPath = "";

    [Tooltip("Prefab to use. If null, will try to load from path instead.")]
    public GameObject plantPrefab;

    [Tooltip("How many prefabs to place")]
    public int toPlace = 5;

    [Tooltip("Maximum distance to cast downward when placing prefabs")]
    public float maxCastRange = 20f;

    [Tooltip("Radius to place prefabs in.")]
    public float radius = 10f;

    [Tooltip("Steepest angle the prefab will be placed on.")]
    [Range(0f, 90f)]
    public float maxSlope = 35f;

    [Tooltip("Maximum angle the prefab will randomly oriented to.")]
    public float maxPrefabAngle = 5f;

    [Tooltip("How far down to shift the prefab into the ground.")]
    public float placementDepth = 0.1f;

    private Xoroshiro128Plus rng;

    private void Start()
    {
        // Zero means no seed was given. A seed is then built from tenths of a second since startup
        // times the instance ID: 12.34 s and ID 5000 give 123 × 5000 = 615000.
        if (seed == 0L)
        {
            seed = (ulong)(Time.realtimeSinceStartup * 10f) * (ulong)base.gameObject.GetInstanceID();
        }
        rng = new Xoroshiro128Plus(seed);
        // A prefab assigned in the inspector takes precedence. plantPath is only loaded when that
        // field is empty.
        if (!plantPrefab)
        {
            plantPrefab = Resources.Load<GameObject>(plantPath);
        }

        // toPlace counts attempts, not placements. An attempt whose ray misses or lands on too
        // steep a slope places nothing.
        for (int i = 0; i < toPlace; i++)
        {
            // angle is in radians over a full turn (2π ≈ 6.28318), and pos is a fraction of the
            // radius. All five values are drawn on every attempt, even failed ones, so the random
            // sequence does not depend on the terrain.
            float angle = rng.RangeFloat(0f, 6.28318f);
            float pos = rng.RangeFloat(0f, 1f);
            float angley = rng.RangeFloat(0f, 360f);
            // Tilt jitter on x and z within plus or minus maxPrefabAngle degrees; angley is a free
            // spin about y.
            float anglex = rng.RangeFloat(-maxPrefabAngle, maxPrefabAngle);
            float angleZ = rng.RangeFloat(-maxPrefabAngle, maxPrefabAngle);

            // The ray starts at this object's height, offset by sin and cos of angle times radius
            // times pos. For example, angle 0 and pos 0.5 with radius 10 start it 5 units along
            // +z. It hits every layer and ignores triggers. A hit is kept only if its normal is
            // less than maxSlope degrees from up.
            if (Physics.Raycast(new Vector3(base.transform.position.x + Mathf.Sin(angle) * radius * pos, base.transform.position.y, base.transform.position.z + Mathf.Cos(angle) * radius * pos), Vector3.down, out var hitInfo, maxCastRange, -1, QueryTriggerInteraction.Ignore) && Vector3.Angle(hitInfo.normal, Vector3.up) < maxSlope)
            {
                // The base rotation turns the prefab's up axis onto the surface normal. The tilt
                // and spin below are applied on top of it, in local space.
                GameObject plant = Object.Instantiate(plantPrefab, new Vector3(hitInfo.point.x, hitInfo.point.y - placementDepth, hitInfo.point.z), Quaternion.FromToRotation(Vector3.up, hitInfo.normal));
                plant.transform.Rotate(new Vector3(anglex, angley, angleZ));
                // worldPositionStays is true, so parenting keeps the placed position and rotation.
                plant.transform.SetParent(base.transform, true);
            }
        }
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.green;
        // Each step is 0.19634 rad, one 32nd of a full turn. A step draws one segment of the top
        // circle, one of the bottom circle and one vertical line. The first segment starts at a
        // negative angle, so the circles close.
        for (float angle = 0f; angle <= 6.28318f; angle += 0.19634f)
        {
            float previousAngle = angle - 0.19634f;
            Gizmos.DrawLine(new Vector3(base.transform.position.x + Mathf.Sin(previousAngle) * radius, base.transform.position.y, base.transform.position.z + Mathf.Cos(previousAngle) * radius), new Vector3(base.transform.position.x + Mathf.Sin(angle) * radius, base.transform.position.y, base.transform.position.z + Mathf.Cos(angle) * radius));
            Gizmos.DrawLine(new Vector3(base.transform.position.x + Mathf.Sin(previousAngle) * radius, base.transform.position.y - maxCastRange, base.transform.position.z + Mathf.Cos(previousAngle) * radius), new Vector3(base.transform.position.x + Mathf.Sin(angle) * radius, base.transform.position.y - maxCastRange, base.transform.position.z + Mathf.Cos(angle) * radius));
            Gizmos.DrawLine(new Vector3(base.transform.position.x + Mathf.Sin(angle) * radius, base.transform.position.y, base.transform.position.z + Mathf.Cos(angle) * radius), new Vector3(base.transform.position.x + Mathf.Sin(angle) * radius, base.transform.position.y - maxCastRange, base.transform.position.z + Mathf.Cos(angle) * radius));
        }
    }
}

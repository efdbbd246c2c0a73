/*
 * Fires a projectile from this segment at target, in a chain where each shot arms the next
 * segment. A main segment re-arms itself every step. An armed segment counts its timer down only
 * while the body is above ground. When the timer runs out, the segment disarms, resets to
 * timerMax, fires on the server and arms toTrigger. The next segment fires when its own timer runs
 * out: after 0.5 s the first time, after timerMax later on.
 */
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

public class WormFiringSegment : MonoBehaviour
{
    public float timerMax = 8f;

    /// <summary>
    /// Starts at 0.5, so a segment's first shot comes soon after it is armed; later shots wait
    /// timerMax.
    /// </summary>
    public float timer = 0.5f;

    public GameObject projectilePrefab;

    public GameObject target;

    public CharacterBody characterBody;

    public WormBodyPositions2 bodyPositions;

    public bool isTriggered;

    public bool isMainSegment;

    public WormFiringSegment toTrigger;

    private void FixedUpdate()
    {
        // A main segment never stays disarmed, so it fires every timerMax seconds while the
        // conditions below hold.
        if (isMainSegment && !isTriggered)
        {
            isTriggered = true;
        }
        // The conditions are checked before counting, so the timer pauses rather than resets while
        // the body is underground or a reference is missing.
        if (isTriggered && !bodyPositions.underground && projectilePrefab && characterBody && target)
        {
            timer -= Time.fixedDeltaTime;
            if (timer <= 0f)
            {
                isTriggered = false;
                timer = timerMax;

                // Only the server creates the projectile, but every peer still runs the timer and
                // passes the trigger on.
                if (NetworkServer.active && projectilePrefab)
                {
                    FireProjectileInfo fireProjectileInfo = default(FireProjectileInfo);
                    fireProjectileInfo.owner = characterBody.gameObject;
                    fireProjectileInfo.position = base.transform.position;
                    // Aims from this segment straight at target's position.
                    fireProjectileInfo.rotation = Util.QuaternionSafeLookRotation(target.transform.position - base.transform.position);
                    fireProjectileInfo.projectilePrefab = projectilePrefab;
                    fireProjectileInfo.useFuseOverride = false;
                    fireProjectileInfo.useSpeedOverride = false;
                    // Damage is twice the body's damage stat: 12 gives 24.
                    fireProjectileInfo.damage = characterBody.damage * 2f;
                    fireProjectileInfo.force = 2f;
                    ProjectileManager.instance.FireProjectile(fireProjectileInfo);
                }
                if (toTrigger)
                {
                    // The next segment is armed on every peer, even where no shot was fired.
                    toTrigger.isTriggered = true;
                }
            }
        }
    }
}

using RoR2;
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Networking;

namespace PriraTix;
/// <summary>
/// Rotates the Terminus island.<br/>
/// On startup, picks a random rotation.<br/>
/// Also handles spawning the center pedestal.<br/>
/// </summary>
public class RandomIslandController : NetworkBehaviour
{
	public SatelliteEventController eventController;
	
	public GameObject pedestalPrefab;
	
	public GameObject spawnTarget;

	[SyncVar(hook = "OnSetRotationClient")]
	public float rotation;

	/// <summary>
	/// Stores the synced angle and applies it as the local z rotation.
	/// </summary>
	public void OnSetRotationClient(float rotation)
	{
		PlasmaLog.LogWarn("RandomIslandController: Synchronising rotation to " + rotation.ToString());
		Networkrotation = rotation;
		var euler = base.transform.localEulerAngles;
		euler.z = rotation;
		base.transform.localEulerAngles = euler;
	}

	public void Start()
	{
		// Only the server rolls the rotation and spawns the pedestal; clients get the angle
		// through the sync variable.
		if (!NetworkServer.active || !Run.instance)
		{
			return;
		}
		
		Vector3 cacheEulers = base.transform.localEulerAngles;
		// The stage generator is used, so the angle depends on the run's seed.
		Networkrotation = Run.instance.stageRng.RangeFloat(0, 360);
		cacheEulers.z = rotation;
		base.transform.localEulerAngles = cacheEulers;
		
		
		if (pedestalPrefab && spawnTarget)
		{
			GameObject pedestal = UnityEngine.Object.Instantiate(pedestalPrefab, spawnTarget.transform.position, spawnTarget.transform.rotation);
			// The pedestal has to be spawned on the network to exist on clients, and is then
			// registered with the event controller.
			NetworkServer.Spawn(pedestal);
			if (eventController && pedestal.GetComponent<SlumberingPedestalInteraction>())
			{
				eventController.pedestals.Add(pedestal.GetComponent<SlumberingPedestalInteraction>());
				return;
			}
			PlasmaLog.LogWarn("RandomIslandController: eventController is missing, or prefab does not have SlumberingPedestalInteraction!");
			return;
		}
		PlasmaLog.LogWarn("RandomIslandController: pedestalPrefab or spawnTarget is missing!");
		return;
	}

	public float Networkrotation
	{
		get
		{
			return rotation;
		}
		[param: In]
		set
		{
			// Dirty bit 1 marks this as the first sync variable.
			SetSyncVar<float>(value, ref rotation, 1U);
		}
	}

	/// <summary>
	/// A full send writes only the angle. A delta send writes the dirty mask, then the angle if
	/// bit 1 is set. This layout must match OnDeserialize.
	/// </summary>
	public override bool OnSerialize(NetworkWriter writer, bool forceAll)
	{
		if (forceAll)
		{
			writer.Write(rotation);
			return true;
		}
		writer.WritePackedUInt32(base.syncVarDirtyBits);
		if ((base.syncVarDirtyBits & 1U) != 0U)
		{
			writer.Write(rotation);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Clients apply every angle they read, the first one included, since Start leaves the
	/// island alone on clients.
	/// </summary>
	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{
		if (initialState || (reader.ReadPackedUInt32() & 1U) != 0U)
		{
			OnSetRotationClient(reader.ReadSingle());
		}
	}
}

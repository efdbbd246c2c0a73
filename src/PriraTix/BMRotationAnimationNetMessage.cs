using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using R2API.Networking.Interfaces;

namespace PriraTix;
/// <summary>
/// Server -> Client message that sets the Brass Monolith's rotating part to the server's rotation.
/// </summary>
public class BMRotationAnimationNetMessage : INetMessage, ISerializableObject
{
	public Transform targetTransform;
	public Quaternion rotation;

	public void Deserialize(NetworkReader reader)
	{
		targetTransform = reader.ReadTransform();
		rotation = reader.ReadQuaternion();
	}

	public void OnReceived()
	{
		// The server already holds the rotation; a transform missing on this client is skipped.
		if (NetworkServer.active || !targetTransform)
		{
			return;
		}
		targetTransform.rotation = rotation;
	}

	public void Serialize(NetworkWriter writer)
	{
		writer.Write(targetTransform);
		writer.Write(rotation);
	}
}

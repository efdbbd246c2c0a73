/*
 * Puts a shared, modified material onto an optional Renderer and/or Decal, chosen by
 * modificationType, then removes itself. Each material is copied once from a stock game prefab,
 * given a new ramp texture or a new colour, and cached in a static field. Every later instance
 * reuses that same copy.
 */
using System;
using System.Runtime.CompilerServices;
using ThreeEyedGames;
using UnityEngine;
namespace PriraTix
{

	[Obsolete("Use MaterialModificationSet instead")]
	public class HGMaterialSource : MonoBehaviour
	{
		public enum MaterialModificationType
		{
			None = -1,
			SanctumWispFire,
			IceShardDecal
		}

		public Renderer rendererTarget;

		public Decal decalTarget;

		public MaterialModificationType modificationType;

		private static Material matSanctumWispFire;

		private static Material matIceShardDecal;

		/// <summary>
		/// Calls OnEnable directly, so the material is applied as early as Awake.
		/// </summary>
		public void Awake()
		{
			OnEnable();
		}

		public void OnEnable()
		{
			// With None, material stays null and no target is touched.
			Material material = null;
			switch (modificationType)
			{
				case MaterialModificationType.SanctumWispFire:
					// Copies the material only on first use; later instances reuse the cached
					// copy.
					if (!matSanctumWispFire)
					{
						matSanctumWispFire = UnityEngine.Object.Instantiate<Material>(Resources.Load<GameObject>("prefabs/characterbodies/GreaterWispBody")
							.transform.GetChild(0)
							.GetChild(0)
							.GetChild(2)
							.GetComponent<ParticleSystemRenderer>()
							.material);
						matSanctumWispFire.SetTexture("_RemapTex", VF2ContentPackProvider.sanctumWispFireRamp);
					}
					material = matSanctumWispFire;
					break;
				case MaterialModificationType.IceShardDecal:
					if (!matIceShardDecal)
					{
						// Instantiating the material means SetColor alters only the copy, not the
						// decal material on the pod prefab.
						matIceShardDecal = UnityEngine.Object.Instantiate<Material>(Resources.Load<GameObject>("prefabs/networkedobjects/survivorpod")
							.GetComponentInChildren<Decal>()
							.Material);
						matIceShardDecal.SetColor("_Color", new Color32(111, 161, 255, byte.MaxValue));
					}
					material = matIceShardDecal;
					break;
			}
			if (material != null)
			{
				if (rendererTarget)
				{
					rendererTarget.SetMaterials(new Material[1] { material }, 1);
				}
				if (decalTarget)
				{
					decalTarget.Material = material;
				}
			}
			// Destroys only this component; the targets keep the assigned material.
			UnityEngine.Object.Destroy(this);
		}
	}
}

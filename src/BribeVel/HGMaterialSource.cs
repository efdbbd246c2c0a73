/*
 * Swaps in a shared, lazily built material on a renderer and/or decal according to
 * modificationType, then destroys this component.
 */
using System;
using UnityEngine;
using RoR2;
using RoR2.UI;


namespace BribeVel
{
	public class HGMaterialSource : MonoBehaviour
	{
		public void Awake()
		{
			// Awake calls OnEnable, so the swap happens as soon as the component wakes.
			OnEnable();
		}
		public void OnEnable()
		{
			Material targetMaterial = null;
			switch(this.modificationType)
            {
				case MaterialModificationType.SanctumWispFire:
					// The cloned materials live in static fields, so the first build is reused by
					// every instance later.
					if(!matSanctumWispFire)
                    {
						matSanctumWispFire = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("prefabs/characterbodies/GreaterWispBody").transform.GetChild(0).GetChild(0).GetChild(2).GetComponent<ParticleSystemRenderer>().material);
						matSanctumWispFire.SetTexture("_RemapTex", VF2ContentPackProvider.sanctumWispFireRamp);
                    }
					targetMaterial = matSanctumWispFire;
					break;
				case MaterialModificationType.IceShardDecal:
					if (!matIceShardDecal)
					{
						// Clones the survivor pod's decal material and tints it with a fixed
						// color.
						matIceShardDecal = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("prefabs/networkedobjects/survivorpod").GetComponentInChildren<ThreeEyedGames.Decal>().Material);
						matIceShardDecal.SetColor("_Color", new Color32(111, 161, 255, 255));
					}
					targetMaterial = matIceShardDecal;
					break;
			}
			// None matches no case, so nothing is applied, but the component is still destroyed.
			if(targetMaterial != null)
            {
				if (rendererTarget)
				{
					rendererTarget.SetMaterials(new Material[] { targetMaterial }, 1);
				}

				if (decalTarget)
				{
					decalTarget.Material = targetMaterial;
				}
			}
			Destroy(this);
		}

		public enum MaterialModificationType
        {
			None = -1,
			SanctumWispFire = 0,
			IceShardDecal = 1
        }

		static private Material matSanctumWispFire;

		static private Material matIceShardDecal;

		public Renderer rendererTarget;

		public ThreeEyedGames.Decal decalTarget;

		public HGMaterialSource.MaterialModificationType modificationType;
	}
}

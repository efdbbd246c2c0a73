/*
 * In Awake it builds one material per modification set and applies them, then invokes action.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using RoR2;
using System.Collections.Generic;
using UnityEngine.Events;

namespace BribeVel
{
	public class LoadMaterialFromAdress : MonoBehaviour
	{
		private void Awake()
		{
			List<Material> materialList = new List<Material>();
			for (int i = 0; i < this.modifications.Length; i++)
			{
				// CreateMaterial caches per set, so instances that share a set share a material.
				materialList.Add(this.modifications[i].CreateMaterial());
			}
			// The trail and every target renderer get the full list.
			if (this.targetTrail)
			{
				this.targetTrail.SetMaterials(materialList);
			}
			if (this.targetCharacterModel)
			{
				// Renderer infos are paired by index up to the shorter length. Three materials and
				// two infos set only the first two.
				for (int j = 0; j < materialList.Count && j < this.targetCharacterModel.baseRendererInfos.Length; j++)
				{
					this.targetCharacterModel.baseRendererInfos[j].defaultMaterial = materialList[j];
				}
			}
			for (int j = 0; j < this.targetRenderers.Length; j++)
			{
				this.targetRenderers[j].SetMaterials(materialList);
			}
			this.action.Invoke();
		}


		public Renderer[] targetRenderers = new Renderer[0];

		[SerializeField]
		public MaterialModificationSet[] modifications = new MaterialModificationSet[0];

		public CharacterModel targetCharacterModel;

		public ParticleSystemRenderer targetTrail;

		public UnityEvent action;
	}
}

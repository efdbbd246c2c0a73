using UnityEngine;
using UnityEngine.AddressableAssets;
using RoR2;
using System.Collections.Generic;
using UnityEngine.Events;

namespace BribeVel
{
	/// <summary>
	/// Builds materials from the modification sets and applies them to the trail, model and
	/// renderers, then fires action.
	/// </summary>
	public class LoadMaterialFromAdress : MonoBehaviour
	{
		private void Awake()
		{
			List<Material> list = new List<Material>();
			for (int i = 0; i < this.modifications.Length; i++)
			{
				list.Add(this.modifications[i].CreateMaterial());
			}
			if (this.targetTrail)
			{
				this.targetTrail.SetMaterials(list);
			}
			if (this.targetCharacterModel)
			{
				// Pairs materials with renderer infos by index; any extras on either side are
				// ignored.
				for (int j = 0; j < list.Count && j < this.targetCharacterModel.baseRendererInfos.Length; j++)
				{
					this.targetCharacterModel.baseRendererInfos[j].defaultMaterial = list[j];
				}
			}
			Renderer[] array = this.targetRenderers;
			for (int j = 0; j < array.Length; j++)
			{
				array[j].SetMaterials(list);
			}
			// action must be assigned, since it is invoked without a null check.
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

/*
 * A material recipe asset. CreateMaterial loads a base material by address, clones it, and applies
 * parallel arrays of texture, float, int and color overrides, each matched by index to a property
 * name. The result is cached in outputMat, so every caller gets the same instance.
 */
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;


namespace PriraTix
{
	[CreateAssetMenu(fileName = "mmsBlank", menuName = "SyneRel/ForgottenRelics/MaterialModificationSet", order = 2)]
	public class MaterialModificationSet : ScriptableObject
	{
		public Material CreateMaterial()
		{
			if (!this.outputMat)
			{
				// WaitForCompletion blocks until the addressable load finishes. The clone keeps
				// the loaded asset unchanged.
				this.outputMat = UnityEngine.Object.Instantiate<Material>(Addressables.LoadAssetAsync<Material>(this.matAddress).WaitForCompletion());
				this.ModifyMaterial(ref this.outputMat);
			}
			return this.outputMat;
		}
		public void ModifyMaterial(ref Material mat)
		{
			// Addresses fill texture slots up to the shorter array. An empty address keeps the
			// serialized texture, and loaded textures overwrite the slots in this asset's array.
			for (int i = 0; i < this.textureReplacementAdress.Length && i < this.textureReplacements.Length; i++)
			{
				if (!string.IsNullOrEmpty(this.textureReplacementAdress[i]))
				{
					this.textureReplacements[i] = Addressables.LoadAssetAsync<Texture>(this.textureReplacementAdress[i]).WaitForCompletion();
				}
			}
			// Each value array's length drives its loop, so every names array must be at least as
			// long as its value array.
			for (int j = 0; j < this.textureReplacements.Length; j++)
			{
				mat.SetTexture(this.textureReplacementsNames[j], this.textureReplacements[j]);
				// Scale and offset apply only where both arrays reach the slot. With two textures,
				// one scale and two offsets, only slot 0 gets them.
				if (j < this.textureScaleReplacements.Length && j < this.textureOffsetReplacements.Length)
				{
					mat.SetTextureScale(this.textureReplacementsNames[j], this.textureScaleReplacements[j]);
					mat.SetTextureOffset(this.textureReplacementsNames[j], this.textureOffsetReplacements[j]);
				}
			}
			for (int k = 0; k < this.floatReplacements.Length; k++)
			{
				mat.SetFloat(this.floatReplacementsNames[k], this.floatReplacements[k]);
			}
			for (int l = 0; l < this.intReplacements.Length; l++)
			{
				mat.SetInt(this.intReplacementsNames[l], this.intReplacements[l]);
			}
			for (int m = 0; m < this.colorReplacements.Length; m++)
			{
				mat.SetColor(this.colorReplacementsNames[m], this.colorReplacements[m]);
			}
		}

		[SerializeField]
		public int[] intReplacements = new int[0];

		[SerializeField]
		public string[] intReplacementsNames = new string[0];

		[SerializeField]
		public float[] floatReplacements = new float[0];

		[SerializeField]
		public string[] floatReplacementsNames = new string[0];

		[SerializeField]
		public Color[] colorReplacements = new Color[0];

		[SerializeField]
		public string[] colorReplacementsNames = new string[0];

		[SerializeField]
		public string[] textureReplacementAdress = new string[0];

		[SerializeField]
		public Texture[] textureReplacements = new Texture[0];

		[SerializeField]
		public Vector2[] textureScaleReplacements = new Vector2[0];

		[SerializeField]
		public Vector2[] textureOffsetReplacements = new Vector2[0];

		[SerializeField]
		public string[] textureReplacementsNames = new string[0];

		[SerializeField]
		public string materialName;

		[SerializeField]
		public string matAddress;

		public Material outputMat;


	}

}

/*
 * Builds an item display rule set so that five Affix equipments show attached prefabs on a model's
 * Head child, then assigns that set to the model. Follower prefabs are loaded synchronously from
 * Addressables by key, once per rule.
 */
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using System.Collections.Generic;

namespace PriraTix;
public class SanctumWispItemDisplays
{
	/// <summary>
	/// This list is static and is never cleared here. It outlives a single call, so every set built
	/// afterwards also carries the groups from earlier calls.
	/// </summary>
	public static List<ItemDisplayRuleSet.KeyAssetRuleGroup> list = new List<ItemDisplayRuleSet.KeyAssetRuleGroup>();

	public static void RegisterDisplays(CharacterModel model)
	{
		// A fresh set is created on each call; nothing here reuses an earlier one.
		ItemDisplayRuleSet set = ScriptableObject.CreateInstance<ItemDisplayRuleSet>();
		set.name = "idrsSanctumWisp";
		
		// Each group pairs a key asset with the rules drawn when a model holds that equipment. The
		// two rules here mirror each other: the second negates the x position and x scale and uses
		// 30 instead of 330 degrees of z rotation.
		list.Add(new ItemDisplayRuleSet.KeyAssetRuleGroup
		{
			keyAsset = LegacyResourcesAPI.Load<EquipmentDef>("EquipmentDefs/AffixRed"),
			displayRuleGroup = new DisplayRuleGroup
			{
				rules = new ItemDisplayRule[]
				{
					new ItemDisplayRule
					{
						// ParentedPrefab attaches a copy of followerPrefab under the model's child
						// named Head, with the given local pose; LimbFlags.None hides no limbs.
						ruleType = ItemDisplayRuleType.ParentedPrefab,
						followerPrefab = Addressables.LoadAssetAsync<GameObject>("880352d2f519466409abd39061d75b79").WaitForCompletion(),
						childName = "Head",
						localPos = new Vector3(-0.0070785f, 0.0021985f, 0.0038515f),
						localAngles = new Vector3(0f, 180f, 330f),
						localScale = new Vector3(0.0032749f, 0.0032749f, 0.0032749f),
						limbMask = LimbFlags.None
					},
					new ItemDisplayRule
					{
						ruleType = ItemDisplayRuleType.ParentedPrefab,
						followerPrefab = Addressables.LoadAssetAsync<GameObject>("880352d2f519466409abd39061d75b79").WaitForCompletion(),
						childName = "Head",
						localPos = new Vector3(0.0070785f, 0.0021985f, 0.0038515f),
						localAngles = new Vector3(0f, 180f, 30f),
						localScale = new Vector3(-0.0032749f, 0.0032749f, 0.0032749f),
						limbMask = LimbFlags.None
					}
				}
			}
		});
		list.Add(new ItemDisplayRuleSet.KeyAssetRuleGroup
		{
			keyAsset = LegacyResourcesAPI.Load<EquipmentDef>("EquipmentDefs/AffixBlue"),
			displayRuleGroup = new DisplayRuleGroup
			{
				rules = new ItemDisplayRule[]
				{
					new ItemDisplayRule
					{
						// Two placements of the same prefab at slightly different height, depth
						// and pitch.
						ruleType = ItemDisplayRuleType.ParentedPrefab,
						followerPrefab = Addressables.LoadAssetAsync<GameObject>("01c99be16781ea64cb7c24f1ff1354d4").WaitForCompletion(),
						childName = "Head",
						localPos = new Vector3(0f, 0.0061927f, 0.0072139f),
						localAngles = new Vector3(323.1306f, 0f, 180f),
						localScale = new Vector3(0.005f, 0.005f, 0.005f),
						limbMask = LimbFlags.None
					},
					new ItemDisplayRule
					{
						ruleType = ItemDisplayRuleType.ParentedPrefab,
						followerPrefab = Addressables.LoadAssetAsync<GameObject>("01c99be16781ea64cb7c24f1ff1354d4").WaitForCompletion(),
						childName = "Head",
						localPos = new Vector3(0f, 0.0047773f, 0.0086019f),
						localAngles = new Vector3(343.8328f, 0f, 180f),
						localScale = new Vector3(0.005f, 0.005f, 0.005f),
						limbMask = LimbFlags.None
					}
				}
			}
		});
		list.Add(new ItemDisplayRuleSet.KeyAssetRuleGroup
		{
			keyAsset = LegacyResourcesAPI.Load<EquipmentDef>("EquipmentDefs/AffixWhite"),
			displayRuleGroup = new DisplayRuleGroup
			{
				rules = new ItemDisplayRule[]
				{
					new ItemDisplayRule
					{
						ruleType = ItemDisplayRuleType.ParentedPrefab,
						followerPrefab = Addressables.LoadAssetAsync<GameObject>("767a76f115c24384498eb6bed7decc4d").WaitForCompletion(),
						childName = "Head",
						localPos = new Vector3(0f, -0.0016259f, 0.013643f),
						localAngles = new Vector3(0f, 0f, 180f),
						localScale = new Vector3(0.0008246f, 0.0008246f, 0.0008246f),
						limbMask = LimbFlags.None
					}
				}
			}
		});
		list.Add(new ItemDisplayRuleSet.KeyAssetRuleGroup
		{
			keyAsset = LegacyResourcesAPI.Load<EquipmentDef>("EquipmentDefs/AffixPoison"),
			displayRuleGroup = new DisplayRuleGroup
			{
				rules = new ItemDisplayRule[]
				{
					new ItemDisplayRule
					{
						ruleType = ItemDisplayRuleType.ParentedPrefab,
						followerPrefab = Addressables.LoadAssetAsync<GameObject>("5071e940404ac11438977d61b4f37e5c").WaitForCompletion(),
						childName = "Head",
						localPos = new Vector3(0f, 0.0009352f, 0.0085494f),
						localAngles = new Vector3(4.99177f, 0f, 0f),
						localScale = new Vector3(0.0018f, 0.0018f, 0.0018f),
						limbMask = LimbFlags.None
					}
				}
			}
		});
		list.Add(new ItemDisplayRuleSet.KeyAssetRuleGroup
		{
			keyAsset = LegacyResourcesAPI.Load<EquipmentDef>("EquipmentDefs/AffixHaunted"),
			displayRuleGroup = new DisplayRuleGroup
			{
				rules = new ItemDisplayRule[]
				{
					new ItemDisplayRule
					{
						// The zero x and near-zero y place this rule on the head's local z axis,
						// in front of its pivot.
						ruleType = ItemDisplayRuleType.ParentedPrefab,
						followerPrefab = Addressables.LoadAssetAsync<GameObject>("f75c662c5bc0d744d8919219eeba482d").WaitForCompletion(),
						childName = "Head",
						localPos = new Vector3(0f, 0.0000001f, 0.0111788f),
						localAngles = new Vector3(-0.00001f, 180f, 180f),
						localScale = new Vector3(0.0016697f, 0.0016697f, 0.0016697f),
						limbMask = LimbFlags.None
					}
				}
			}
		});
		
		// ToArray copies the list as it stands, so later additions do not reach this set.
		set.keyAssetRuleGroups = list.ToArray();
		// Replaces whatever rule set the model had before.
		model.itemDisplayRuleSet = set;
		PlasmaLog.Log("Added idrs to model " + model.gameObject.name);
	}
}

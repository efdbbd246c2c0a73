/*
 * Adds no members to HGTextMeshProUGUI and behaves as its base.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using RoR2;
using RoR2.UI;

namespace BribeVel
{
	public class HGTextMeshProUGUI2 : HGTextMeshProUGUI
	{
	}
}

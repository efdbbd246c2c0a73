using System;
using System.Collections.Generic;
using RoR2;
using RoR2.Navigation;
using UnityEngine;

namespace PriraTix.GenerativeStage
{
	/// <summary>
	/// The file that holds the data for holding on to the map data. This is how generative map stuff is saved for the sake of building the nodegraph
	/// </summary>
	[Serializable]
	public class WorkingMapNodeData
	{
		
		/// <summary>
		/// Link target is given by its index into the node array passed to SetNodes.
		/// </summary>
		[Serializable] // For now, this specifically handles Node links
        public class MapNodeLinkData
        {
			[SerializeField]
			public int mapNodeDataIndex;
			[SerializeField]
			public float distanceScore;
			[SerializeField]
			public string gateName;
			[SerializeField]
			public int hullMask;
			[SerializeField]
			public int jumpHullMask;
			[SerializeField]
			public float minJumpHeight;
        }

		[SerializeField]
		public Vector3 position;							// these were copied right off the hopoo nodegraph class.
		[SerializeField]
		public List<MapNodeLinkData> links;
		[SerializeField]
		public HullMask forbiddenHulls;
		[SerializeField]
		public NodeFlags flags;
		[SerializeField]
		public string gate;

		/// <summary>
		/// Must equal this node's position in the array passed to SetNodes.
		/// </summary>
		[SerializeField]
		public int localIndex;
	}
}

using System;
using System.Collections.Generic;
using RoR2;
using RoR2.Navigation;
using UnityEngine;

namespace PriraTix.GenerativeStage
{
	
	/// <summary>
	/// The file that holds the data for a mapload. This is how generated nodegraphs are saved 
	/// </summary>
	[Serializable]
	public class StoredMapNodeData : ScriptableObject
	{
		
		/// <summary>
		/// Links point straight to the other node asset, not to an index.
		/// </summary>
		[Serializable] // For now, this specifically handles Node links
        public struct MapNodeLinkData
        {
			[SerializeReference]
			public StoredMapNodeData connectingNode;		// this could also be remade into indexes, but scriptable objects are small and easy to use.
			public float distanceScore;
			public string gateName;
			public int hullMask;
			public int jumpHullMask;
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
		public string gate;                           // string instead of GateIndex
	}
}

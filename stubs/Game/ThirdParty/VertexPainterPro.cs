// Stand-in for Vertex Painter Pro (namespace JBooth.VertexPainterPro), the painted-vertex-colour
// library the game's scenes use. VertexInstanceStream.Start is hookable (StandIn.Hooks, key
// "JBooth.VertexPainterPro.VertexInstanceStream::Start"); its own body applies the stored colour
// stream to the object's mesh and counts that it did. Not the library (see README).
using System;
using UnityEngine;

namespace JBooth.VertexPainterPro
{
    public class VertexInstanceStream : MonoBehaviour
    {
        /// <summary>The painted vertex colours.</summary>
        public Color[] colors = new Color[0];

        /// <summary>Stand-in only: how many times Start applied the stream.</summary>
        public int timesApplied { get; private set; }

        void Start() => StandIn.Hooks.Chain<Action<VertexInstanceStream>>(
            "JBooth.VertexPainterPro.VertexInstanceStream::Start", self => self.StartOrig())(this);

        void StartOrig()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            Mesh mesh = filter != null ? filter.sharedMesh : null;
            if (mesh == null)
            {
                Debug.LogError("VertexInstanceStream on " + name + " has no mesh to apply its stream to");
                return;
            }
            if (colors.Length == mesh.vertexCount) mesh.colors = (Color[])colors.Clone();
            timesApplied++;
        }
    }
}

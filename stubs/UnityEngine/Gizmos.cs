// Stand-in for the Unity engine (UnityEngine.CoreModule): Gizmos (editor-only drawing) and
// DynamicGI (global illumination updates). Nothing is drawn or lit. Not the engine (see README).
namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public static class DynamicGI
    {
        public static void UpdateEnvironment() { }
    }
}

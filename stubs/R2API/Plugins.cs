// Stand-in for R2API (modding API for the game): the R2API modules as BepInEx plug-ins, with the
// GUIDs the plug-in's [BepInDependency] lines name. Not the real library (see README). The
// stand-in Chainloader always lists them as installed.
using BepInEx;

namespace R2API
{
    [BepInPlugin(PluginGUID, "R2API.Prefab", "1.0.0")]
    public sealed class PrefabPlugin : BaseUnityPlugin
    {
        public const string PluginGUID = "com.bepis.r2api.prefab";
    }

    [BepInPlugin(PluginGUID, "R2API.Networking", "1.0.0")]
    public sealed class NetworkingPlugin : BaseUnityPlugin
    {
        public const string PluginGUID = "com.bepis.r2api.networking";
    }

    [BepInPlugin(PluginGUID, "R2API.Sound", "1.0.0")]
    public sealed class SoundPlugin : BaseUnityPlugin
    {
        public const string PluginGUID = "com.bepis.r2api.sound";
    }

    [BepInPlugin(PluginGUID, "R2API.ContentManagement", "1.0.0")]
    public sealed class ContentManagementPlugin : BaseUnityPlugin
    {
        public const string PluginGUID = "com.bepis.r2api.content_management";

        void Awake() => R2APIContentPackProvider.Hook();
    }
}

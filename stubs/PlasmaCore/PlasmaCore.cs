// Stand-in for PlasmaCore (a logging/utility library for the game's mods): PlasmaLog and
// PlasmaUtils. Not the real library (see README).
//
// PlasmaUtils.StubShaders rule: an asset bundle built without the game's shaders gives its
// materials placeholder ("stubbed") shaders named "StubbedShader/<path>"; the game's real shader
// is its legacy resource "shaders/<path>" (e.g. StubbedShader/fx/hgcloudremap ->
// shaders/fx/hgcloudremap, loaded with RoR2.LegacyResourcesAPI.Load<Shader>, the same way the
// plug-in loads hgcloudremap itself). Other materials are left as they are; a stubbed shader whose
// real one is not found is kept, with a warning.
using System;
using BepInEx.Logging;
using UnityEngine;
using UnityEngine.Networking;

namespace PlasmaCore
{
    public static class PlasmaLog
    {
        static ManualLogSource source;
        static ManualLogSource Source => source ?? (source = BepInEx.Logging.Logger.CreateLogSource("PlasmaCore"));

        // debug = true marks a diagnostic line (the callers pass it for step-by-step loading
        // traces): it is logged at Debug level instead of its own level, so a listener can leave
        // it out.
        public static void Log(object message, bool debug = false)
        {
            if (debug) Source.LogDebug(message);
            else Source.LogInfo(message);
        }

        public static void LogWarn(object message, bool debug = false)
        {
            if (debug) Source.LogDebug(message);
            else Source.LogWarning(message);
        }

        public static void LogError(object message) => Source.LogError(message);
    }

    public static class PlasmaUtils
    {
        const string StubbedPrefix = "StubbedShader/";

        /// <summary>Makes the prefab a network prefab: it gets a NetworkIdentity (and an asset id
        /// from its name) if it lacks one, and is registered with ClientScene.</summary>
        public static void RegisterNetworkPrefab(GameObject prefab)
        {
            if (!prefab)
            {
                PlasmaLog.LogError("PlasmaUtils.RegisterNetworkPrefab: the prefab is null.");
                return;
            }
            NetworkIdentity identity = prefab.GetComponent<NetworkIdentity>() ?? prefab.AddComponent<NetworkIdentity>();
            if (!identity.assetId.IsValid()) identity.SetAssetId(StandIn.Network.NewAssetId(prefab.name));
            ClientScene.RegisterPrefab(prefab);
        }

        /// <summary>Swaps each material's stubbed shader for the game's real one (rule above).</summary>
        public static void StubShaders(Material[] materials)
        {
            if (materials == null) return;
            foreach (Material material in materials)
            {
                if (!material || !material.shader) continue;
                string name = material.shader.name;
                if (!name.StartsWith(StubbedPrefix, StringComparison.OrdinalIgnoreCase)) continue;
                string path = "shaders/" + name.Substring(StubbedPrefix.Length);
                Shader real = RoR2.LegacyResourcesAPI.Load<Shader>(path);
                if (real) material.shader = real;
                else PlasmaLog.LogWarn("PlasmaUtils.StubShaders: no game shader " + path + " for material " + material.name);
            }
        }
    }
}

// Stand-in for BepInEx (plug-in loader): BepInEx.Bootstrap.Chainloader, the mod loader. Not the
// real library (see README). Stand-in host API (not BepInEx's):
//
//   Chainloader.Start(string configFolder, IEnumerable<string> pluginDllPaths, params Type[] preloadedPluginTypes)
//     - Paths.ConfigPath = configFolder (created if missing); each plug-in's Config and any
//       ConfigFile under Paths.ConfigPath is a .cfg file there.
//     - Installed plug-ins: the R2API stand-in modules (always: com.bepis.r2api.prefab,
//       .networking, .sound, .content_management), every [BepInPlugin] BaseUnityPlugin class in
//       the DLLs (Assembly.LoadFrom; an assembly already loaded with the same name is used as it
//       is), and the given plug-in types already loaded (e.g. typeof(LookingGlass.LookingGlassPlugin)
//       "installs" that stand-in plug-in).
//     - A plug-in whose hard dependency is not installed (or could not be loaded) is skipped with
//       an error log; a duplicate GUID is skipped too. Dependencies (hard and soft) load first.
//     - One manager GameObject "BepInEx_Manager" (DontDestroyOnLoad) gets each plug-in as a
//       component, in order: its Awake runs then, its Start on the next StandIn.Engine frame.
//       PluginInfos gets each plug-in's entry just before it is added.
//   Chainloader.Reset()  destroys the manager object (plug-ins get OnDisable/OnDestroy) and clears
//     PluginInfos, so Start can run again.
// The loader logs through the ManualLogSource "BepInEx" (see BepInEx.Logging.Logger.Listeners).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        /// <summary>The loaded plug-ins by GUID.</summary>
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
        public static GameObject ManagerObject { get; private set; }

        /// <summary>The library modules installed with the game (the R2API stand-in's plug-ins).</summary>
        static readonly Type[] installedLibraryPlugins =
        {
            typeof(R2API.PrefabPlugin),
            typeof(R2API.NetworkingPlugin),
            typeof(R2API.SoundPlugin),
            typeof(R2API.ContentManagementPlugin),
        };

        static bool started;

        public static void Start(string configFolder, IEnumerable<string> pluginDllPaths, params Type[] preloadedPluginTypes)
        {
            if (started) throw new InvalidOperationException("The chainloader has already started; call Chainloader.Reset() first.");
            started = true;
            ManualLogSource log = BepInEx.Logging.Logger.BepInExSource;

            Paths.ConfigPath = Path.GetFullPath(configFolder);
            Directory.CreateDirectory(Paths.ConfigPath);

            var candidates = new List<PluginInfo>();
            foreach (Type t in installedLibraryPlugins) candidates.Add(PluginInfo.FromType(t, t.Assembly.Location));
            foreach (string path in pluginDllPaths ?? Enumerable.Empty<string>())
            {
                Assembly assembly = LoadAssembly(path, log);
                if (assembly == null) continue;
                foreach (Type t in LoadableTypes(assembly).Where(IsPluginType).OrderBy(t => t.FullName, StringComparer.Ordinal))
                {
                    candidates.Add(PluginInfo.FromType(t, Path.GetFullPath(path)));
                }
            }
            foreach (Type t in preloadedPluginTypes ?? new Type[0])
            {
                if (!IsPluginType(t))
                {
                    log.LogError("Skipping type " + t.FullName + ": it is not a BaseUnityPlugin with a [BepInPlugin] attribute.");
                    continue;
                }
                candidates.Add(PluginInfo.FromType(t, t.Assembly.Location));
            }

            var byGuid = new Dictionary<string, PluginInfo>();
            foreach (PluginInfo info in candidates)
            {
                if (byGuid.ContainsKey(info.Metadata.GUID))
                {
                    log.LogWarning("Skipping [" + info + "] because a plugin with the GUID " + info.Metadata.GUID + " is already installed.");
                    continue;
                }
                byGuid[info.Metadata.GUID] = info;
            }

            var loadable = new Dictionary<string, bool>();
            foreach (PluginInfo info in byGuid.Values) CheckDependencies(info, byGuid, loadable, log);

            var order = new List<PluginInfo>();
            var visited = new HashSet<string>();
            foreach (PluginInfo info in byGuid.Values.Where(i => loadable[i.Metadata.GUID])) Visit(info, byGuid, loadable, visited, order);

            ManagerObject = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(ManagerObject);

            foreach (PluginInfo info in order)
            {
                log.LogInfo("Loading [" + info + "]");
                PluginInfos[info.Metadata.GUID] = info;
                try
                {
                    info.Instance = (BaseUnityPlugin)ManagerObject.AddComponent(info.Type);
                }
                catch (Exception e)
                {
                    PluginInfos.Remove(info.Metadata.GUID);
                    log.LogError("Error loading [" + info + "]: " + (e is TargetInvocationException && e.InnerException != null ? e.InnerException : e));
                }
            }
            log.LogMessage("Chainloader startup complete");
        }

        public static void Reset()
        {
            if (ManagerObject) UnityEngine.Object.DestroyImmediate(ManagerObject);
            ManagerObject = null;
            PluginInfos.Clear();
            started = false;
        }

        static bool IsPluginType(Type t) =>
            t != null && t.IsClass && !t.IsAbstract && typeof(BaseUnityPlugin).IsAssignableFrom(t) && t.GetCustomAttribute<BepInPlugin>() != null;

        static Assembly LoadAssembly(string path, ManualLogSource log)
        {
            try
            {
                AssemblyName name = AssemblyName.GetAssemblyName(path);
                Assembly loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName == name.FullName);
                return loaded ?? Assembly.LoadFrom(path);
            }
            catch (Exception e)
            {
                log.LogError("Could not load plugin assembly " + path + ": " + e.Message);
                return null;
            }
        }

        static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        static IEnumerable<BepInDependency> Hard(PluginInfo info) => info.Dependencies.Where(d => (d.Flags & BepInDependency.DependencyFlags.HardDependency) != 0);

        static bool CheckDependencies(PluginInfo info, Dictionary<string, PluginInfo> byGuid, Dictionary<string, bool> loadable, ManualLogSource log)
        {
            string guid = info.Metadata.GUID;
            if (loadable.TryGetValue(guid, out bool known)) return known;
            var missing = new List<string>();
            foreach (BepInDependency dep in Hard(info))
            {
                if (!byGuid.TryGetValue(dep.DependencyGUID, out PluginInfo target)) missing.Add(dep.DependencyGUID);
                else if (!CheckDependencies(target, byGuid, loadable, log)) missing.Add(dep.DependencyGUID + " (could not be loaded)");
            }
            if (missing.Count > 0)
            {
                log.LogError("Could not load [" + info + "] because it has missing dependencies: " + string.Join(", ", missing));
                return loadable[guid] = false;
            }
            return loadable[guid] = true;
        }

        static void Visit(PluginInfo info, Dictionary<string, PluginInfo> byGuid, Dictionary<string, bool> loadable, HashSet<string> visited, List<PluginInfo> order)
        {
            if (!visited.Add(info.Metadata.GUID)) return;
            foreach (BepInDependency dep in info.Dependencies)
            {
                if (byGuid.TryGetValue(dep.DependencyGUID, out PluginInfo target) && loadable[target.Metadata.GUID]) Visit(target, byGuid, loadable, visited, order);
            }
            order.Add(info);
        }
    }
}

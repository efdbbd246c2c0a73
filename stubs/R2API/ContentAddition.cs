// Stand-in for R2API (modding API for the game): ContentAddition and R2API's content pack. Not
// the real library (see README). What a mod adds through ContentAddition goes into R2API's own
// ContentPack, which R2API hands to the game as one IContentPackProvider through
// RoR2.ContentManagement.ContentManager.collectContentPackProviders (hooked when the
// content_management plug-in wakes, or at the first ContentAddition call).
using System.Collections;
using BepInEx.Logging;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;

namespace R2API
{
    public static class ContentAddition
    {
        /// <summary>Adds an effect prefab (it needs an EffectComponent) to R2API's content pack.
        /// Returns false, with an error log, when the prefab is rejected.</summary>
        public static bool AddEffect(GameObject effect)
        {
            R2APIContentPackProvider.Hook();
            if (!effect)
            {
                R2APIContentPackProvider.Log.LogError("ContentAddition.AddEffect: the effect prefab is null.");
                return false;
            }
            if (!effect.GetComponent<EffectComponent>())
            {
                R2APIContentPackProvider.Log.LogError("ContentAddition.AddEffect: " + effect.name + " is not added: it has no EffectComponent.");
                return false;
            }
            foreach (EffectDef def in R2APIContentPackProvider.pack.effectDefs)
            {
                if (def.prefab == effect)
                {
                    R2APIContentPackProvider.Log.LogWarning("ContentAddition.AddEffect: " + effect.name + " was already added.");
                    return false;
                }
            }
            R2APIContentPackProvider.pack.effectDefs.Add(new EffectDef(effect));
            return true;
        }
    }

    /// <summary>R2API's provider of the content added through ContentAddition.</summary>
    internal sealed class R2APIContentPackProvider : IContentPackProvider
    {
        internal static readonly ContentPack pack = new ContentPack { identifier = "R2API" };
        static bool hooked;
        static ManualLogSource log;
        internal static ManualLogSource Log => log ?? (log = BepInEx.Logging.Logger.CreateLogSource("R2API.ContentManagement"));

        internal static void Hook()
        {
            if (hooked) return;
            hooked = true;
            ContentManager.collectContentPackProviders += add => add(new R2APIContentPackProvider());
        }

        public string identifier => pack.identifier;

        public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
        {
            args.ReportProgress(1f);
            yield break;
        }

        public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
        {
            ContentPack.Copy(pack, args.output);
            args.ReportProgress(1f);
            yield break;
        }

        public IEnumerator FinalizeAsync(FinalizeAsyncArgs args)
        {
            args.ReportProgress(1f);
            yield break;
        }
    }
}

/*
 * Keeps a selectable stage order mode and applies it when the stage exit begins. Cycle advances or
 * forces the mode, swaps which particle effect plays and sets the matching run event flag. On the
 * server, FixedUpdate copies the local progressType into the synced syncProgressType; on clients,
 * a mismatch calls Cycle with the synced value so their effects follow. While the component
 * exists, it hooks every SceneExitController.Begin so that any non-normal mode picks the next
 * stage from the current destinations, and lunar and void then force a fixed scene.
 */
using R2API.Networking.Interfaces;
using RoR2;
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Networking;

namespace PriraTix
{
    public class StageOrderController : NetworkBehaviour
    {
        private void UNetVersion()
        {
        }

        /// <summary>
        /// The mode is sent as a packed unsigned int under dirty bit 1. A full send writes it
        /// alone, a delta send writes the mask first, and OnDeserialize reads back in the same
        /// order.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            if (forceAll)
            {
                writer.WritePackedUInt32((uint)syncProgressType);
                return true;
            }
            bool flag = false;
            if ((base.syncVarDirtyBits & 1u) != 0u)
            {
                if (!flag)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    flag = true;
                }
                writer.WritePackedUInt32((uint)syncProgressType);
            }
            if (!flag)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
            }
            return flag;
        }
        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            if (initialState)
            {
                syncProgressType = (int)reader.ReadPackedUInt32();
                return;
            }
            int dirtyBits = (int)reader.ReadPackedUInt32();
            if ((dirtyBits & 1) != 0)
            {
                syncProgressType = (int)reader.ReadPackedUInt32();
            }
        }

        public override void PreStartClient()
        {
        }

        public GameObject normalStageOrderEffect;
        public GameObject randomStageOrderEffect;
        public GameObject reversedStageOrderEffect;
        public GameObject repeatingStageOrderEffect;
        public GameObject lunarStageOrderEffect;
        public GameObject voidStageOrderEffect;

        public GameObject switchEffect;

        /// <summary>
        /// progressType is the local mode that Cycle changes, and syncProgressType is its
        /// replicated copy; Unity serializes neither, so both start at Normal.
        /// </summary>
        [NonSerialized]
        public int progressType = (int) StageProgressType.Normal;

        [NonSerialized, SyncVar]
        public int syncProgressType = (int)StageProgressType.Normal;

        /// <summary>
        /// The setter goes through SetSyncVar so a change sets dirty bit 1 and reaches clients.
        /// </summary>
        public int NetworksyncProgressType
        {
            get => syncProgressType;
            [param: In]
            set => SetSyncVar(value, ref syncProgressType, 1u);
        }

        public void Start()
        {
            On.RoR2.SceneExitController.Begin += SceneExitController_Begin;
        }

        public void OnDestroy()
        {
            On.RoR2.SceneExitController.Begin -= SceneExitController_Begin;
        }

        public void SceneExitController_Begin(On.RoR2.SceneExitController.orig_Begin orig, SceneExitController self)
        {
            // Normal leaves the base game's choice of next stage alone.
            if(progressType != (int)StageProgressType.Normal)
            {
                //for repeating stage types that function as normal; lunar and void then override the pick
                Run.instance.PickNextStageSceneFromCurrentSceneDestinations();
                if(progressType == (int)StageProgressType.Lunar)
                {
                    Run.instance.nextStageScene = SceneCatalog.GetSceneDefFromSceneName("moon2");
                }
                if(progressType == (int)StageProgressType.Void)
                {
                    Run.instance.nextStageScene = SceneCatalog.GetSceneDefFromSceneName("voidstage");
                }
            }
            // The original Begin runs last, after the next scene has been set.
            orig.Invoke(self);
        }

        public void FixedUpdate()
        {
            // On the server this pushes a local change out. On a client, Cycle takes its forced
            // branch and sets progressType to the synced value, which ends the mismatch.
            if(syncProgressType != progressType)
            {
                if (NetworkServer.active)
                {
                    NetworksyncProgressType = progressType;
                }
                else
                {
                    Cycle(syncProgressType);
                }
            }
        }

        /// <summary>
        /// Pass -1 to advance one step; any other value that differs from the current mode is
        /// applied directly. All six mode effects are stopped and the three flags cleared first, so
        /// only the new mode's effect and flag remain on.
        /// </summary>
        public void Cycle(int forceSwitch)
        {
            normalStageOrderEffect.GetComponent<ParticleSystem>().Stop(true, ParticleSystemStopBehavior.StopEmitting);
            randomStageOrderEffect.GetComponent<ParticleSystem>().Stop(true, ParticleSystemStopBehavior.StopEmitting);
            reversedStageOrderEffect.GetComponent<ParticleSystem>().Stop(true, ParticleSystemStopBehavior.StopEmitting);
            repeatingStageOrderEffect.GetComponent<ParticleSystem>().Stop(true, ParticleSystemStopBehavior.StopEmitting);
            lunarStageOrderEffect.GetComponent<ParticleSystem>().Stop(true, ParticleSystemStopBehavior.StopEmitting);
            voidStageOrderEffect.GetComponent<ParticleSystem>().Stop(true, ParticleSystemStopBehavior.StopEmitting);

            Run.instance.ResetEventFlag("VF2RandomRandomOrder");
            Run.instance.ResetEventFlag("VF2ReversedStageOrder");
            Run.instance.ResetEventFlag("VF2RepeatingStageOrder");

            // Forcing the mode that is already current falls through to the advance rules below.
            if(forceSwitch != -1 && forceSwitch != progressType)
            {
                Util.PlaySound("Play_env_hiddenLab_laptop_button_cycle", base.gameObject);
                progressType = forceSwitch;
                switchEffect.GetComponent<ParticleSystem>().Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
                switchEffect.GetComponent<ParticleSystem>().Play(false);
            }
            else if (progressType != (int)StageProgressType.Lunar && progressType != (int)StageProgressType.Void)
            {
                Util.PlaySound("Play_env_hiddenLab_laptop_button_cycle", base.gameObject);
                // Advancing from Repeating (3) gives Count (4), which the switch below turns back
                // into Normal, so plain presses cycle Normal, Random, Reversed, Repeating.
                progressType += 1;
                switchEffect.GetComponent<ParticleSystem>().Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
                switchEffect.GetComponent<ParticleSystem>().Play(false);
            }
            else
            {
                Util.PlaySound("Play_UI_insufficient_funds", base.gameObject);
            }

            // Lunar and Void set no event flag here; they act only through the scene exit hook.
            switch ((StageProgressType)progressType)
            {
                case StageProgressType.Null:
                case StageProgressType.Normal:
                case StageProgressType.Count:
                    PlasmaLog.Log("Changing stage order mode to normal");
                    normalStageOrderEffect.GetComponent<ParticleSystem>().Play(true);
                    progressType = (int)StageProgressType.Normal;
                    break;
                case StageProgressType.Random:
                    PlasmaLog.Log("Changing stage order mode to random");
                    Run.instance.SetEventFlag("VF2RandomRandomOrder");
                    randomStageOrderEffect.GetComponent<ParticleSystem>().Play(true);
                    break;
                case StageProgressType.Reversed:
                    PlasmaLog.Log("Changing stage order mode to reversed");
                    Run.instance.SetEventFlag("VF2ReversedStageOrder");
                    reversedStageOrderEffect.GetComponent<ParticleSystem>().Play(true);
                    break;
                case StageProgressType.Repeating:
                    PlasmaLog.Log("Changing stage order mode to repeating");
                    Run.instance.SetEventFlag("VF2RepeatingStageOrder");
                    repeatingStageOrderEffect.GetComponent<ParticleSystem>().Play(true);
                    break;
                case StageProgressType.Lunar:
                    PlasmaLog.Log("Changing stage order mode to lunar");
                    lunarStageOrderEffect.GetComponent<ParticleSystem>().Play(true);
                    break;
                case StageProgressType.Void:
                    PlasmaLog.Log("Changing stage order mode to void");
                    voidStageOrderEffect.GetComponent<ParticleSystem>().Play(true);
                    break;
            }
        }

        /// <summary>
        /// Count separates the modes reached by advancing from Lunar and Void, which follow it and
        /// are reached only by forcing. Null has the value -1 that Cycle treats as a request to
        /// advance.
        /// </summary>
        public enum StageProgressType
        {
            Null = -1,
            Normal,
            Random,
            Reversed,
            Repeating,
            Count,
            Lunar,
            Void
        }
    }
}

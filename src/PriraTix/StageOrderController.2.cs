/*
 * Lets players cycle how the next stage is chosen and applies the choice when a scene exit begins.
 * Cycle stops every mode particle system and clears the three run event flags. It then either
 * jumps to a forced mode or advances one step, plays the effect for the resulting mode and sets at
 * most one event flag for it. The server copies its local progressType into the synced
 * syncProgressType in FixedUpdate, and each client calls Cycle with the synced value when it
 * differs, so client visuals follow the server. A hook on SceneExitController.Begin, held from
 * Start to OnDestroy, re-picks the next scene for every mode but Normal and forces fixed scenes
 * for Lunar and Void.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Networking;
using RoR2;

namespace PriraTix
{
    public class StageOrderController : NetworkBehaviour
    {
        public GameObject normalStageOrderEffect;
        public GameObject randomStageOrderEffect;
        public GameObject reversedStageOrderEffect;
        public GameObject repeatingStageOrderEffect;
        public GameObject lunarStageOrderEffect;
        public GameObject voidStageOrderEffect;

        public GameObject switchEffect;

        /// <summary>
        /// This local mode value is read by the exit hook and by Cycle; NonSerialized keeps it out
        /// of Unity's saved data, so it starts at 0, which is Normal.
        /// </summary>
        [NonSerialized]
        public int progressType;
        [NonSerialized]
        [SyncVar]
        public int syncProgressType;

        /// <summary>
        /// Count sits between Repeating and Lunar, so stepping past Repeating lands on Count, which
        /// Cycle folds back to Normal; Lunar and Void can be reached only as a forced value.
        /// </summary>
        public enum StageProgressType
        {
            Null = -1,
            Normal = 0,
            Random = 1,
            Reversed = 2,
            Repeating = 3,
            Count = 4,
            Lunar = 5,
            Void = 6,
        }

        public void Start()
        {
            On.RoR2.SceneExitController.Begin += SceneExitController_Begin;
        }

        public void OnDestroy()
        {
            On.RoR2.SceneExitController.Begin -= SceneExitController_Begin;
        }

        /// <summary>
        /// Runs for every scene exit while this controller exists; orig is always called last, so
        /// the exit proceeds with whatever nextStageScene was left.
        /// </summary>
        public void SceneExitController_Begin(On.RoR2.SceneExitController.orig_Begin orig, SceneExitController self)
        {
            // Normal keeps the original next-stage choice. Every other mode re-picks from the
            // destinations, then Lunar or Void replaces that pick with its own scene.
            if(progressType != (int)StageProgressType.Normal)
            {
                Run.instance.PickNextStageSceneFromCurrentSceneDestinations();

                if (progressType == (int)StageProgressType.Lunar)
                {
                    Run.instance.nextStageScene = SceneCatalog.GetSceneDefFromSceneName("moon2");
                }
                if (progressType == (int)StageProgressType.Void)
                {
                    Run.instance.nextStageScene = SceneCatalog.GetSceneDefFromSceneName("voidstage");
                }
            }
            orig(self);
        }

        public void FixedUpdate()
        {
            // On a client, Cycle receives the synced value, which differs from progressType, so it
            // takes the forced branch and adopts the server's mode.
            if (syncProgressType != progressType)
            {
                if (NetworkServer.active)
                {
                    // The server updates the SyncVar only when its local mode has changed, which
                    // marks dirty bit 1 for sending.
                    NetworksyncProgressType = progressType;
                }
                else
                {
                    Cycle(syncProgressType);
                }
            }
        }

        //Cycle visuals and set what the next stage is
        public void Cycle(int forceSwitch)
        {
            // All six mode effects are stopped first, so only the one chosen below keeps emitting.
            normalStageOrderEffect.GetComponent<ParticleSystem>().Stop(true, ParticleSystemStopBehavior.StopEmitting);
            randomStageOrderEffect.GetComponent<ParticleSystem>().Stop(true, ParticleSystemStopBehavior.StopEmitting);
            reversedStageOrderEffect.GetComponent<ParticleSystem>().Stop(true, ParticleSystemStopBehavior.StopEmitting);
            repeatingStageOrderEffect.GetComponent<ParticleSystem>().Stop(true, ParticleSystemStopBehavior.StopEmitting);
            lunarStageOrderEffect.GetComponent<ParticleSystem>().Stop(true, ParticleSystemStopBehavior.StopEmitting);
            voidStageOrderEffect.GetComponent<ParticleSystem>().Stop(true, ParticleSystemStopBehavior.StopEmitting);

            // Clearing all three flags before the switch leaves at most one stage-order flag set;
            // Normal, Lunar and Void set none.
            Run.instance.ResetEventFlag("VF2RandomRandomOrder");
            Run.instance.ResetEventFlag("VF2ReversedStageOrder");
            Run.instance.ResetEventFlag("VF2RepeatingStageOrder");

            // An argument of -1 means advance one step; any other value that differs from the
            // current mode is adopted directly, which is how clients follow the server.
            if (forceSwitch != -1 && forceSwitch != progressType)
            {
                Util.PlaySound("Play_env_hiddenLab_laptop_button_cycle", gameObject);
                progressType = forceSwitch;
                switchEffect.GetComponent<ParticleSystem>().Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
                switchEffect.GetComponent<ParticleSystem>().Play(false);
            }
            else
            {
                // Manual cycling stops at Lunar and Void: the insufficient-funds sound plays and
                // the mode stays the same.
                if (progressType == (int)StageProgressType.Lunar ||
                    progressType == (int)StageProgressType.Void)
                {
                    Util.PlaySound("Play_UI_insufficient_funds", gameObject);
                }
                else
                {
                    Util.PlaySound("Play_env_hiddenLab_laptop_button_cycle", gameObject);
                    // For example, Reversed (2) becomes Repeating (3), and Repeating becomes Count
                    // (4), which the switch below resets to Normal.
                    progressType++;
                    switchEffect.GetComponent<ParticleSystem>().Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
                    switchEffect.GetComponent<ParticleSystem>().Play(false);
                }
            }
        
            //Cycle a particle system
            switch ((StageProgressType)progressType)
            {
                // Null, Normal and Count all end as Normal with progressType set to 0, so moving
                // past Repeating restarts the cycle.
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

        private void UNetVersion()
        {
        }

        /// <summary>
        /// The int is sent as a packed unsigned value, so -1 is written as 4294967295 and cast back
        /// to -1 on read; in updates the dirty mask comes first, and a mask of 0 is still written
        /// when nothing changed.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            if (forceAll)
            {
                writer.WritePackedUInt32((uint)syncProgressType);
                return true;
            }
            bool flag = false;
            if ((base.syncVarDirtyBits & 1U) != 0U)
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
            // The dirty mask is read and tested inline, since bit 1 marks the only synced value.
            if ((reader.ReadPackedUInt32() & 1U) != 0U)
            {
                syncProgressType = (int)reader.ReadPackedUInt32();
            }
        }

        /// <summary>
        /// Setting through this property marks dirty bit 1; a direct field write is not marked
        /// dirty and so is not sent as an update.
        /// </summary>
        public int NetworksyncProgressType
        {
            get
            {
                return syncProgressType;
            }
            [param: In]
            set
            {
                SetSyncVar<int>(value, ref syncProgressType, 1U);
            }
        }

        public override void PreStartClient()
        {
        }
    }
}

/*
 * Switches the run between normal and random stage order and shows the current mode with one of
 * two particle effects. Start applies the rule for the inspector mode and hooks
 * SceneExitController.Begin; OnDestroy removes that hook. Before a scene exit begins, the hook
 * applies the rule for the current mode again. In random mode it also has the run pick its next
 * stage again. The server copies the local normalStageOrder into the synced syncStageOrder.
 * Clients call Cycle whenever their own copy differs from the synced value.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

public class StageOrderController : NetworkBehaviour
{
    /// <summary>
    /// Written only on the server, from normalStageOrder. Clients compare their local mode against
    /// it.
    /// </summary>
    [SyncVar]
    public bool syncStageOrder;

    public bool normalStageOrder;

    public GameObject normalStageOrderEffect;

    public GameObject randomStageOrderEffect;

    public GameObject switchEffect;

    public SceneDef nextSceneNormal;

    private void Start()
    {
        // Records the next stage the run had chosen at the time this object started.
        nextSceneNormal = Run.instance.nextStageScene;

        // Clears the switch effect so that it only shows after a Cycle.
        switchEffect.GetComponent<ParticleSystem>().Stop(withChildren: false, ParticleSystemStopBehavior.StopEmittingAndClear);
        if (normalStageOrder)
        {
            Run.instance.ruleBook.ApplyChoice(RuleCatalog.FindChoiceDef("Misc.StageOrder.Normal"));
            randomStageOrderEffect.GetComponent<ParticleSystem>().Stop(withChildren: true, ParticleSystemStopBehavior.StopEmitting);
            normalStageOrderEffect.GetComponent<ParticleSystem>().Play(withChildren: true);
        }
        else
        {
            Run.instance.ruleBook.ApplyChoice(RuleCatalog.FindChoiceDef("Misc.StageOrder.Random"));
            normalStageOrderEffect.GetComponent<ParticleSystem>().Stop(withChildren: true, ParticleSystemStopBehavior.StopEmitting);
            randomStageOrderEffect.GetComponent<ParticleSystem>().Play(withChildren: true);
        }
        // This subscription is matched by the one in OnDestroy, so the handler is not left hooked
        // once this object is gone.
        On.RoR2.SceneExitController.Begin += SceneExitController_Begin;
    }
    private void OnDestroy()
    {
        On.RoR2.SceneExitController.Begin -= SceneExitController_Begin;
    }
    private void SceneExitController_Begin(On.RoR2.SceneExitController.orig_Begin orig, SceneExitController self)
    {
        // The rule is applied again here because Cycle may have changed the mode since Start, and
        // Cycle does not touch the rule itself.
        if (!normalStageOrder)
        {
            Run.instance.ruleBook.ApplyChoice(RuleCatalog.FindChoiceDef("Misc.StageOrder.Random"));

            // Passes PickNextStageScene a selection that holds only the run's current next stage,
            // with weight 1, after the random rule is applied. The 8 only presizes the selection.
            WeightedSelection<SceneDef> weightedSelection = new WeightedSelection<SceneDef>(8);
            weightedSelection.AddChoice(Run.instance.nextStageScene, 1f);
            Run.instance.PickNextStageScene(weightedSelection);
        }
        else
        {
            Run.instance.ruleBook.ApplyChoice(RuleCatalog.FindChoiceDef("Misc.StageOrder.Normal"));
        }
        // The original Begin runs only after the rule and the next stage are settled, so the exit
        // uses them. Both mode effects are stopped afterwards.
        orig(self);
        randomStageOrderEffect.GetComponent<ParticleSystem>().Stop(withChildren: true, ParticleSystemStopBehavior.StopEmitting);
        normalStageOrderEffect.GetComponent<ParticleSystem>().Stop(withChildren: true, ParticleSystemStopBehavior.StopEmitting);
    }

    public void FixedUpdate()
    {
        // Runs on every peer. The server pushes its local mode into the SyncVar. A client whose
        // local mode differs from the synced one calls Cycle, and that single flip of a bool makes
        // the two agree again.
        if (syncStageOrder != normalStageOrder)
        {
            if (NetworkServer.active)
            {
                syncStageOrder = normalStageOrder;
            }
            else
            {
                Cycle();
            }
        }
    }

    public void Cycle()
    {
        // Stopping with a clear before Play restarts the switch effect from the beginning, even if
        // it is still playing.
        switchEffect.GetComponent<ParticleSystem>().Stop(withChildren: false, ParticleSystemStopBehavior.StopEmittingAndClear);
        switchEffect.GetComponent<ParticleSystem>().Play(withChildren: false);
        // The mode flips before the effects are swapped, so the branch below shows the new mode.
        // The stage order rule changes only at the next scene exit.
        normalStageOrder = !normalStageOrder;
        if (normalStageOrder)
        {
            randomStageOrderEffect.GetComponent<ParticleSystem>().Stop(withChildren: true, ParticleSystemStopBehavior.StopEmitting);
            normalStageOrderEffect.GetComponent<ParticleSystem>().Play(withChildren: true);
        }
        else
        {
            normalStageOrderEffect.GetComponent<ParticleSystem>().Stop(withChildren: true, ParticleSystemStopBehavior.StopEmitting);
            randomStageOrderEffect.GetComponent<ParticleSystem>().Play(withChildren: true);
        }
    }
}

/*
 * Spawn state for the frost wisp. It plays the spawn animation and sound and spawns the spawn
 * effect with transmit set to false. Only the authority leaves, switching to the main state once
 * 3.5 s have passed.
 */
using EntityStates;
using RoR2;

using PriraTix;
using UnityEngine;

namespace ForgottenRelicsEntityStates.FrostWisp
{
    public class FrostWispSpawn : BaseState
    {
        public static float duration = 3.5f;
        
        public override void OnEnter()
        {
            base.OnEnter();
            base.PlayAnimation("Body", "Spawn");
            Util.PlaySound("Play_wisp_spawn", base.gameObject);

            EffectManager.SpawnEffect(VF2ContentPackProvider.frostWispSpawnEffect, new EffectData{ origin = base.gameObject.transform.position, rotation = base.gameObject.transform.rotation }, false);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (base.fixedAge >= duration && base.isAuthority)
            {
                this.outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Death;
        }
    }
}

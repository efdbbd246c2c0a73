/*
 * Death state that plays a death sound and destroys the model base and model objects on every
 * peer. On the server only, it then spawns an ice explosion effect and destroys the body object
 * itself.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace VF2PortEntityStates.FrostWisp
{
    public class FrostWispDeath : GenericCharacterDeath
    {
        public float duration = 0.25f;
        public override void OnEnter()
        {
            base.OnEnter();
            Util.PlaySound("Play_wisp_death", base.gameObject);
            // Each object is checked before it is destroyed, since a locator may have no base or
            // no model assigned.
            if (modelLocator)
            {
                if (modelLocator.modelBaseTransform)
                {
                    EntityState.Destroy(modelLocator.modelBaseTransform.gameObject);
                }
                if (modelLocator.modelTransform)
                {
                    EntityState.Destroy(modelLocator.modelTransform.gameObject);
                }
            }
            if (NetworkServer.active)
            {
                // transmit is true so clients see the effect, because only the server reaches this
                // line.
                EffectManager.SimpleEffect(Resources.Load<GameObject>("prefabs/effects/impacteffects/mageiceexplosion"), base.transform.position, base.transform.rotation, true);
                EntityState.Destroy(base.gameObject);
            }
        }
    }
}

/*
 * Death state for the frost wisp. It plays the death sound and destroys the model objects at once.
 * On the server it then spawns the mage ice explosion effect, loaded from Resources, at the body's
 * position and destroys the body object itself.
 */
using EntityStates;
using UnityEngine;
using UnityEngine.Networking;
using RoR2;

namespace ForgottenRelicsEntityStates.FrostWisp
{
	public class FrostWispDeath : GenericCharacterDeath
	{

		public float duration = 0.25f;

        public override void OnEnter()
        {
            base.OnEnter();
            Util.PlaySound("Play_wisp_death", base.gameObject);
            if (base.modelLocator)
            {
                if (base.modelLocator.modelBaseTransform)
                {
                    GameObject.Destroy(modelLocator.modelBaseTransform.gameObject);
                }
                if (base.modelLocator.modelTransform)
                {
                    GameObject.Destroy(modelLocator.modelTransform.gameObject);
                }
            }

            if (NetworkServer.active)
            {
                EffectManager.SimpleEffect(Resources.Load<GameObject>("prefabs/effects/impacteffects/mageiceexplosion"), base.transform.position, base.transform.rotation, true);

                Destroy(gameObject);
            }
        }
    }
}

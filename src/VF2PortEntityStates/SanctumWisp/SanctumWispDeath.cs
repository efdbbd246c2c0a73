/*
 * Death state that waits about 0.1 seconds and then plays the death animation once. timer is both
 * the countdown and a flag: after it runs out it is set to -1, so the animation is not started
 * again on later steps.
 */
using EntityStates;
using RoR2;
using UnityEngine;

namespace VF2PortEntityStates.SanctumWisp
{
    public class SanctumWispDeath : GenericCharacterDeath
    {
        private float timer = 0.1f;
        public override void OnEnter()
        {
            base.OnEnter();
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (timer > 0f)
            {
                timer -= Time.deltaTime;
                return;
            }
            if (timer != -1)
            {              
                timer = -1;
                PlayDeathAnimation(0.1f);
            }
        }
    }
}

/*
 * Drives cosmetic effects on a character model from the state of a VoidStompers state machine
 * found through the model's body. Update retries the lookup until it succeeds. It hides the listed
 * objects and particles while the machine is in cooldown and shows them otherwise. It plays a
 * separate particle set once the charge state has held input for the full charge duration. The
 * isActive and isFullyCharged flags make each switch happen once per transition, not every frame.
 */
using RoR2;
using UnityEngine;
using RoR2.UI;
using ForgottenRelicsEntityStates.VoidStompers;
namespace PriraTix
{
    public class VoidStomperEffects : MonoBehaviour
    {
        public void Start()
        {
            // Found through a parent, so this must sit under a CharacterModel; otherwise no
            // machine is found and Update returns early every frame.
            this.characterModel = base.GetComponentInParent<CharacterModel>();
            this.FindSourceStateMachine();
        }

        public void Update()
        {
            if (!this.sourceStateMachine)
            {
                this.FindSourceStateMachine();
            }

            if (!this.sourceStateMachine)
            {
                return;
            }
            // Because isActive starts true, a machine already in cooldown hides the effects on the
            // first frame, while any other state leaves them as they are.
            if (this.sourceStateMachine.state is VoidStompersCooldown && this.isActive)
            {
                foreach (GameObject effectObject in this.gameObjects)
                {
                    effectObject.SetActive(false);
                }
                foreach (ParticleSystem particleSystem in this.particles)
                {
                    // Stops only this system, not its children, and lets particles already emitted
                    // finish.
                    particleSystem.Stop(false, ParticleSystemStopBehavior.StopEmitting);
                }
                this.isActive = false;
            }
            else if (!(this.sourceStateMachine.state is VoidStompersCooldown) && !this.isActive)
            {
                foreach (GameObject effectObject in this.gameObjects)
                {
                    effectObject.SetActive(true);
                }
                foreach (ParticleSystem particleSystem in this.particles)
                {
                    particleSystem.Play(false);
                }
                this.isActive = true;
            }
            if (!this.isFullyCharged && this.sourceStateMachine.state is VoidStompersCharge)
            {
                if ((this.sourceStateMachine.state as VoidStompersCharge).inputStopwatch >=
                    VoidStompersCharge.maxChargeDuration)
                {
                    this.isFullyCharged = true;

                    foreach (ParticleSystem particleSystem in this.particlesCharged)
                    {
                        particleSystem.Play(false);
                    }
                }
            }
            else if (this.isFullyCharged && (!(this.sourceStateMachine.state is VoidStompersCharge) ||
                                             (this.sourceStateMachine.state as VoidStompersCharge).inputStopwatch <
                                             VoidStompersCharge.maxChargeDuration))
            {
                // Leaving the charge state, or its stopwatch dropping below the maximum, turns the
                // charged particles off.
                this.isFullyCharged = false;
                foreach (ParticleSystem particleSystem in this.particlesCharged)
                {
                    particleSystem.Stop(false, ParticleSystemStopBehavior.StopEmitting);
                }
            }
        }

        private void FindSourceStateMachine()
        {
            if (this.characterModel && this.characterModel.body)
            {
                // If no state is found, the machine stays null and Update tries again next frame.
                this.sourceStateMachine = BaseVoidStompersState.FindForBody(this.characterModel.body)?.outer;
            }
        }

        public GameObject[] gameObjects = new GameObject[0];

        public ParticleSystem[] particles = new ParticleSystem[0];

        public ParticleSystem[] particlesCharged = new ParticleSystem[0];

        private bool isFullyCharged;

        private bool isActive = true;

        private CharacterModel characterModel;

        private EntityStateMachine sourceStateMachine;
    }
}

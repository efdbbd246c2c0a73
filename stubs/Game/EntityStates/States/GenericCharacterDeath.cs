// Stand-in for the game (EntityStates.GenericCharacterDeath and EntityStates.MagmaWorm.DeathState):
// the death state of a body. On entering, the death sound plays, the body stops and the death
// animation starts; on the server the body is destroyed after bodyPreservationDuration, its model
// (unless the model locator keeps it) released into the scene as a corpse. Not the game (see
// README).
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates
{
    public class GenericCharacterDeath : BaseState
    {
        /// <summary>Seconds the dead body stays before it is destroyed.</summary>
        public static float bodyPreservationDuration = 1f;

        /// <summary>The model as it was when the body died.</summary>
        protected Transform cachedModelTransform { get; private set; }
        bool destroyed;

        public override void OnEnter()
        {
            base.OnEnter();
            cachedModelTransform = modelLocator ? modelLocator.modelTransform : null;
            SfxLocator sfx = GetComponent<SfxLocator>();
            if (sfx) Util.PlaySound(sfx.deathSound, gameObject);
            if (characterMotor)
            {
                characterMotor.velocity = Vector3.zero;
                characterMotor.moveDirection = Vector3.zero;
            }
            if (rigidbodyMotor) rigidbodyMotor.moveVector = Vector3.zero;
            PlayDeathAnimation();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (NetworkServer.active && fixedAge >= bodyPreservationDuration) DestroyBodyServer();
        }

        /// <summary>Cross-fades the model to its "Death" animation on the "Body" layer.</summary>
        protected virtual void PlayDeathAnimation(float crossfadeDuration = 0.1f)
        {
            Animator animator = GetModelAnimator();
            if (animator) animator.CrossFadeInFixedTime("Death", crossfadeDuration, animator.GetLayerIndex("Body"));
        }

        /// <summary>Releases the model into the scene (a corpse, unless the model locator says
        /// otherwise) and destroys the body.</summary>
        protected void DestroyBodyServer()
        {
            if (destroyed) return;
            destroyed = true;
            Transform model = cachedModelTransform;
            if (model && modelLocator && !modelLocator.dontReleaseModelOnDeath && model.IsChildOf(transform))
            {
                model.SetParent(null, true);
                if (!modelLocator.noCorpse && !model.GetComponent<Corpse>()) model.gameObject.AddComponent<Corpse>();
            }
            Destroy(gameObject);
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}

namespace EntityStates.MagmaWorm
{
    /// <summary>The magma worm's death: the generic death (the coil golem's death builds on it).</summary>
    public class DeathState : GenericCharacterDeath { }
}

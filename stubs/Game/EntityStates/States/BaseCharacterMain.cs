// Stand-in for the game (EntityStates.BaseCharacterMain): the base of a body's main state. It
// keeps the model animator's movement parameters ("isMoving", "isGrounded") up to date. Not the
// game (see README).
using UnityEngine;

namespace EntityStates
{
    public class BaseCharacterMain : BaseState
    {
        protected Animator modelAnimator { get; private set; }

        public override void OnEnter()
        {
            base.OnEnter();
            modelAnimator = GetModelAnimator();
        }

        public override void Update()
        {
            base.Update();
            if (!modelAnimator) return;
            Vector3 move = inputBank ? inputBank.moveVector : Vector3.zero;
            modelAnimator.SetBool("isMoving", move.sqrMagnitude > 0.0001f);
            modelAnimator.SetBool("isGrounded", isGrounded);
        }
    }
}

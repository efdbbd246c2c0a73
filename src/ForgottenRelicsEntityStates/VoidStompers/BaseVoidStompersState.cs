using System.Collections.Generic;
using EntityStates;
using RoR2;

namespace ForgottenRelicsEntityStates.VoidStompers
{
    /// <summary>
    /// A state of the braces' controller, a networked attachment on the wearer's body. The states
    /// of live controllers are kept so the wearer's visuals can find them by body.
    /// </summary>
    public class BaseVoidStompersState : EntityState
    {
        private static readonly List<BaseVoidStompersState> instances = new List<BaseVoidStompersState>();

        protected CharacterBody body;

        public static BaseVoidStompersState FindForBody(CharacterBody body)
        {
            for (int i = 0; i < instances.Count; i++)
            {
                if (instances[i].body == body)
                {
                    return instances[i];
                }
            }
            return null;
        }

        public override void OnEnter()
        {
            base.OnEnter();
            NetworkedBodyAttachment attachment = base.GetComponent<NetworkedBodyAttachment>();
            this.body = attachment ? attachment.attachedBody : null;
            instances.Add(this);
        }

        public override void OnExit()
        {
            instances.Remove(this);
            base.OnExit();
        }
    }
}

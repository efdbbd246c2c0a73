/*
 * Channel state lasting duration seconds. On each physics step on the server, every member of its
 * team within 30 units of its core gets a one-second sanctumWispWard buff. The buff therefore
 * lasts while a member stays in range and the channel runs. It plays enter and exit animations and
 * can only be interrupted at PrioritySkill or above.
 */
using PriraTix;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace VF2PortEntityStates.SanctumWisp
{
    public class SanctumWispBuff : EntityStates.EntityState
    {
        public float duration = 8f;

        public override void OnEnter()
        {
            base.OnEnter();
            PlayAnimation("Body", "ChannelEnter");
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (NetworkServer.active)
            {
                foreach (TeamComponent teamMember in TeamComponent.GetTeamMembers(base.teamComponent.teamIndex))
                {
                    // Compares squared distances against 30 × 30 = 900 to avoid a square root. A
                    // member 25 units away gives 625 and is buffed.
                    if ((teamMember.transform.position - base.characterBody.corePosition).sqrMagnitude <= 30f * 30f)
                    {
                        teamMember.GetComponent<CharacterBody>().AddTimedBuff(VF2ContentPackProvider.sanctumWispWard, 1f);
                    }
                }
            }
            if (base.fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            PlayAnimation("Body", "ChannelExit");
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
        {
            return EntityStates.InterruptPriority.PrioritySkill;
        }
    }
}

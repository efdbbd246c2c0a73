/*
 * A summoning state that opens a portal effect, spawns two minions at the model's left and right
 * spawn points, and ends after ten seconds or once both minions are dead. OnEnter plays the
 * effects and sound on every peer but summons only on the server. Each minion is registered as a
 * deployable of the summoner that is true-killed when undeployed, and each gets one itemTempStun.
 * FixedUpdate counts down and watches both bodies, and OnExit stops the portal emission and hides
 * its light.
 */
using EntityStates;
using RoR2;
using PriraTix;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;
using UnityEngine.AddressableAssets;

namespace BTEntityStates.BellTower {
    public class BTSummon : BaseState {
        /// <summary>
        /// Seconds left in the state; FixedUpdate decrements it, and zero or below returns to the
        /// main state.
        /// </summary>
        public float timer = 10f;

        /// <summary>
        /// Set only on the server, so clients leave both masters null; FixedUpdate reads them only
        /// under NetworkServer.active.
        /// </summary>
        public CharacterMaster characterMasterLeft;
        public CharacterMaster characterMasterRight;

        private Transform center;

        public override void OnEnter() {
            base.OnEnter();

            base.PlayAnimation("Gesture", "Summon", "attackspeed", 1f);

            ChildLocator modelChildLocator = base.GetModelChildLocator();

            if (modelChildLocator) {
                // Kept for OnExit, which stops this portal's particles.
                this.center = modelChildLocator.FindChild("Portal");
                this.center.GetComponent<ParticleSystem>().Play();
                modelChildLocator.FindChild("PortalLight").gameObject.SetActive(true);
            } else {
                Debug.LogWarning("[BTPlugin]: Couldn't find ChildLocator!");
            }

            Util.PlaySound("BRASSMONOLITH_SUMMON", base.gameObject);

            // Everything below creates networked minions, so clients stop after the effects.
            if (!NetworkServer.active) return;

            this.characterMasterLeft = new MasterSummon {
                masterPrefab = VF2ContentPackProvider.masterMonsterBellMinion,
                position = base.FindModelChild("SpawnPointLeft").position,
                rotation = base.FindModelChild("SpawnPointLeft").rotation,
                summonerBodyObject = base.characterBody.gameObject,
                ignoreTeamMemberLimit = true,
                inventoryToCopy = base.characterBody.master.inventory
            }.Perform();

            Deployable deployable = this.characterMasterLeft.gameObject.AddComponent<Deployable>();
            deployable.onUndeploy = new UnityEvent();
            deployable.onUndeploy.AddListener(this.characterMasterLeft.TrueKill);
            // Both minions share the slot cast from 1219; AddDeployable ties each to the
            // summoner's master, and undeploying it calls its TrueKill.
            base.characterBody.master.AddDeployable(deployable, (DeployableSlot)1219);

            this.characterMasterLeft.inventory.GiveItemPermanent(VF2ContentPackProvider.itemTempStun, 1);

            this.characterMasterRight = new MasterSummon {
                masterPrefab = VF2ContentPackProvider.masterMonsterBellMinion,
                position = base.FindModelChild("SpawnPointRight").position,
                rotation = base.FindModelChild("SpawnPointRight").rotation,
                summonerBodyObject = base.characterBody.gameObject,
                ignoreTeamMemberLimit = true,
                inventoryToCopy = base.characterBody.master.inventory
            }.Perform();

            Deployable deployableRight = this.characterMasterRight.gameObject.AddComponent<Deployable>();
            deployableRight.onUndeploy = new UnityEvent();
            deployableRight.onUndeploy.AddListener(this.characterMasterRight.TrueKill);
            base.characterBody.master.AddDeployable(deployableRight, (DeployableSlot)1219);

            this.characterMasterRight.inventory.GiveItemPermanent(VF2ContentPackProvider.itemTempStun, 1);
        }

        public override void OnExit() {
            base.OnExit();
            ChildLocator modelChildLocator = base.GetModelChildLocator();

            if (modelChildLocator) {
                // StopEmitting lets particles already spawned finish instead of clearing them at
                // once.
                this.center.GetComponent<ParticleSystem>().Stop(withChildren: true, ParticleSystemStopBehavior.StopEmitting);
                modelChildLocator.FindChild("PortalLight").gameObject.SetActive(false);
            }
        }

        public override void FixedUpdate() {
            base.FixedUpdate();
            this.timer -= Time.deltaTime;

            if (this.timer <= 0f) {
                this.outer.SetNextStateToMain();
            }

            // The state ends early only when both minions lack a body or have a body that is no
            // longer alive; one survivor keeps it running until the timer runs out.
            if (NetworkServer.active) if (!this.characterMasterLeft.GetBody() || !this.characterMasterLeft.GetBody().healthComponent.alive) {
                if (!this.characterMasterRight.GetBody() || !this.characterMasterRight.GetBody().healthComponent.alive) {
                    this.outer.SetNextStateToMain();
                }
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority() {
            return InterruptPriority.PrioritySkill;
        }
    }
}

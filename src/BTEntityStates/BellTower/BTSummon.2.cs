/*
 * Summons two bell minions beside the caster and holds the state while they live. OnEnter starts
 * the portal particles, light and sound on every instance. On the server it also spawns one minion
 * at each of the SpawnPointLeft and SpawnPointRight children, copying the summoner's inventory,
 * registering each minion as a deployable and giving each one itemTempStun. FixedUpdate returns to
 * the main state after a 10 s timer, or, on the server, as soon as neither minion has a living
 * body. OnExit turns the portal effects back off.
 */
using UnityEngine;
using EntityStates;
using UnityEngine.Networking;
using UnityEngine.Events;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using RoR2.Audio;
using RoR2.Projectile;
using RoR2.Mecanim;
using RoR2.CharacterAI;
using BepInEx.Configuration;
using VoidFuryResurrected;

namespace BTEntityStates.BellTower
{
    public class BTSummon : BaseState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            PlayAnimation("Gesture", "Summon", "attackspeed", 1f);
            ChildLocator modelChildLocator = GetModelChildLocator();
            if(modelChildLocator)
            {
                // center is set only when a ChildLocator exists, and OnExit reaches it only under
                // the same check.
                center = modelChildLocator.FindChild("Portal");
                center.GetComponent<ParticleSystem>().Play();
                modelChildLocator.FindChild("PortalLight").gameObject.SetActive(true);

            }
            else Debug.LogWarning("[BTPlugin]: Couldn't find ChildLocator!");

            AkSoundEngine.PostEvent("BRASSMONOLITH_SUMMON", gameObject);

            if(NetworkServer.active)
            {
                // ignoreTeamMemberLimit lets the spawn go ahead even when the team is at its
                // member limit.
                characterMasterLeft = new MasterSummon
                {
                    masterPrefab = PriraTix.VF2ContentPackProvider.masterMonsterBellMinion,
                    position = FindModelChild("SpawnPointLeft").position,
                    rotation = FindModelChild("SpawnPointLeft").rotation,
                    summonerBodyObject = characterBody.gameObject,
                    ignoreTeamMemberLimit = true,
                    inventoryToCopy = characterBody.master.inventory
                }.Perform();

                // Undeploying through the BellTowerDeployables slot of the summoner's master calls
                // TrueKill on this minion, so it dies outright rather than through damage.
                Deployable deployable = characterMasterLeft.gameObject.AddComponent<Deployable>();
                deployable.onUndeploy = new UnityEvent();
                deployable.onUndeploy.AddListener(characterMasterLeft.TrueKill);
                base.characterBody.master.AddDeployable(deployable, DeployableSlots.BellTowerDeployables);

                // The item is given after the inventory copy is made in Perform, so it is added on
                // top of the summoner's items.
                characterMasterLeft.inventory.GiveItemPermanent(PriraTix.VF2ContentPackProvider.itemTempStun, 1);

                characterMasterRight = new MasterSummon
                {
                    masterPrefab = PriraTix.VF2ContentPackProvider.masterMonsterBellMinion,
                    position = FindModelChild("SpawnPointRight").position,
                    rotation = FindModelChild("SpawnPointRight").rotation,
                    summonerBodyObject = characterBody.gameObject,
                    ignoreTeamMemberLimit = true,
                    inventoryToCopy = characterBody.master.inventory
                }.Perform();

                Deployable deployableRight = characterMasterRight.gameObject.AddComponent<Deployable>();
                deployableRight.onUndeploy = new UnityEvent();
                deployableRight.onUndeploy.AddListener(characterMasterRight.TrueKill);
                base.characterBody.master.AddDeployable(deployableRight, DeployableSlots.BellTowerDeployables);

                characterMasterRight.inventory.GiveItemPermanent(PriraTix.VF2ContentPackProvider.itemTempStun, 1);
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            ChildLocator modelChildLocator = GetModelChildLocator();
            if (modelChildLocator)
            {
                center.GetComponent<ParticleSystem>().Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                modelChildLocator.FindChild("PortalLight").gameObject.SetActive(false);
            }
        }

        public RoR2.CharacterMaster characterMasterLeft;
        public RoR2.CharacterMaster characterMasterRight;
        private Transform center;
        public float timer = 10f;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Inside FixedUpdate, Time.deltaTime returns the fixed step, so the default of 10
            // lasts 10 s of game time. This countdown also runs on clients.
            timer -= Time.deltaTime;
            if(timer <= 0)
            {
                this.outer.SetNextStateToMain();
            }

            if(NetworkServer.active)
            {
                // The checks are nested, so the state ends early only once neither minion has a
                // body with a living HealthComponent. One surviving minion keeps it running until
                // the timer ends.
                if(!characterMasterLeft.GetBody() || !characterMasterLeft.GetBody().healthComponent.alive)
                {
                    if(!characterMasterRight.GetBody() || !characterMasterRight.GetBody().healthComponent.alive)
                    {
                        this.outer.SetNextStateToMain();
                    }
                }
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}

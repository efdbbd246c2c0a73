/*
 * Summons two random enemies drawn from the mixed-enemy director cards and links each one to the
 * caster's portal with a beam. On the server, OnEnter draws one card for the front spawn point and
 * one for the back, spawns each with a copy of the summoner's inventory, and gives each
 * itemTempStun. Unlike BTSummon, no Deployable is attached. FixedUpdate builds a beam under each
 * summon once its body exists and leaves after 10 s. OnExit destroys the beams.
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
using System;
using VoidFuryResurrected;
using BellTowerCSharp;

namespace BTEntityStates.BellTower
{
    public class BTSummonAny : BaseState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            ChildLocator modelChildLocator = GetModelChildLocator();
            if(modelChildLocator)
            {
                // center stays null when no ChildLocator is found, and both beams' end points take
                // their follow target from it.
                center = modelChildLocator.FindChild("Portal");
            }
            else Debug.LogWarning("[BTPlugin]: Couldn't find ChildLocator!");

            AkSoundEngine.PostEvent("BRASSMONOLITH_SUMMON", gameObject);

            if(NetworkServer.active)
            {
                // One weighted selection serves both draws, so the two summons can be the same
                // monster.
                WeightedSelection<DirectorCard> weightedSelection = RoR2Content.mixEnemyMonsterCards.GenerateDirectorCardWeightedSelection();
                DirectorCard card = weightedSelection.Evaluate(UnityEngine.Random.value);
                SpawnCard spawnCard = card.spawnCard;
                // Redraws until a card costs under 400 credits and uses the Human hull. The
                // initial draw and nine redraws are checked. If all ten fail, an eleventh draw is
                // used without a check.
                for(int i = 0; i < 10; i++)
                {
                    if(spawnCard.directorCreditCost < 400 && spawnCard.hullSize == HullClassification.Human) break;
                    card = weightedSelection.Evaluate(UnityEngine.Random.value);
                    spawnCard = card.spawnCard;
                }
                characterMasterLeft = new MasterSummon
                {
                    masterPrefab = spawnCard.prefab,
                    position = FindModelChild("SpawnPointFront").position,
                    rotation = FindModelChild("SpawnPointFront").rotation,
                    summonerBodyObject = characterBody.gameObject,
                    ignoreTeamMemberLimit = true,
                    inventoryToCopy = characterBody.master.inventory
                }.Perform();

                DirectorCard card2 = weightedSelection.Evaluate(UnityEngine.Random.value);
                SpawnCard spawnCard2 = card2.spawnCard;
                for(int i = 0; i < 10; i++)
                {
                    if(spawnCard2.directorCreditCost < 400 && spawnCard2.hullSize == HullClassification.Human) break;
                    card2 = weightedSelection.Evaluate(UnityEngine.Random.value);
                    spawnCard2 = card2.spawnCard;
                }

                // Each summon gets itemTempStun after Perform, so the item is added on top of the
                // copied inventory.
                characterMasterLeft.inventory.GiveItemPermanent(PriraTix.VF2ContentPackProvider.itemTempStun, 1);

                characterMasterRight = new MasterSummon
                {
                    masterPrefab = spawnCard2.prefab,
                    position = FindModelChild("SpawnPointBack").position,
                    rotation = FindModelChild("SpawnPointBack").rotation,
                    summonerBodyObject = characterBody.gameObject,
                    ignoreTeamMemberLimit = true,
                    inventoryToCopy = characterBody.master.inventory
                }.Perform();

                characterMasterRight.inventory.GiveItemPermanent(PriraTix.VF2ContentPackProvider.itemTempStun, 1);
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            if(beamLeft)
            {
                UnityEngine.Object.Destroy(beamLeft);
            }
            if(beamRight)
            {
                UnityEngine.Object.Destroy(beamRight);
            }
        }

        public RoR2.CharacterMaster characterMasterLeft;
        public RoR2.CharacterMaster characterMasterRight;
        public GameObject beamLeft;
        public GameObject beamRight;
        private Transform center;
        public float timer = 10f;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // There is no early exit when the summons die. The state runs its full 10 s unless it
            // is interrupted.
            timer -= Time.deltaTime;
            if(timer <= 0)
            {
                outer.SetNextStateToMain();
            }

            if(NetworkServer.active)
            {
                // A beam is built only when none exists, so each summon gets one. If a beam is
                // destroyed while its summon's body still exists, the next step builds a new one.
                if(!beamLeft && characterMasterLeft && characterMasterLeft.GetBody())
                {
                    // The beam is parented to the summon's main hurt box, and its end point's
                    // CopyTransform follows the portal center, so BeamController draws a line from
                    // the summon to the portal.
                    beamLeft = UnityEngine.Object.Instantiate(PriraTix.VF2ContentPackProvider.beamEffect, characterMasterLeft.GetBody().mainHurtBox.transform);
                    beamLeft.GetComponentInChildren<BeamController>().endPoint.GetComponent<CopyTransform>().target = this.center.gameObject;
                }
                if(!beamRight && characterMasterRight && characterMasterRight.GetBody())
                {
                    beamRight = UnityEngine.Object.Instantiate(PriraTix.VF2ContentPackProvider.beamEffect, characterMasterRight.GetBody().mainHurtBox.transform);
                    beamRight.GetComponentInChildren<BeamController>().endPoint.GetComponent<CopyTransform>().target = this.center.gameObject;
                }
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}

/*
 * A summoning state that spawns two randomly chosen enemies at the model's front and back spawn
 * points and ties a beam from each to the portal for up to ten seconds. The server draws each
 * enemy from the mixed monster director cards, preferring cheap human-sized ones, copies the
 * summoner's inventory into it and gives it one itemTempStun. FixedUpdate adds each beam once its
 * summon has a body and counts down the timer. OnExit destroys the beams, but the summons
 * themselves are not removed here.
 */
using EntityStates;
using RoR2;
using PriraTix;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;
using UnityEngine.AddressableAssets;

namespace BTEntityStates.BellTower {
    public class BTSummonAny : BaseState {
        public float timer = 10f;

        public CharacterMaster characterMasterLeft;
        public CharacterMaster characterMasterRight;
        /// <summary>
        /// Beam effect instances, created on the server in FixedUpdate and destroyed in OnExit; a
        /// missing or destroyed beam is created again while its summon still has a body.
        /// </summary>
        public GameObject beamLeft;
        public GameObject beamRight;

        private Transform center;

        public override void OnEnter() {
            base.OnEnter();

            ChildLocator modelChildLocator = base.GetModelChildLocator();
            if (modelChildLocator) {
                this.center = modelChildLocator.FindChild("Portal");
            } else {
                Debug.LogWarning("[BTPlugin]: Couldn't find ChildLocator!");
            }

            AkSoundEngine.PostEvent("BRASSMONOLITH_SUMMON", base.gameObject);

            if (!NetworkServer.active) return;

            // One weighted table is built and reused for both draws, so each pick follows the card
            // weights.
            WeightedSelection<DirectorCard> weightedSelection = RoR2Content.mixEnemyMonsterCards.GenerateDirectorCardWeightedSelection();
            SpawnCard spawnCard = weightedSelection.Evaluate(UnityEngine.Random.value).spawnCard;

            // Up to ten rerolls look for a card costing under 400 credits with a human hull. That
            // makes at most eleven draws, and if none qualifies, the last one drawn is used
            // unchecked.
            for (int i = 0; i < 10; i++) {
                if (spawnCard.directorCreditCost < 400 && spawnCard.hullSize == HullClassification.Human) {
                    break;
                }
                spawnCard = weightedSelection.Evaluate(UnityEngine.Random.value).spawnCard;
            }

            this.characterMasterLeft = new MasterSummon {
                masterPrefab = spawnCard.prefab,
                position = base.FindModelChild("SpawnPointFront").position,
                rotation = base.FindModelChild("SpawnPointFront").rotation,
                summonerBodyObject = base.characterBody.gameObject,
                ignoreTeamMemberLimit = true,
                inventoryToCopy = base.characterBody.master.inventory
            }.Perform();

            // The second summon draws again on its own, so both may end up with the same card.
            spawnCard = weightedSelection.Evaluate(UnityEngine.Random.value).spawnCard;

            for (int i = 0; i < 10; i++) {
                if (spawnCard.directorCreditCost < 400 && spawnCard.hullSize == HullClassification.Human) {
                    break;
                }
                spawnCard = weightedSelection.Evaluate(UnityEngine.Random.value).spawnCard;
            }

            this.characterMasterLeft.inventory.GiveItemPermanent(VF2ContentPackProvider.itemTempStun, 1);
            this.characterMasterRight = new MasterSummon {
                masterPrefab = spawnCard.prefab,
                position = base.FindModelChild("SpawnPointBack").position,
                rotation = base.FindModelChild("SpawnPointBack").rotation,
                summonerBodyObject = base.characterBody.gameObject,
                ignoreTeamMemberLimit = true,
                inventoryToCopy = base.characterBody.master.inventory
            }.Perform();

            this.characterMasterRight.inventory.GiveItemPermanent(VF2ContentPackProvider.itemTempStun, 1);
        }

        public override void OnExit() {
            base.OnExit();

            if (this.beamLeft) {
                UnityEngine.Object.Destroy(this.beamLeft);
            }

            if (this.beamRight) {
                UnityEngine.Object.Destroy(this.beamRight);
            }
        }

        public override void FixedUpdate() {
            base.FixedUpdate();
            this.timer -= Time.deltaTime;

            // Only the timer ends this state; the summons dying does not end it early.
            if (this.timer <= 0f) {
                this.outer.SetNextStateToMain();
            }

            if (NetworkServer.active) {
                // The beam is parented to the summon's main hurt box so it follows the body, and
                // CopyTransform makes its end point copy the portal transform each frame.
                if (!this.beamLeft && this.characterMasterLeft && this.characterMasterLeft.GetBody()) {
                    this.beamLeft = UnityEngine.Object.Instantiate(VF2ContentPackProvider.beamEffect, this.characterMasterLeft.GetBody().mainHurtBox.transform);
                    this.beamLeft.GetComponentInChildren<BellTowerCSharp.BeamController>().endPoint.GetComponent<BellTowerCSharp.CopyTransform>().target = this.center.gameObject;
                }

                if (!this.beamRight && this.characterMasterRight && this.characterMasterRight.GetBody()) {
                    this.beamRight = UnityEngine.Object.Instantiate(VF2ContentPackProvider.beamEffect, this.characterMasterRight.GetBody().mainHurtBox.transform);
                    this.beamRight.GetComponentInChildren<BellTowerCSharp.BeamController>().endPoint.GetComponent<BellTowerCSharp.CopyTransform>().target = this.center.gameObject;
                }
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority() {
            return InterruptPriority.PrioritySkill;
        }
    }
}

/*
 * Lets a shrine hand out a hidden tar corruption item through orbs and then replaces death for
 * anyone carrying it. While the component exists, it hooks every CharacterMaster death: a master
 * holding the tar item loses all of it, and on the server it goes through death bookkeeping with a
 * respawn queued on its EssenceOfTarController instead of the normal death path.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace PriraTix
{
    public class ShrineOfTarComponent : MonoBehaviour
    {
        public Transform[] orbStartPosistions;

        public void Start()
        {
            On.RoR2.CharacterMaster.OnBodyDeath += CharacterMaster_OnBodyDeath;
        }

        public void OnDestroy()
        {
            On.RoR2.CharacterMaster.OnBodyDeath -= CharacterMaster_OnBodyDeath;
        }

        private void CharacterMaster_OnBodyDeath(On.RoR2.CharacterMaster.orig_OnBodyDeath orig, CharacterMaster self, CharacterBody body)
        {
            // The original OnBodyDeath is skipped entirely in this branch, so only the steps below
            // run; because the item is reset to zero, the next death takes the normal path.
            if(self.inventory && self.inventory.GetItemCountPermanent(VF2ContentPackProvider.tarCorruptionHiddenDef) > 0)
            {
                self.inventory.ResetItemPermanent(VF2ContentPackProvider.tarCorruptionHiddenDef);
                if (NetworkServer.active)
                {
                    self.lostBodyToDeath = true;
                    self.deathFootPosition = body.footPosition;
                    foreach (RoR2.CharacterAI.BaseAI baseAI in self.aiComponents)
                    {
                        baseAI.OnBodyDeath(body);
                    }
                    if (self.playerCharacterMasterController)
                    {
                        self.playerCharacterMasterController.OnBodyDeath();
                    }
                    EssenceOfTarController essenceOfTarController = self.gameObject.GetComponent<EssenceOfTarController>();
                    if (essenceOfTarController)
                    {
                        essenceOfTarController.doRespawn = true;
                        // Queues a respawn after two seconds; without the controller, nothing here
                        // respawns the master.
                        essenceOfTarController.respawnTimer = 2f;
                    }
                    self.ResetLifeStopwatch();
                }
                self.onBodyDeath?.Invoke();
            }
            else
            {
                orig(self, body);
            }
        }


        /// <summary>
        /// Sends one TarEssenceOrb per start position to the interactor's main hurt box, but only
        /// if they hold no tar item yet; an empty array sends nothing.
        /// </summary>
        public void Begin(Interactor i)
        {
            if (i)
            {
                CharacterBody cBody = i.gameObject.GetComponent<CharacterBody>();
                if(cBody && cBody.mainHurtBox && cBody.inventory && cBody.inventory.GetItemCountPermanent(VF2ContentPackProvider.tarCorruptionHiddenDef) <= 0)
                {
                    foreach(Transform t in orbStartPosistions)
                    {
                        TarEssenceOrb essenceOrb = new TarEssenceOrb();
                        essenceOrb.target = cBody.mainHurtBox;
                        essenceOrb.origin = t.position;
                        RoR2.Orbs.OrbManager.instance.AddOrb(essenceOrb);
                    }
                }
            }
            else
            {
                Debug.LogWarning("ShrineOfTarComponent.Begin(Interactor)");
            }
        }
    }
}

/*
 * Lets a master carrying the hidden tar-corruption item cheat one death. A hook on
 * CharacterMaster.OnBodyDeath removes every stack of that item and, on the server, repeats the
 * death bookkeeping but arms the master's EssenceOfTarController to respawn it after 2 seconds
 * instead of running the normal death. Begin fires one TarEssenceOrb from each start position at
 * an interactor's body if that body does not already carry the item. The hook is added in Start
 * and removed in OnDestroy, so it is live only while a shrine exists.
 */
using UnityEngine;
using RoR2;
using RoR2.Orbs;
using UnityEngine.Networking;
using R2API.Networking.Interfaces;

namespace PriraTix
{
    public class ShrineOfTarComponent : MonoBehaviour
    {
        /// <summary>
        /// Each transform yields one orb per Begin, so the array length sets how many orbs fly, and
        /// an empty array fires none.
        /// </summary>
        public Transform[] orbStartPosistions;

        public void Start()
        {
            On.RoR2.CharacterMaster.OnBodyDeath += CharacterMaster_OnBodyDeath;
        }

        public void OnDestroy()
        {
            On.RoR2.CharacterMaster.OnBodyDeath -= CharacterMaster_OnBodyDeath;
        }

        //Called when something dies
        private void CharacterMaster_OnBodyDeath(On.RoR2.CharacterMaster.orig_OnBodyDeath orig, CharacterMaster self, CharacterBody body)
        {
            // Any positive count takes this path, and ResetItemPermanent clears all stacks, so one
            // death uses up the whole effect.
            if (self.inventory && self.inventory.GetItemCountPermanent(VF2ContentPackProvider.tarCorruptionHiddenDef) > 0)
            {
                self.inventory.ResetItemPermanent(VF2ContentPackProvider.tarCorruptionHiddenDef);

                //Copy and pasted orig, needed to bypass hook for revival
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

                    {
                        EssenceOfTarController essenceOfTarController = self.gameObject.GetComponent<EssenceOfTarController>();
                        if (essenceOfTarController)
                        {
                            essenceOfTarController.doRespawn = true;
                            // A respawn is armed only if the master has an EssenceOfTarController;
                            // without one, the master is still marked dead and orig is still
                            // skipped.
                            essenceOfTarController.respawnTimer = 2f;
                        }

                        self.ResetLifeStopwatch();
                    }
                }
                // The onBodyDeath event is invoked outside the server check, so its listeners run
                // on every peer that reaches this hook.
                self.onBodyDeath?.Invoke();
            }
            else
            {
                orig(self, body);
            }
        }

        //Begin orb
        public void Begin(Interactor i)
        {
            if (i)
            {
                CharacterBody body = i.gameObject.GetComponent<CharacterBody>();
                // Bodies that already carry the hidden item get no orbs, and a body needs a main
                // hurtbox because the orbs target it.
                if (body && body.mainHurtBox && body.inventory && body.inventory.GetItemCountPermanent(VF2ContentPackProvider.tarCorruptionHiddenDef) <= 0)
                {
                    foreach (Transform origin in orbStartPosistions)
                    {
                        TarEssenceOrb orb = new TarEssenceOrb();
                        orb.target = body.mainHurtBox;
                        orb.origin = origin.position;
                        OrbManager.instance.AddOrb(orb);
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

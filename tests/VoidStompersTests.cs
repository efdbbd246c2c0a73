/*
 * Tests the void stompers item. Holding it attaches a networked controller to the body, and a held
 * jump charges the stompers. Letting go blasts nearby enemies for damage scaled by the charge,
 * then a cooldown runs that gets shorter with more stacks. Other tests check the calf displays,
 * the display rules copied for the stompers and the sage's book, and the LookingGlass stat lines.
 * Wearer starts a fresh run for the stompers tests, and Braces finds the state machine that holds
 * the stompers' states.
 */
using System.Collections.Generic;
using System.Linq;
using ForgottenRelicsEntityStates.VoidStompers;
using LookingGlass.ItemStatsNameSpace;
using RoR2;
using StandIn;
using UnityEngine;
using Xunit;

namespace PriraTix.Tests
{
    public class VoidStompersTests
    {
        /// <summary>
        /// Starts a new run, gives the first player the stacks, and runs one frame so the item's
        /// behaviour attaches.
        /// </summary>
        static CharacterBody Wearer(int stacks = 1)
        {
            TestHost.NewRun();
            CharacterBody body = TestHost.Player();
            body.inventory.GiveItem(VF2ContentPackProvider.voidStompersDef, stacks);
            Engine.Frame();
            return body;
        }

        /// <summary>
        /// Returns null when no stompers state is found for the body, for example after the item is
        /// gone.
        /// </summary>
        static EntityStateMachine Braces(CharacterBody body) => BaseVoidStompersState.FindForBody(body)?.outer;

        [Fact]
        public void HoldingTheItemAttachesTheControllerOnTheServerAndTakingItRemovesIt()
        {
            CharacterBody body = Wearer();

            Assert.Equal(body, body.GetComponent<VoidStompersItemBehavior>().body);
            EntityStateMachine braces = Braces(body);
            Assert.IsType<VoidStompersCharge>(braces.state);
            Assert.Equal(body, braces.GetComponent<NetworkedBodyAttachment>().attachedBody);
            // The controller is parented under the body and has a live network id.
            Assert.Equal(body.transform, braces.transform.parent);
            Assert.NotEqual(UnityEngine.Networking.NetworkInstanceId.Invalid, braces.GetComponent<UnityEngine.Networking.NetworkIdentity>().netId);

            body.inventory.RemoveItem(VF2ContentPackProvider.voidStompersDef);
            // 0.04 s is enough for the behaviour and the controller to be removed.
            Engine.Run(0.04f);
            Assert.Null(body.GetComponent<VoidStompersItemBehavior>());
            // Unity's truth test shows the controller's object has been destroyed.
            Assert.False(braces);
            Assert.Null(Braces(body));
        }

        [Fact]
        public void ReleasedChargeBlastsEnemiesByChargeThenCoolsDownByStacks()
        {
            const float held = 3f;
            CharacterBody body = Wearer(stacks: 2);
            CharacterBody enemy = TestBodies.Make(TeamIndex.Monster, new Vector3(5f, 0f, 0f));
            // A second enemy at 30 m must be outside the blast, as the single-hit check below
            // shows.
            TestBodies.Make(TeamIndex.Monster, new Vector3(30f, 0f, 0f));

            body.inputBank.jump.PushState(true);
            Engine.Run(held);
            // The charge is read before release; it is capped at maxChargeDuration.
            float charged = ((VoidStompersCharge)Braces(body).state).inputStopwatch;
            Assert.Equal(Mathf.Min(held, VoidStompersCharge.maxChargeDuration), charged, 1);
            body.inputBank.jump.PushState(false);
            // Hits collects every damage report made during the call.
            List<DamageReport> hits = TestBodies.Hits(() => Engine.Run(0.04f));

            Assert.Equal(enemy, hits.Single().victimBody);
            Assert.Equal(body, hits[0].attackerBody);
            // The damage coefficient is interpolated linearly from the minimum to the maximum by
            // the charged fraction. Half the maximum charge gives the midpoint.
            float coefficient = Mathf.Lerp(VoidStompersExplode.minimumDamageCoefficient, VoidStompersExplode.maximumDamageCoefficient, charged / VoidStompersCharge.maxChargeDuration);
            Assert.Equal(body.damage * coefficient, hits[0].damageInfo.damage, 1);
            Assert.IsType<VoidStompersCooldown>(Braces(body).state);
            // With 2 stacks the cooldown is baseDuration / 2. The state is still cooling 0.1 s
            // before that and is charging again 0.1 s after it.
            Engine.Run(VoidStompersCooldown.baseDuration / 2f - 0.1f);
            Assert.IsType<VoidStompersCooldown>(Braces(body).state);
            Engine.Run(0.2f);
            Assert.IsType<VoidStompersCharge>(Braces(body).state);
        }

        [Fact]
        public void DisplayHidesDuringCooldownAndChargedParticlesPlayAtFullCharge()
        {
            CharacterBody body = Wearer();
            VoidStomperEffects[] displays = body.GetComponentsInChildren<VoidStomperEffects>();
            // One display sits under each calf, left first.
            Assert.Equal(new[] { "CalfL", "CalfR" }, displays.Select(d => d.transform.parent.name));
            VoidStomperEffects display = displays[0];
            bool Shown() => display.gameObjects[0].activeSelf && display.particles[0].isPlaying;

            body.inputBank.jump.PushState(true);
            // Just before full charge the display shows, and the charged particles have not
            // started.
            Engine.Run(VoidStompersCharge.maxChargeDuration - 0.1f);
            Assert.True(Shown());
            Assert.False(display.particlesCharged[0].isPlaying);
            Engine.Run(0.2f);
            Assert.True(display.particlesCharged[0].isPlaying);

            body.inputBank.jump.PushState(false);
            Engine.Run(0.1f);
            // During the cooldown the display object and both particle sets are all off.
            Assert.False(display.gameObjects[0].activeSelf || display.particles[0].isPlaying || display.particlesCharged[0].isPlaying);
            // Once the full base cooldown has passed, the display shows again.
            Engine.Run(VoidStompersCooldown.baseDuration);
            Assert.True(Shown());
        }

        [Fact]
        public void DisplayRulesPutTheBookOnEachListedSurvivorAndTheBracesWhereTheFallBootsGo()
        {
            TestHost.EnsureStarted();
            ItemDef book = VF2ContentPackProvider.sagesBookDef, braces = VF2ContentPackProvider.voidStompersDef;
            // Only body models that have a display rule set.
            var models = BodyCatalog.allBodyPrefabs.Select(b => b.GetComponent<ModelLocator>()?.modelTransform?.GetComponent<CharacterModel>()).Where(m => m && m.itemDisplayRuleSet).ToList();

            // The book: on each survivor model the list names, under the child its rule names.
            var withBook = models.Where(m => !m.itemDisplayRuleSet.GetItemDisplayRuleGroup(book.itemIndex).isEmpty).ToList();
            // The models with the book are exactly the ones keyed in the list, compared as sorted
            // names.
            Assert.Equal(FRItemIDRS.originalIDRS.Keys.OrderBy(k => k), withBook.Select(m => m.name).OrderBy(k => k));
            Assert.All(withBook, m =>
            {
                // Each of those models has one book rule, using the book display, on a child the
                // model actually has.
                ItemDisplayRule rule = m.itemDisplayRuleSet.GetItemDisplayRuleGroup(book.itemIndex).rules.Single();
                Assert.Equal(VF2ContentPackProvider.sagesBookDisplay, rule.followerPrefab);
                Assert.True(m.GetComponent<ChildLocator>().FindChild(rule.childName));
            });

            // The braces: the fall boots' rules with the braces' display, on every body that has them.
            Assert.All(models, m =>
            {
                ItemDisplayRule[] boots = m.itemDisplayRuleSet.GetItemDisplayRuleGroup(RoR2Content.Items.FallBoots.itemIndex).rules;
                ItemDisplayRule[] copy = m.itemDisplayRuleSet.GetItemDisplayRuleGroup(braces.itemIndex).rules;
                // On every model the stompers copy the fall boots' child, position and scale, rule
                // for rule and in order.
                Assert.Equal(boots.Select(r => (r.childName, r.localPos, r.localScale)), copy.Select(r => (r.childName, r.localPos, r.localScale)));
                Assert.All(copy, r => Assert.Equal(VF2ContentPackProvider.voidStompersDisplay, r.followerPrefab));
            });
            // At least one model has two stompers rules.
            Assert.Contains(models, m => m.itemDisplayRuleSet.GetItemDisplayRuleGroup(braces.itemIndex).rules.Length == 2);

            // In a run, the player's book shows on the thigh.
            TestHost.NewRun();
            CharacterBody body = TestHost.Player();
            body.inventory.GiveItem(book);
            Transform thigh = body.modelLocator.modelTransform.GetComponent<ChildLocator>().FindChild("ThighL");
            // The first child under the left thigh is the book display, matched by prefix because
            // instantiated names carry a suffix.
            Assert.StartsWith(VF2ContentPackProvider.sagesBookDisplay.name, thigh.GetChild(0).name);
        }

        [Fact]
        public void LookingGlassInstalledWithThePlugInGetsTheStatLines()
        {
            // The test host's loader installs the LookingGlass stand-in, so Main.Awake started the
            // integration and the lines were registered once the item catalog was ready.
            TestHost.EnsureStarted();
            Dictionary<int, ItemStatsDef> table = ItemDefinitions.allItemDefinitions;
            ItemStatsDef stompers = table[(int)VF2ContentPackProvider.voidStompersDef.itemIndex];
            // The stompers show five lines: two damage values and three utility values.
            Assert.Equal(5, stompers.descriptions.Count);
            Assert.Equal(new[] { ItemStatsDef.ValueType.Damage, ItemStatsDef.ValueType.Damage, ItemStatsDef.ValueType.Utility, ItemStatsDef.ValueType.Utility, ItemStatsDef.ValueType.Utility }, stompers.valueTypes);
            // At 4 stacks the cooldown line is baseDuration / 4; the fourth value is 15 at any
            // count.
            Assert.Equal(new List<float> { VoidStompersExplode.minimumDamageCoefficient, VoidStompersExplode.maximumDamageCoefficient, VoidStompersExplode.radius, 15f, VoidStompersCooldown.baseDuration / 4f }, stompers.calculateValuesFlat(4));
            // The essence of tar's values at one stack.
            Assert.Equal(new List<float> { 0.1f, 3f }, table[(int)VF2ContentPackProvider.essenceOfTarDef.itemIndex].calculateValuesFlat(1));
        }
    }
}

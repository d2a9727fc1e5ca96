/*
 * Checks simulation rules on one game built with seed 42 at medium difficulty. NewGame builds it
 * once, and IClassFixture shares it with every test in the class. Tests reach the rules through
 * Game.Domains and call them directly, on the map, update importance, crimes, kinship, marriage,
 * negotiation, childbirth, tactics, vassal masters, conquest and fleet rounding. Some tests change
 * the shared game, such as the player house, a masked infrastructure level or a house's home
 * system, and only the masking is undone. So what a later test finds can depend on the tests run
 * before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.ChildrenSys;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.EconomySys;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Marriage;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution;
using Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.TacticEffects;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Scripts;
using Telmetra.StarDynasties.Engine.Text;
using Xunit;

namespace Engine.Tests
{
    public class SimulationTests : IClassFixture<SimulationTests.NewGame>
    {
        public class NewGame
        {
            public readonly Game Game;

            public NewGame()
            {
                // The engine is started and the creator pack library loaded before the Game
                // constructor runs.
                Main.Start();
                Main.EnsureCreatorPackLibraryLoaded();
                // The fixed seed fixes the galaxy, which is what lets the exact system count below
                // be asserted.
                Game = new Game(42, Difficulty.Medium, null, false);
            }
        }

        private readonly Game Game;

        public SimulationTests(NewGame newGame)
        {
            Game = newGame.Game;
        }

        [Fact]
        public void GeneratedMapIsConnectedAndItsStepDistancesFollowTheLinks()
        {
            var systems = Game.Galaxy.AllStarSystemList;
            // This count holds only for seed 42.
            Assert.Equal(314, systems.Count);
            foreach (var system in systems)
            {
                // Every link must be listed from both ends and be exactly one step long.
                Assert.All(system.LinkedSystemList, linked =>
                {
                    Assert.Contains(system, linked.LinkedSystemList);
                    Assert.Equal(1, system.GetStepDistance(linked));
                });
                foreach (var other in systems)
                {
                    // Every system has a distance to every other, one more than the nearest link's.
                    var distance = system.GetStepDistance(other);
                    Assert.Equal(distance, other.GetStepDistance(system));
                    if (other == system)
                        Assert.Equal(0, distance);
                    else
                        Assert.Equal(distance - 1, system.LinkedSystemList.Min(linked => linked.GetStepDistance(other)));
                }
            }
        }

        [Fact]
        public void UpdateRelatedToThePlayerOutranksAnUnrelatedOne()
        {
            // Changes the player house of the shared game; it is not changed back.
            var playerHouse = Game.Galaxy.HouseList.First(h => h.IsRuling() && h.GetCurrentHead() != null);
            Game.Domains.Get<CoreDom>().PlayerManagement.SetPlayerHouse(playerHouse);
            // The stranger is alive, in another house, not a house head and not kin of the player
            // character.
            var stranger = Game.Galaxy.CharacterList.First(c => c.IsAlive() && c.House != null && c.House != playerHouse && !c.IsHead()
                && !Game.Domains.Get<KinshipDom>().AreKinRelated(Game.PlayerCharacter, c));

            // Both updates are built with the same arguments, so the related character is the only
            // difference between them.
            var playerUpdate = EventUpdate.Get(Game, "PlayerUpdate", null, StoryAbstraction.LeakyIndependent, ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            playerUpdate.AddRelatedCharacter(Game.PlayerCharacter);
            var strangerUpdate = EventUpdate.Get(Game, "StrangerUpdate", null, StoryAbstraction.LeakyIndependent, ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            strangerUpdate.AddRelatedCharacter(stranger);

            // MajorAtImportance is the threshold the player's update must reach and the stranger's
            // must stay below.
            Assert.True(playerUpdate.GetImportance() >= EventUpdate.MajorAtImportance);
            Assert.True(strangerUpdate.GetImportance() < EventUpdate.MajorAtImportance);
        }

        [Fact]
        public void UnpermittedChildIsAMinorCrimeAgainstALeadingHouseAndTrivialOtherwise()
        {
            var children = Game.Domains.Get<ChildrenDom>();
            var actor = Game.Galaxy.CharacterList.First(c => c.IsAlive() && c.IsAdult());
            // Both victims head houses other than the actor's, one leading and one not; First
            // throws if either kind is missing.
            var leadingHead = Game.Galaxy.HouseList.First(h => h.IsLeading() && h.GetCurrentHead() != null && h != actor.House).GetCurrentHead();
            var otherHead = Game.Galaxy.HouseList.First(h => !h.IsLeading() && h.GetCurrentHead() != null && h != actor.House).GetCurrentHead();

            // Single requires each crime check to yield exactly one moral act.
            var againstLeading = children.UnpermittedChildCrime.GetMoralActs(actor, leadingHead).Single();
            var againstOther = children.UnpermittedChildCrime.GetMoralActs(actor, otherHead).Single();

            Assert.Equal(MoralActType.Crime, againstLeading.ActType);
            Assert.Contains(againstLeading.RuleList, r => r.Strength == MoralAmount.Minor);
            Assert.Contains(againstOther.RuleList, r => r.Strength == MoralAmount.Trivial);
        }

        [Fact]
        public void ParentsAreAtKinDistanceTwoAndSpousesAtThreeButNotGeneticKin()
        {
            var kinship = Game.Domains.Get<KinshipDom>();
            var child = Game.Galaxy.CharacterList.First(c => c.Father != null);
            // Neither spouse has a recorded father, so they cannot be linked through a father.
            var married = Game.Galaxy.CharacterList.First(c => c.SpouseList.Count > 0 && c.Father == null && c.SpouseList[0].Father == null);

            Assert.Equal(2, kinship.CalculateKinDistanceBetween(child, child.Father));
            Assert.Equal(3, kinship.CalculateKinDistanceBetween(married, married.SpouseList[0]));
            // At kin distance three, the spouses still count as genetically unrelated.
            Assert.Equal(KinshipDom.GeneticDistanceUnrelated, kinship.GetGeneticDistanceBetween(married, married.SpouseList[0]));
        }

        /// <summary>An ask the responder refuses outright but may grant as a favour, and that no threat or counter suits.</summary>
        class FavourOnlyAsk : Negotiable, IUtilityFactor
        {
            public FavourOnlyAsk(Game game, Character responder)
            {
                // Built as a plain request to the responder; the base class can later turn it into
                // a favour request.
                InitializeNegotiable(game, "Test.FavourOnlyAsk", responder, game.PlayerCharacter, NegotiableType.Request);
            }

            /// <summary>
            /// Lets the ask be made in repayment of past favours whenever a plain ask would be
            /// accepted outright.
            /// </summary>
            public override bool IsFavourIfOutrightAccept { get { return true; } }
            /// <summary>
            /// Compatible only with null, so no threat or counter-offer can be combined with the
            /// ask.
            /// </summary>
            public override bool IsCompatibleExt(Negotiable other) { return other == null; }

            protected override void AppendRefuseFactors(IList<IUtilityFactor> factorList, Character character)
            {
                // The factor applies only when the character weighing the refusal is the ask's
                // Actor.
                if (character == Actor) factorList.Add(this);
            }

            float IUtilityFactor.GetValue(Character character)
            {
                // A large refusal weight of 1000 for the plain ask and a small weight of 10 once
                // it is a favour request; this gap gives the two different predictions asserted
                // below.
                return NegotiableType == NegotiableType.FavourRequest ? 10f : 1000f;
            }
        }

        [Fact]
        public void AnAskThatMayBeGrantedAsAFavourIsNotPredictedRefused()
        {
            // Changes the shared game's player house, the same way the update-importance test
            // does.
            var playerHouse = Game.Galaxy.HouseList.First(h => h.IsRuling() && h.GetCurrentHead() != null);
            Game.Domains.Get<CoreDom>().PlayerManagement.SetPlayerHouse(playerHouse);
            var responder = Game.Galaxy.HouseList.First(h => h != playerHouse && h.GetCurrentHead() != null).GetCurrentHead();

            using (var text = LazyText.Get())
            {
                // Predict writes its explanation into the text and returns the overall outcome.
                var prediction = Game.Domains.Get<NegotiationDom>().PlayerRequestOrDemand.Predict(responder, new FavourOnlyAsk(Game, responder), text, false);

                Assert.Contains("<nv>Will Refuse</nv> if you ask politely", text.ToString());
                Assert.Contains("<v>May Accept</v> if you make request in repayment of past favours", text.ToString());
                // Refused when asked politely but possibly accepted as a favour, so the overall
                // prediction is Uncertain.
                Assert.Equal(ExpectedResponseOutcome.Uncertain, prediction);
            }
        }

        [Fact]
        public void CloseKinMayNotBeMarried()
        {
            var personal = Game.Domains.Get<PersonalDom>();
            var kinship = Game.Domains.Get<KinshipDom>();
            var marriageable = Game.Galaxy.CharacterList.Where(personal.CanBeMarried).ToList();
            // Pairs of marriageable characters in the same house whose genetic distance is below
            // MarriageDom.MinGeneticDistance; both orders of each pair are included.
            var closeKin = marriageable.SelectMany(c => marriageable.Where(o => o != c && o.House == c.House
                && kinship.GetGeneticDistanceBetween(c, o) < MarriageDom.MinGeneticDistance).Select(o => (c, o))).ToList();

            // Ensures the generated galaxy has such pairs at all, so the check below actually
            // tests something.
            Assert.NotEmpty(closeKin);
            Assert.DoesNotContain(closeKin, p => personal.CanBeMarriedToEachOther(p.c, p.o));
        }

        [Fact]
        public void SicklyChildbirthComplicationsFallAsMedicalCareImproves()
        {
            // Medical care of 0, 6 and 15 with the sickly flag set; the probability must fall
            // strictly at each step.
            var noCare = PregnancyComponent.GetProbabilityOfChildbirthComplications(0f, true);
            var moderateCare = PregnancyComponent.GetProbabilityOfChildbirthComplications(6f, true);

            Assert.True(moderateCare < noCare);
            Assert.True(PregnancyComponent.GetProbabilityOfChildbirthComplications(15f, true) < moderateCare);
        }

        [Fact]
        public void AnEnemyCommanderDeathEffectIsScoredAsGoodForItsOwnSide()
        {
            // Built as an offence effect with the single argument "2"; no tactic is passed.
            var effect = (ITacticEffectUtility)new EnemyCommanderDeathTacticEffectFactory(Game).Create(null, TacticEffectType.Offense, new[] { "2" });

            // Scored 1 for its own side and -2 for the other.
            Assert.Equal(1f, effect.GetUtility(true, null));
            Assert.Equal(-2f, effect.GetUtility(false, null));
        }

        private class MasterChanges : IEntityEventSubscriber<HouseMasterChangedEventArgs>
        {
            /// <summary>
            /// Records each event as (house, previous master, new master).
            /// </summary>
            public readonly List<(House, House, House)> Seen = new List<(House, House, House)>();

            public void HandleEvent(Entity entity, HouseMasterChangedEventArgs eventArgs)
            {
                Seen.Add((eventArgs.House, eventArgs.PrevMasterHouse, eventArgs.NewMasterHouse));
            }
        }

        [Fact]
        public void AHouseMovedToNoHomeSystemIsToldItHasNoMaster()
        {
            var game = Game;
            var core = game.Domains.Get<CoreDom>();
            // An enabled house that does not rule and currently has a master.
            var house = game.Galaxy.HouseList.First(h => h.IsEnabled && !h.IsRuling() && core.Traversal.GetMaster(h) != null);
            var master = core.Traversal.GetMaster(house);
            var changes = new MasterChanges();
            core.EdgeChanges.HouseMasterChangedEvent.Subscribe(changes);

            // The change runs inside ResolveEvent; unsubscribing straight after keeps later events
            // out of the list.
            game.Events.ResolveEvent(() => core.EdgeChanges.ChangeHomeSystemOfHouse(house, null));
            core.EdgeChanges.HouseMasterChangedEvent.Unsubscribe(changes);

            // The previous master is reported, with null as the new master.
            Assert.Contains((house, master, (House)null), changes.Seen);
        }

        [Fact]
        public void AMasterWithNoVassalNearAConqueredSystemKeepsItAndBearsTheAnnexation()
        {
            var game = Game;
            var crime = new UnjustifiedAnnexationCrime(game);
            var morality = game.Domains.Get<MoralityDom>();
            // The first nearby faction in a different league from the system's owner, taken as the
            // side that loses the system.
            Func<StarSystem, Faction> loser = s => s.Get<StarProximity>().NearbyFactionList.FirstOrDefault(f => f.League != s.Faction.League);
            // A system held by a master faction, with a loser nearby, with no other nearby faction
            // of its own league, and where the annexation crime gives at least one non-zero
            // outcome.
            var system = game.Galaxy.AllStarSystemList.First(s => s.Faction != null && s.Faction.IsMasterFaction() && loser(s) != null
                && !s.Get<StarProximity>().NearbyFactionList.Any(f => f != s.Faction && f.League == s.Faction.League)
                && morality.GetOutcomes(crime.GetMoralActs(s.GetCurrentLeader(), s, s.Faction, loser(s))).Any(o => o.Strength != 0));
            var updates = new List<string>();

            game.Events.ResolveEvent(() =>
            {
                // Updates raised by DetermineSystemOwner become children of this open update, and
                // their names are read before ResolveEvent returns.
                var conquest = game.Events.OpenUpdate("Conquest");
                new DetermineSystemOwner(game).Do(system, loser(system));
                updates.AddRange(conquest.ChildList.Select(u => u.UpdateName));
            });

            Assert.Contains("Politics.Wars.SystemConquered.UnjustifiedAnnexationUpdate", updates);
        }

        [Fact]
        public void TheTrueStateValueOfTakingASystemIgnoresItsMaskedWealth()
        {
            var utility = Game.Domains.Get<PoliticsDom>().TakeSystemOpportunityUtility;
            var leader = Game.Galaxy.CharacterList.First(c => c.IsAlive() && c.IsLeader());
            var system = Game.Galaxy.AllStarSystemList.First(s => s.Faction != null && s.Faction != leader.GetFaction()
                && utility.GetPrototypicalUtility(leader, s) > 0);
            var economy = system.Get<StarEconomy>();
            var trueValue = utility.GetPrototypicalUtility(leader, system);

            // Sets a masked level that always differs from the true one: 2 when the true level is
            // 1, otherwise 1.
            economy.MaskedInfrastructureLevel.Set(economy.InfrastructureLevel == 1 ? 2 : 1);
            var maskedValue = utility.GetPrototypicalUtility(leader, system);
            // Removes the masking again, so the shared game keeps its true infrastructure level.
            economy.MaskedInfrastructureLevel.ClearMasking();

            Assert.Equal(trueValue, maskedValue);
        }

        [Fact]
        public void AFleetOfOneShipClassIsNotCountedAsNoFleet()
        {
            // Ten in a single ship class counts as a fleet, while three components of 0.4 each
            // round to zero and give a zero fleet.
            Assert.True(new FleetStrength(10, 0, 0).IsNonZeroRounded);
            Assert.False(new FleetStrength(0.4f, 0.4f, 0.4f).IsNonZeroRounded);
        }
    }
}

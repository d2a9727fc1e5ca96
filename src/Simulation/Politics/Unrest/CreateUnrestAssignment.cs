/*
 * Runs unrest creation as a timed assignment given to a house member against a target system.
 * Instances come from a pool through Get, and the nested utility class scores candidates from a
 * political score at full effectiveness plus a moral adjustment that grows as effectiveness falls.
 * During the assignment, each pre-tick rolls for discovery, which raises a public failure update
 * through Discovered. On completion it produces a hidden update, a CreatedUnrestSecret and the
 * actual unrest, all inside one open event update.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Unrest
{
    using System;
    using Telmetra.StarDynasties.Engine.AI;
    using Telmetra.StarDynasties.Engine.AI.CalculationTree;
    using Telmetra.StarDynasties.Engine.DomainComponentModel;
    using Telmetra.StarDynasties.Engine.Evaluator;
    using Telmetra.StarDynasties.Engine.Memory;
    using Telmetra.StarDynasties.Engine.Memory.Collections;
    using Telmetra.StarDynasties.Engine.OpinionSys;
    using Telmetra.StarDynasties.Engine.Politics.AI;
    using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;
    using Telmetra.StarDynasties.Engine.Simulation.Core;
    using Telmetra.StarDynasties.Engine.Simulation.Military.Components;
    using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
    using Telmetra.StarDynasties.Engine.Simulation.Politics.AI;
    using Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion;
    using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
    using Telmetra.StarDynasties.Engine.SecuritySys;
    using Telmetra.StarDynasties.Engine.Text;
    using Telmetra.StarDynasties.Engine.Utility;

    internal class CreateUnrestAssignment : AssignmentOnSystem
    {
        private class CreateUnrestUtility : AssignmentUtility<CreateUnrestAssignment>
        {
            public CreateUnrestUtility(CreateUnrestAssignment assignment)
                : base(assignment)
            {
            }

            /// <summary>
            /// Multiplier for the moral term in GetUtility; at 0.25 it keeps a quarter of the
            /// heuristic's value.
            /// </summary>
            private const float SecretDifficultyMultiplier = .25f;

            /// <summary>
            /// Adds a moral adjustment to the base utility: (1 - effectiveness/100) times the
            /// comfort heuristic times 0.25. Effectiveness is therefore read on a 0 to 100 scale;
            /// at 80 the adjustment is 0.2 × h × 0.25 = 0.05h, and at 100 it disappears.
            /// </summary>
            public override float GetUtility(Character assignee, AssigneeLocation assigneeLocation)
            {
                float baseUtility = base.GetUtility(assignee, assigneeLocation);
                float effectiveness = Assignment.CalculateEffectiveness(assignee, assigneeLocation);

                PoliticsDom pdom = Assignment.Game.Domains.Get<PoliticsDom>();

                var morDom = Assignment.Game.Domains.Get<Simulation.Morality.MoralityDom>();

                UnrestDom unrestDom = Assignment.Game.Domains.Get<UnrestDom>();
                Character head = Assignment.House.GetCurrentHead();
                // The outcomes come from the crime as committed by our head against the target
                // system's current ruler. The pooled list is disposed when the using block ends.
                using (PooledList<Simulation.Morality.MoralActOutcome> moralActOutcomes =
                    unrestDom.CreatedUnrestCrime.GetOutcomes(head, Assignment.TargetSystem.GetCurrentRuler()).ToPooledList())
                {
                    float relativeMoralOpinion = MoralStrength.GetValue(moralActOutcomes);
                    // Median approval of our head is the heuristic's second input, next to the
                    // moral opinion derived from the outcomes.
                    float baseApproval = pdom.PoliticalBase.GetMedianApproval(Assignment.House.GetCurrentHead());
                    float moralityAdj = (1 - (effectiveness / 100)) // Scale by effectiveness
                          * FactorPoliticalComfortHeuristic.Calculate(relativeMoralOpinion, baseApproval)
                          * SecretDifficultyMultiplier; // It's ok ot expose to lesser degree, if it was not exposed
                    return baseUtility + moralityAdj;
                }
            }
            /// <summary>
            /// Political score without moral effects. A house whose head is a leader scores through
            /// its faction's view of the target faction. Any other house scores only when CoreDom's
            /// traversal reports the IsMaster relation between the target's ruling house and ours,
            /// and every other case returns 0.
            /// </summary>
            protected override float GetUtilityAtMaxEffectiveness()
            {
                float utility = 0;
                Character ourHead = Assignment.House.GetCurrentHead(); // Just to shorten the line below
                Character targetSystemRuler = Assignment.TargetSystem.GetCurrentRuler();

                RelationshipsDom relDom = Assignment.Game.Domains.Get<RelationshipsDom>();

                if (ourHead.IsLeader())
                {
                    // Handle by Leader
                    FactionPoliticsMap leaderPoliticsMap = Assignment.House.GetFaction().Get<FactionPoliticsMap>();

                    if (leaderPoliticsMap != null)
                    {
                        // The mapped faction heuristic is the starting value, and each following
                        // factor multiplies it, so any factor of 0 zeroes the result.
                        utility = leaderPoliticsMap.GetHeuristic(Assignment.TargetSystem.Faction).LinearMapClamp(-1f,
                            0f,
                            1f,
                            0f); // How does the faction feel towards this faction/house

                        utility *= relDom.GetAdjApprovalTowards(ourHead, targetSystemRuler).LinearMapClamp(-1, 0, 1, 1f,
                            .9f, .5f);

                        var rulingHouseMilitary = Assignment.TargetSystem.RulingHouse.Get<HouseMilitary>();
                        var targetMilitary = Assignment.TargetSystem.Get<StarMilitary>();

                        if (rulingHouseMilitary != null && targetMilitary != null)
                        {
                            // The ratio of the ruling house's total military strength to the
                            // target system's maximum supported total is mapped from 0–1 onto 0–1
                            // with clamping; for example, 30 against 60 gives 0.5. This factor is
                            // skipped when either military component is missing.
                            utility *= (rulingHouseMilitary.Strength.Total
                                   / targetMilitary.CalculateMaxSupported().Total)
                                  .LinearMapClamp(0, 1, 0, 1); // Likes it when target system is "weak"
                        }

                        var opinionDom = Assignment.Game.Domains.Get<OpinionDom>();
                        utility *= opinionDom.GetGeneralOpinion(targetSystemRuler).LinearMapClamp(-1, 0, 1, 0); // How the current system ruler feels about us
                    }
                }
                else
                {
                    CoreDom coreDom = Assignment.Game.Domains.Get<CoreDom>();
                    // In this case the score is just the mapped approval of our head toward the
                    // target ruler, with no faction, military or opinion factors.
                    if (coreDom.Traversal.IsMaster(Assignment.TargetSystem.RulingHouse, Assignment.House))
                    {
                        utility = relDom.GetAdjApprovalTowards(ourHead, targetSystemRuler).LinearMapClamp(-1f, 0, 1, 0f);
                    }
                }

                return utility;
            }
        }
        public static CreateUnrestAssignment Get(Game game, CreateUnrestAssignmentFactory factory, House house, StarSystem targetSystem)
        {
            // Instances may be reused from the pool, so all per-use setup happens in
            // InitializeAssignmentOnSystem rather than in the empty constructor.
            CreateUnrestAssignment instance = DisposablePooledObject.Get<CreateUnrestAssignment>(() => new CreateUnrestAssignment(), 128);
            instance.InitializeAssignmentOnSystem(game, "Unrest.CreateUnrestAssignment", factory, house, targetSystem);
            return instance;
        }
        /// <summary>
        /// Per-tick chance read by PreTickSpecific. At 0.05, an assignment stays undiscovered
        /// through n ticks with probability 0.95^n, about 0.60 over 10 ticks.
        /// </summary>
        private const float FixedDiscoveryChance = .05f;

        /// <summary>
        /// Raises the public failure update. The update is opened first and closed last so that the
        /// location, related characters, moral acts, emotions and any arrest all attach to it. The
        /// ruler's attempt emotion holds head and assignee equally responsible.
        /// </summary>
        private static void Discovered(Game game, House house, Character assignee, StarSystem targetSystem)
        {
            EmotionDom emotionDom = game.Domains.Get<EmotionDom>();
            Character ruler = targetSystem.GetCurrentRuler();
            Character head = house.GetCurrentHead();
            EventUpdate failEvent = game.Events.OpenUpdate("Unrest.CreateUnrestStoppedUpdate",
                ContextWhileOpen.Normal,
                StoryAbstraction.TightDependent);
            failEvent.SetLocation(targetSystem);
            failEvent.AddRelatedCharacter(ruler, MinimumImportance.Medium, "Ruler");
            failEvent.AddRelatedCharacter(head, MinimumImportance.Medium, "Sender");
            failEvent.AddRelatedCharacter(assignee, MinimumImportance.Low, "Assignee");

            game.Domains.Get<Simulation.Morality.MoralityDom>().TriggerMoralActs(failEvent, game.Domains.Get<UnrestDom>().CreatedUnrestCrime.GetMoralActs(head, ruler));

            emotionDom.AddEventEmotion(failEvent, "Unrest.CreatedUnrestThwartedEmotion", head);
            emotionDom.AddEventEmotion(failEvent, "Unrest.CreatedUnrestThwartedEmotion", assignee);
            emotionDom.AddEventEmotion(failEvent, "Unrest.CreatedUnrestCaughtEmotion", ruler);
            emotionDom.AddEventEmotion(failEvent, "Unrest.CreatedUnrestAttemptEmotion", ruler, ResponsibleParty.Equal(head, assignee));

            // The assignee is arrested only when present in the target system at the moment of
            // discovery.
            if (assignee.Location == targetSystem)
            {
                assignee.Get<CharacterArrest>().Arrest(true);
            }

            game.Events.CloseUpdate(failEvent);
        }

        private CreateUnrestAssignment()
        {

        }

        #region Overrides

        public override string[] GetPlayerActionHierarchy()
        {
            return new[] { "Intrigue", "Create Unrest" };
        }

        public override string GetPlayerActionCategory(Entity context)
        {
            // Listed under "Political" when shown on a star system; other contexts fall back to
            // the base category.
            if (context is StarSystem)
            {
                return "Political";
            }
            return base.GetPlayerActionCategory(context);
        }
        protected override IAssignmentUtility GetUtility()
        {
            return new CreateUnrestUtility(this);
        }

        /// <summary>
        /// The 5% shown matches FixedDiscoveryChance of 0.05, and 10 is the unrest shown to the
        /// player; the text holds its own copies of these numbers.
        /// </summary>
        public override void AppendEffectDescription(LazyText text, TextContext context, float atEffectiveness)
        {
            text.AppendInverseColorCodedSigned(10, 0).Append(" Unrest (Rebellion Risk) on ", TargetSystem, ". ")
                .Append("Our involvement will become a secret of (", SecurityDom.SecretMediumName,
                    ") difficulty.");
            text.Append(Environment.NewLine).Append(Environment.NewLine).AppendInverseColorCodedSigned(5, 0, "%")
                .Append(" Chance of Being Discovered (per turn) while completing assignment");
        }

        public override void AppendEffectDescription(LazyText text, TextContext context)
        {
            text.AppendInverseColorCodedSigned(10, 0).Append(" Unrest (Rebellion Risk) on ", TargetSystem, ". ")
                .Append("Our involvement will become a secret of (", SecurityDom.SecretMediumName,
                ") difficulty.");
            text.Append(Environment.NewLine).Append(Environment.NewLine).AppendInverseColorCodedSigned(5, 0, "%")
                .Append(" Chance of Being Discovered (per turn) while completing assignment");
        }

        /// <summary>
        /// Rolls the discovery chance once per pre-tick. On a hit it raises the failure update and
        /// returns false to the base class instead of true.
        /// </summary>
        protected override bool PreTickSpecific()
        {
            if (Game.Random.NextDouble() < FixedDiscoveryChance)
            {
                Discovered(Game, House, Assignee, TargetSystem);
                return false;
            }
            return true;
        }

        protected override void CompleteSpecific()
        {
            base.CompleteSpecific();
            EmotionDom emotionDom = Game.Domains.Get<EmotionDom>();

            // create the subtle revealed update
            Character head = House.GetCurrentHead();
            // Opened here and closed only at the end, so the emotions, the secret's tracked update
            // and the unrest all belong to this one update.
            EventUpdate revealedUpdate = Game.Events.OpenUpdate("Unrest.CreateUnrestHiddenUpdate",
                ContextWhileOpen.Normal,
                StoryAbstraction.TightDependent);
            revealedUpdate.SetLocation(TargetSystem);
            revealedUpdate.AddRelatedCharacter(head);
            revealedUpdate.AddRelatedCharacter(Assignee, "Ambassador");
            // Kept hidden; the secret created below tracks this update as the one to reveal.
            revealedUpdate.IsHidden = true;

            // The head's emotion names the assignee as solely responsible.
            emotionDom.AddEventEmotion(revealedUpdate,
                "Unrest.CreatedUnrestInSecretEmotion",
                head,
                ResponsibleParty.Solely(Assignee));
            emotionDom.AddEventEmotion(revealedUpdate, "Unrest.CreatedUnrestInSecretEmotion", Assignee);

            // create the secret
            CreatedUnrestSecret createdUnrestSecret = new CreatedUnrestSecret(Game, head, TargetSystem, Assignee);
            createdUnrestSecret.TrackRevealableUpdate(revealedUpdate);

            // trigger the secret
            Game.Domains.Get<SecurityDom>().TriggerSecret(createdUnrestSecret);

            // Sets the edge kind for the next child update, which is why it sits directly before
            // the Unrest call.
            Game.Events.SetNextChildEdge(StoryAbstraction.Replace);
            Game.Domains.Get<UnrestDom>().Unrest(TargetSystem);

            Game.Events.CloseUpdate(revealedUpdate);
        }

        #endregion
    }
}

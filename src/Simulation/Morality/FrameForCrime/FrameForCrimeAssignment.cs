/*
 * An assignment in which a house sends an agent to get a target character falsely accused: of an
 * injustice if the target is a sitting ruler, otherwise of a crime against the target's ruler.
 * Each tick, PreTickSpecific checks that the agent is still willing. An unwilling agent raises a
 * hidden refusal event and the assignment stops. A willing agent rolls first for getting caught,
 * then for success, both derived from effectiveness, and either result is passed to
 * MoralityDom.FrameForCrime. The nested utility class scores the assignment for AI houses.
 * Instances are pooled, so domain references are set in Initialize and cleared in OnRelease.
 */
using System;
using log4net;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Politics.AI;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Politics.AI;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.FrameForCrime
{
    internal class FrameForCrimeAssignment : AssignmentOnCharacter
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof (FrameForCrimeAssignment));

        private RelationshipsDom RelationshipsDom;
        private KinshipDom KinshipDom;
        private EmotionDom EmotionDom;
        private VisibilityDom VisibilityDom;
        private MoralityDom MoralityDom;

        /// <summary>
        /// Scores this assignment for AI choice from the head's political standing and feelings
        /// toward the target.
        /// </summary>
        private class FrameForCrimeUtility : AssignmentUtility<FrameForCrimeAssignment>
        {
            public FrameForCrimeUtility(FrameForCrimeAssignment assignment) : base(assignment)
            {
            }

            public override float GetUtility(Character assignee, AssigneeLocation assigneeLocation)
            {
                // This function contributes positively when NOT serving as a way to offset risk
                // Yes, the idea is to make this less of a line item the agent will do, unless it has nothing better to do
                // Since it's risky business
                float util = base.GetUtility(assignee, assigneeLocation);

                float effectiveness = Assignment.CalculateEffectiveness(assignee, assigneeLocation);

                var politicsDom = Assignment.Game.Domains.Get<PoliticsDom>();

                MoralityDom md = Assignment.Game.Domains.Get<MoralityDom>();

                Character currentHead = Assignment.House.GetCurrentHead();

                using (PooledList<MoralAct> moralActList = PooledList<MoralAct>.Get(1))
                {
                    // Predicts the framed crime with the house head as actor, the assignee as
                    // agent and the target, then reduces the outcomes to one strength with
                    // MoralStrength.
                    moralActList.Add(md.FrameForCrime.FramedCrime.GetMoralAct(currentHead, assignee, Assignment.TargetCharacter));
                    float outcome = MoralStrength.GetValue(md.GetOutcomes(moralActList));

                    float medianApproval = politicsDom.PoliticalBase.GetMedianApproval(Assignment.House.GetCurrentHead());

                    float comfortValue = FactorPoliticalComfortHeuristic.Calculate(outcome, medianApproval, -0.2f, 0.2f, 0.6f, 3.0f, 1f, 0.25f);
                    // The bonus shrinks as effectiveness grows. At effectiveness 60 with
                    // comfortValue 1 it is (1 - 0.6) * 1 * 0.35 = 0.14, and at 100 it is 0.
                    float comfortMult = (1f - effectiveness/100) * comfortValue * 0.35f;

                    return util + comfortMult;
                }
            }

            protected override float GetUtilityAtMaxEffectiveness()
            {
                float util = 0f;

                Character currentHead = Assignment.House.GetCurrentHead();
                RelationshipsDom relationshipsDom = Assignment.Game.Domains.Get<RelationshipsDom>();

                var politicsDom = Assignment.Game.Domains.Get<PoliticsDom>();
                // Each factor in both branches is passed through LinearMapClamp and multiplied
                // into util, so any factor of zero makes the utility zero.
                if (currentHead.IsLeader())
                {
                    // If current head is a leader, and their faction doesn't like target, great utility
                    FactionPoliticsMap factionMap = Assignment.House.GetFaction().Get<FactionPoliticsMap>();
                    if (factionMap != null)
                    {
                        util = factionMap.GetHeuristic(Assignment.TargetCharacter.GetFaction()).LinearMapClamp(-1f, 0f, 1f, 0f);
                        util *= relationshipsDom.GetAdjApprovalTowards(currentHead, Assignment.TargetCharacter).LinearMapClamp(-1f, 0f, 1f, 1f, 0.9f, 0.5f);
                        util *= politicsDom.PoliticalBase.GetMedianApprovalFromBaseOf(Assignment.TargetCharacter, Assignment.TargetCharacter).LinearMapClamp(-0.25f, 0.25f, 0.5f, 1f, 0.75f, 0f);
                    }
                }
                else
                {
                    // Otherwise, it's only worth it if their target is in their own faction or within extremely close proximity
                    Faction faction = Assignment.House.GetFaction();
                    Faction targetFaction = Assignment.TargetCharacter.GetFaction();
                    StarSystem ourSystem = Assignment.House.HomeSystem;
                    StarSystem theirSystem = Assignment.TargetCharacter.GetHomeSystem();

                    // Outside a shared faction and nearby systems, util stays 0.
                    if (faction == targetFaction || ourSystem.Get<StarProximity>().IsNearbyTo(theirSystem))
                    {
                        KinshipDom kinshipDom = Assignment.Game.Domains.Get<KinshipDom>();

                        util = relationshipsDom.GetAdjApprovalTowards(currentHead, Assignment.TargetCharacter).LinearMapClamp(-1f, -0.25f, 1f, 0f);
                        util *= kinshipDom.CalculateKinshipFactor(currentHead, Assignment.TargetCharacter).LinearMapClamp(0f, 0.85f, 1f, 0f);
                    }
                }

                // Whichever branch ran, the result is halved.
                return util * 0.5f;
            }
        }

        public static FrameForCrimeAssignment Get(
            Game game,
            FrameForCrimeAssignmentFactory factory,
            House house,
            Character targetCharacter)
        {
            // Instances come from a pool and are reinitialized on every Get. No field may be
            // assumed to carry over from an earlier use.
            var assignment =
                DisposablePooledObject.Get<FrameForCrimeAssignment>(() =>
                {
                    return new FrameForCrimeAssignment();
                }, 128);
            assignment.InitializeAssignmentOnCharacter(game, "Morality.FrameForCrimeAssignment", factory, house, targetCharacter);
            return assignment;
        }

        private FrameForCrimeAssignment()
        {
        }

        /// <summary>
        /// Dropping the domain references keeps a pooled instance from holding game domains while
        /// it sits in the pool.
        /// </summary>
        protected override void OnRelease()
        {
            base.OnRelease();
            RelationshipsDom = null;
            KinshipDom = null;
            EmotionDom = null;
            VisibilityDom = null;
            MoralityDom = null;
        }

        public override void Initialize(Game game)
        {
            base.Initialize(game);

            RelationshipsDom = game.Domains.Get<RelationshipsDom>();
            KinshipDom = game.Domains.Get<KinshipDom>();
            EmotionDom = game.Domains.Get<EmotionDom>();
            VisibilityDom = game.Domains.Get<VisibilityDom>();
            MoralityDom = game.Domains.Get<MoralityDom>();
        }

        public override string[] GetPlayerActionHierarchy()
        {
            return new[] {"Intrigue", "Falsely Defame"};
        }

        public override string GetPlayerActionCategory(Entity context)
        {
            if (context is Character)
            {
                return "Political";
            }
            return base.GetPlayerActionCategory(context);
        }

        /// <summary>
        /// Base checks run first. An unwilling character is still shown but invalid, and the
        /// refusal reason is appended only when a text buffer is supplied.
        /// </summary>
        public override VisibleValidity CanBeAssignee(Character character, LazyText invalidReason)
        {
            VisibleValidity baseValidity = base.CanBeAssignee(character, invalidReason);
            if (baseValidity != VisibleValidity.Valid)
            {
                return baseValidity;
            }

            if (!IsWillingToBeAssignee(character))
            {
                if (invalidReason != null)
                {
                    invalidReason.Append(character, " will refuse to defame ", TargetCharacter);
                }
                return VisibleValidity.InvalidShow;
            }

            return VisibleValidity.Valid;
        }

        protected override IAssignmentUtility GetUtility()
        {
            return new FrameForCrimeUtility(this);
        }

        /// <summary>
        /// The frame chance shown equals the effectiveness itself. Rulers are described as facing
        /// an injustice, everyone else a crime against their current ruler.
        /// </summary>
        public override void AppendEffectDescription(LazyText text, TextContext context, float atEffectiveness)
        {
            text.AppendColorCoded(CalculateFrameProbability(atEffectiveness), 0, "%");

            if (TargetCharacter.IsCurrent() && TargetCharacter.IsRuler())
            {
                text.Append(" Chance of ").
                    Append(TargetCharacter).
                    Append(" being falsely accused of an injustice ");
                MoralActOutcomeView.AppendIcon(text, MoralActType.ThouShaltNot);
            }
            else
            {
                text.Append(" Chance of ").
                    Append(TargetCharacter).
                    Append(" being falsely accused of a crime ");
                MoralActOutcomeView.AppendIcon(text, MoralActType.Crime);
                text.Append(" against ").Append(TargetCharacter.GetCurrentRuler());
            }
            text.Append(" (per turn). ");

            text.Append("On success, our involvement will become a secret of (").Append(Engine.SecuritySys.SecurityDom.SecretHardName).
                Append(") difficulty, and this assignment will end.");
            text.Append(Environment.NewLine);
            text.AppendInverseColorCodedSigned(CalculateCaughtProbability(atEffectiveness), 0, "%").Append(" Chance of Getting Caught per turn");
        }

        /// <summary>
        /// Shows the range from effectiveness 0 to 100. The caught range runs from 4.95% at
        /// effectiveness 100 up to 9.95% at 0.
        /// </summary>
        public override void AppendEffectDescription(LazyText text, TextContext context)
        {
            text.AppendColorCoded(CalculateFrameProbability(0), 0, "%").Append(" to ").AppendColorCoded(CalculateFrameProbability(100), 0, "%");

            if (TargetCharacter.IsCurrent() && TargetCharacter.IsRuler())
            {
                text.Append(" Chance of ").
                    Append(TargetCharacter).
                    Append(" being falsely accused of an injustice ");
                MoralActOutcomeView.AppendIcon(text, MoralActType.ThouShaltNot);
            }
            else
            {
                text.Append(" Chance of ").
                    Append(TargetCharacter).
                    Append(" being falsely accused of a crime ");
                MoralActOutcomeView.AppendIcon(text, MoralActType.Crime);
                text.Append(" against ").Append(TargetCharacter.GetCurrentRuler());
            }
            text.Append(" (per turn). ");

            text.Append("On success, our involvement will become a secret of (").Append(Engine.SecuritySys.SecurityDom.SecretHardName).
                Append(") difficulty, and this assignment will end.");
            text.Append(Environment.NewLine);
            text.AppendInverseColorCodedSigned(CalculateCaughtProbability(100), 0, "%").Append(" to ").AppendInverseColorCodedSigned(CalculateCaughtProbability(0), 0, "%").Append(" Chance of Getting Caught per turn");
        }

        protected override bool PreTickSpecific()
        {
            // If the base pre-tick fails, nothing is rolled and false is returned.
            if (base.PreTickSpecific())
            {
                Character currentHead = House.GetCurrentHead();
                if (IsWillingToBeAssignee(Assignee))
                {
                    Character targetCurrentHead = TargetCharacter.GetCurrentHead();
                    float effectiveness = CalculateEffectiveness(null, "");

                    // The caught roll comes first, and success is rolled only when the agent is
                    // not caught. At effectiveness 50 that is 5 + 49 / 20 = 7.45% caught, then 50%
                    // success on the remaining turns.
                    if (Game.Random.NextDouble() < CalculateCaughtProbability(effectiveness)/100)
                    {
                        MoralityDom.FrameForCrime.GotCaught(Assignee, TargetCharacter);
                    }
                    else if (Game.Random.NextDouble() < CalculateFrameProbability(effectiveness)/100)
                    {
                        MoralityDom.FrameForCrime.Succeeded(Assignee, TargetCharacter);
                    }
                    else
                    {
                        // True is returned only when neither roll hits. Every other path returns
                        // false.
                        return true;
                    }
                }
                else
                {
                    // Willingness is rechecked every tick, so an agent whose feelings toward the
                    // target change mid-assignment raises this hidden update and stops the
                    // assignment.
                    EventUpdate update = Game.Events.OpenUpdate(
                        "Morality.RefuseToFrameUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
                    update.SetLocation(Assignee.Location);
                    update.AddRelatedCharacter(Assignee, "Assignee");
                    update.AddRelatedCharacter(currentHead, "Head");
                    update.AddInfoCharacter(TargetCharacter, "TargetCharacter");
                    update.IsHidden = true;
                    Game.Events.CloseUpdate(update);

                    Stop(true);
                }
            }

            return false;
        }

        /// <summary>
        /// Effectiveness 99 gives 5, 0 gives 9.95, and 100 gives 4.95.
        /// </summary>
        private float CalculateCaughtProbability(float atEffectiveness)
        {
            return 5 + (99 - atEffectiveness) / 20;
        }

        private float CalculateFrameProbability(float atEffectiveness)
        {
            return atEffectiveness;
        }

        private bool IsWillingToBeAssignee(Character character)
        {
            // Awareness of the target is ensured before approval is read. Willing means approval
            // plus kinship factor is below 0.15. Approval -0.3 with kinship 0.2 sums to -0.1,
            // which is willing, while 0.1 with 0.1 sums to 0.2, which is not.
            VisibilityDom.EnsureAwarenessOf(character, TargetCharacter);
            return RelationshipsDom.GetAdjApprovalTowards(character, TargetCharacter) + KinshipDom.CalculateKinshipFactor(character, TargetCharacter) < 
                0.15f;
        }
    }
}

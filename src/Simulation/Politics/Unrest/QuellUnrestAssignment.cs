/*
 * Represents the quell-unrest assignment, which targets the owning house's current home system.
 * Get prepares an instance for a house. IsValid applies the base rules and then
 * UnrestDom.CanSuppressUnrest. On completion, CompleteSpecific asks UnrestDom to suppress unrest
 * on the home system. The nested utility scores how much an AI should want the task from that
 * system's rebellion probability.
 */
using System;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Unrest
{
    class QuellUnrestAssignment : Assignment
    {
        public static QuellUnrestAssignment Get(Game game, QuellUnrestAssignmentFactory factory, House house)
        {
            // Instances come from DisposablePooledObject.Get, which uses the lambda when it must
            // build one; InitializeAssignment then sets the game, factory and house on whatever
            // instance is returned.
            QuellUnrestAssignment unrestAssignment = DisposablePooledObject.Get<QuellUnrestAssignment>(new Func<QuellUnrestAssignment>(() => new QuellUnrestAssignment()), 128);
            unrestAssignment.InitializeAssignment(game, "Unrest.QuellUnrestAssignment", (AssignmentFactory) factory, house);
            return unrestAssignment;
        }

        /// <summary>
        /// Unrest is quelled on the house's home system.
        /// </summary>
        public StarSystem TargetSystem { get { return House.HomeSystem; } }

        /// <summary>
        /// The change of unrest on the target system when the assignment completes, as described
        /// by AppendEffectDescription.
        /// </summary>
        public float GetUnrestChangeRate(float atEffectiveness)
        {
            // Fixed at -5 whatever atEffectiveness is, matching the figure printed by both
            // AppendEffectDescription overloads, so change them together.
            return -5.0f;
        }

        protected override IAssignmentUtility GetUtility()
        {
            return (IAssignmentUtility) new QuellUnrestAssignment.QuellUnrestUtility(this);
        }

        public override string[] GetPlayerActionHierarchy()
        {
            return new string[1] { "Politics - Internal" };
        }

        public override string GetPlayerActionCategory(Entity context)
        {
            StarSystem starSystem = context as StarSystem;
            if (starSystem != null)
                return "Military";
            return base.GetPlayerActionCategory(context);
        }

        public override VisibleValidity IsValid(LazyText invalidReason)
        {
            VisibleValidity baseValidity = base.IsValid(invalidReason);
            // Base validity is checked first, and any non-Valid result is returned unchanged
            // without consulting UnrestDom.
            if (baseValidity != VisibleValidity.Valid)
                return baseValidity;
            UnrestDom unrestDom = this.Game.Domains.Get<UnrestDom>();
            // Uses the same CanSuppressUnrest check as SuppressUnrestActionType, here with the
            // house head as the actor.
            return unrestDom.CanSuppressUnrest(this.House.GetCurrentHead(), this.House.HomeSystem, invalidReason);
        }

        public override void AppendEffectDescription(LazyText text, TextContext context, float atEffectiveness)
        {
            text.AppendInverseColorCodedSigned(-5.0f).Append((object) " Unrest (Rebellion Risk) on ", (object) this.House.HomeSystem, (object) null, (object) null, (object) null, (object) null, (object) null, (object) null, (object) null);
        }

        public override void AppendEffectDescription(LazyText text, TextContext context)
        {
            text.AppendInverseColorCodedSigned(-5.0f).Append((object) " Unrest (Rebellion Risk) on ", (object) this.House.HomeSystem, (object) null, (object) null, (object) null, (object) null, (object) null, (object) null, (object) null);
        }

        protected override void CompleteSpecific()
        {
            // Base completion runs first, then unrest is suppressed on whatever the home system is
            // at completion time.
            base.CompleteSpecific();
            this.Game.Domains.Get<UnrestDom>().SuppressUnrest(this.House.HomeSystem);
        }

        private class QuellUnrestUtility : AssignmentUtility<QuellUnrestAssignment>
        {
            public QuellUnrestUtility(QuellUnrestAssignment assignment)
                : base(assignment)
            {
            }

            protected override float GetUtilityAtMaxEffectiveness()
            {
                // The score depends only on the home system's rebellion probability, mapped
                // through ExtraMath.LinearMapClamp with the bounds shown, so no other factor
                // changes how much an AI wants this task.
                return ExtraMath.LinearMapClamp(this.Assignment.Game.Domains.Get<SystemRebellionDom>().GetProb(this.Assignment.House.HomeSystem), 0.0f, AssignmentUtility<QuellUnrestAssignment>.DefaultInProgressBias, 0.0f, 1f);
            }
        }
    }
}

/*
 * Represents administrative work for a house, with no separate target, whose effect is described
 * as a bonus to the vassal limit that scales with effectiveness. Instances come pooled from Get.
 * Each DoSpecific step asks the faction's vassal limit tracker to recalculate. The nested utility
 * makes the AI want this work only when its faction is at or over its vassal limit.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys
{
    internal class SupportAdministrationAssignment : Assignment
    {
        public static SupportAdministrationAssignment Get(Game game, SupportAdministrationAssignmentFactory factory,
            House house)
        {
            var assignment = DisposablePooledObject.Get(() => new SupportAdministrationAssignment());
            assignment.InitializeAssignment(game, "Economy.SupportAdministrationAssignment", factory, house);
            return assignment;
        }

        private SupportAdministrationAssignment()
        {
        }

        public override void AppendEffectDescription(LazyText text, TextContext context, float atEffectiveness)
        {
            text.AppendColorCodedSigned(CalculateModifier(atEffectiveness)).Append(" Vassal Limit");
        }

        public override void AppendEffectDescription(LazyText text, TextContext context)
        {
            // The general description shows the range from effectiveness 0 to 100, which reads +1
            // to +3.
            text.AppendColorCodedSigned(CalculateModifier(0f)).AppendPositive(" to ").AppendColorCodedSigned(CalculateModifier(100f)).Append(" Vassal Limit");
        }

        protected override IAssignmentUtility GetUtility()
        {
            return new SupportAdministrationUtility(this);
        }

        protected override void DoSpecific()
        {
            base.DoSpecific();
            var faction = House.GetFaction();
            // Without a faction or a tracker, this step does nothing beyond the base step.
            if (faction != null)
            {
                var vassalLimitTracker = faction.Get<Politics.Components.VassalLimitTracker>();
                if (vassalLimitTracker != null)
                {
                    vassalLimitTracker.Recalculate();
                }
            }
        }

        public int CalculateModifier(float atEffectiveness)
        {
            // Integer truncation adds one point per full 45 effectiveness: 0 gives 1, 44 gives 1,
            // 45 gives 2, and 100 gives 1 + 2 = 3.
            return 1 + (int) (atEffectiveness/45f);
        }

        private class SupportAdministrationUtility : AssignmentUtility<SupportAdministrationAssignment>
        {
            public SupportAdministrationUtility(SupportAdministrationAssignment assignment) : base(assignment)
            {
            }

            protected override float GetUtilityAtMaxEffectiveness()
            {
                var faction = Assignment.House.GetFaction();
                if (faction != null)
                {
                    var politicsDom = Assignment.Game.Domains.Get<Politics.PoliticsDom>();
                    int numVassals = politicsDom.VassalLimit.GetNumVassals(faction);
                    int maxVassals = politicsDom.VassalLimit.GetMaxVassals(faction);
                    // Exactly at the limit the score is 0.5; below the limit, or with no faction,
                    // the method falls through to 0.
                    if (numVassals == maxVassals)
                        return 0.5f;
                    if (numVassals > maxVassals)
                        return ExtraMath.LinearMapClamp(politicsDom.VassalLimit.GetFractionPenalty(faction), 0f, 1f, 0.75f, 1f);
                }
                return 0f;
            }
        }
    }
}

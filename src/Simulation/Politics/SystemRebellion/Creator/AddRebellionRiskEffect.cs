/*
 * Adds a decaying rebellion-risk entry to a linked star system when a story effect runs. The
 * constructor builds fixed child nodes that hold the settings: the system link, summary and
 * tooltip strings, a percent probability and a per-tick reduction. Do reads these at run time,
 * converts the percents to fractions and passes them to the system's SystemRebellionComponent
 * under this node's TextKey. GetDescriptionScript builds a short signed preview of the change for
 * display.
 */
using System;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion.Creator
{
    class AddRebellionRiskEffect : StoryNodeEffect
    {
        Link<StarSystem> StarSystemLink;
        StoryStringNode Summary;
        StoryStringNode Description;
        StoryNumberNode Probability;
        StoryNumberNode AbsDecayPerTick;

        public AddRebellionRiskEffect()
            : base(null, null)
        {
            Serialization.TextKeyName = "RebellionRiskChangeEvent";
            Ordering = StoryNodeEffectOrdering.Earlier;

            AddFixedChild(StarSystemLink = new Link<StarSystem>(null, false));

            AddFixedChild(Summary = new StoryStringNode(StringPropertySize.Small, false, null, "Summary", "Context is not available for this"));
            Summary.Serialization.Mode = SerializationMode.TextAttribute;

            AddFixedChild(Description = new StoryStringNode(StringPropertySize.Medium, true, null, "Tooltip", "Context is not available for this"));
            Description.Serialization.IdentifierName = "Description";
            Description.Serialization.Mode = SerializationMode.TextAttribute;

            // Probability is entered in percent, with a default of 5 and a range of -100 to 100.
            // Do divides it by 100, so 5 becomes 0.05.
            AddFixedChild(Probability = new StoryNumberNode("Probability", 5, -100, 100));

            // The reduction per tick defaults to 1, with a range of 0.1 to 100. It is saved under
            // the identifier AbsDecayPerTick instead of its display label.
            AddFixedChild(AbsDecayPerTick = new StoryNumberNode("Probability Reduction Per Tick",1,0.1f,100));
            AbsDecayPerTick.Serialization.IdentifierName = "AbsDecayPerTick";
        }

        public override void Do(EventUpdate update, Decision decision)
        {
            // Nothing happens if the link yields no system or the system has no
            // SystemRebellionComponent.
            StarSystem starSystem = StarSystemLink.Get();
            if (starSystem != null)
            {
                SystemRebellionComponent starComponent = starSystem.Get<SystemRebellionComponent>();
                if (starComponent != null)
                {
                    // Example: Probability 5 and reduction 1 give AddEvent(TextKey, 0.05, 0.01).
                    // Math.Abs keeps the decay rate non-negative.
                    starComponent.AddEvent(TextKey, Probability.GetValue()/100, Math.Abs(AbsDecayPerTick.GetValue()/100));
                }
            }
        }

        public override string GetDescriptionScript()
        {
            if (StarSystemLink.HasValue)
            {
                // Positive values raise risk, so they take the <nv> tag. Zero and negative values
                // take <pv>. The format always shows the sign, so 5 prints as +5 and -3 as -3.
                if (Probability.GetValue() > 0)
                {
                    return "<nv>" + Probability.GetValue().ToString("+#.;-#.;0") + "</nv> to rebellion risk on " +
                           StarSystemLink.GetDescriptionScript();
                }
                return "<pv>" + Probability.GetValue().ToString("+#.;-#.;0") + "</pv> to rebellion risk on " +
                       StarSystemLink.GetDescriptionScript();

            }

            // With no system linked there is no description.
            return null;
        }
    }
}

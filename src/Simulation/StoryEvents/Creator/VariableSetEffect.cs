/*
 * Story effect that writes a fixed number into a named dynamic variable on an entity's
 * StoryEventsComponent, replacing any earlier value.
 */
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Creator
{
    internal class VariableSetEffect : StoryNodeEffect
    {
        private UntypedLink EntityLink;
        private StoryStringNode VariableName;
        private StoryNumberNode Value;

        public VariableSetEffect() : base(null, null)
        {
            HelpInfo = "Sets the value of a dynamic variable with the given name, associated to the given entity";
            AddFixedChild(EntityLink = new UntypedLink("Entity"));
            AddFixedChild(VariableName = new StoryStringNode("Variable", null));
            // The allowed range covers all floats, including negative values.
            AddFixedChild(Value = new StoryNumberNode("Value", 0, float.MinValue, float.MaxValue));
        }

        public override void Do(EventUpdate update, Decision decision)
        {
            // A target that is not an Entity, or has no StoryEventsComponent, makes the effect do
            // nothing.
            var entity = EntityLink.Get() as Entity;
            if (entity == null) return;
            var variables = entity.Get<StoryEventsComponent>();
            if (variables == null) return;
            // The old value is never read; for example, a variable at 7 with Value 2 ends up at 2,
            // where VariableAddEffect would give 9.
            variables.SetVariable(VariableName.GetValue(), Value.GetValue());
        }

        public override string GetDescriptionScript()
        {
            return null;
        }
    }
}

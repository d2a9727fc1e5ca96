/*
 * Story effect that adds a number to a named dynamic variable stored on an entity's
 * StoryEventsComponent. It reads the current value, adds its own value and writes the sum back.
 */
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Creator
{
    internal class VariableAddEffect : StoryNodeEffect
    {
        private UntypedLink EntityLink; 
        private StoryStringNode VariableName;
        private StoryNumberNode Value;

        public VariableAddEffect() : base(null, null)
        {
            HelpInfo = "Adds the given value to the existing value of a dynamic variable with the given name, associated to the given entity";
            AddFixedChild(EntityLink = new UntypedLink("Entity"));
            AddFixedChild(VariableName = new StoryStringNode("Variable", null));
            // The allowed range covers all floats, so a negative value subtracts.
            AddFixedChild(Value = new StoryNumberNode("Value", 0, float.MinValue, float.MaxValue));
        }

        public override void Do(EventUpdate update, Decision decision)
        {
            // The link is untyped: a target that is not an Entity, or an entity without
            // StoryEventsComponent, makes the effect do nothing.
            var entity = EntityLink.Get() as Entity;
            if (entity == null) return;
            var variables = entity.Get<StoryEventsComponent>();
            if (variables == null) return;
            // Example: a variable at 3 with Value -5 becomes 3 + (-5) = -2. The name is read once
            // for the lookup and again for the write.
            variables.SetVariable(VariableName.GetValue(), variables.GetVariable(VariableName.GetValue()) + Value.GetValue());
        }

        public override string GetDescriptionScript()
        {
            return null;
        }
    }
}

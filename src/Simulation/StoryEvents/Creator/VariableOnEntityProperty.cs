using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Creator.Story.Property;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Creator.CustomEvents;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Creator
{
    /// <summary>
    /// Any entity that uses story events can have dynamically-set variables stored on them
    /// These properties, when combined with the <code>VariableSetEffect</code> and <code>VariableAddEffect</code>
    /// can be used to create an unlimited number of variable named story states
    /// </summary>
    internal abstract class VariableOnEntityProperty<T> : NumericProperty<T>
        where T : Entity
    {
        /// <summary>
        /// Named at edit time; the same name read by the set and add effects refers to the same
        /// stored value.
        /// </summary>
        private StoryStringNode VariableName; 

        /// <summary>
        /// The 0 and 100 are bounds passed to the numeric property base.
        /// </summary>
        public VariableOnEntityProperty() : base(0, 100)
        {
            AddFixedChild(VariableName = new StoryStringNode("Variable", null));
        }

        public override float GetValue(T obj)
        {
            var variables = obj.Get<StoryEventsComponent>();
            // Entities without a story events component read every variable as 0.
            if (variables == null) return 0;
            return variables.GetVariable(VariableName.GetValue());
        }

        public override string GetDescriptionScript()
        {
            return null;
        }
    }

    internal class VariableOnCharacterProperty : VariableOnEntityProperty<Character>
    {
    }

    internal class VariableOnHouseProperty : VariableOnEntityProperty<House>
    {
    }

    internal class VariableOnStarSystemProperty : VariableOnEntityProperty<StarSystem>
    {
    }

    internal class VariableOnFactionProperty : VariableOnEntityProperty<Faction>
    {
    }

    internal class VariableOnLeagueProperty : VariableOnEntityProperty<Data.Entities.League>
    {
    }
}

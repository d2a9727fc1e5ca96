/*
 * Builds the menu of calculation node types that can be placed where a number is expected. The
 * constructor sets ConstantValue as the default pick. Then, per flag, it registers wrapper
 * blueprints that turn numeric properties, filters, or numeric properties used as range
 * multipliers into calculations for each entity type. Finally it removes CalculationPicker plus
 * any names the caller lists. Removal runs after registration, so it also strips names added by
 * the flags.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Creator.Story.Property;
using Telmetra.StarDynasties.Engine.Data;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Calculation {
    /// <summary>
    /// The factory that handles all the different types of calculations a user can embed
    /// in the story. I.e if a piece of text takes in a value from a calculation, this is the 
    /// list of calculations that are available to be used in this case. etc.
    /// </summary>
    internal class StoryCalculationFactory : StoryChildNodeFactory<IStoryCalculation> {
        /// <summary>
        /// MTTHCalculation, MapValueCalculation, MultiplyCalculation and SumCalculation each pass
        /// their own class name in removeBlueprintsArr, so none of them offers itself as its own
        /// child.
        /// </summary>
        public StoryCalculationFactory(bool addNumericProperties = true, bool addFilterCalculations = true,
            bool addMultiplierOnPropertyRanges = false, params string[] removeBlueprintsArr) 
            : base(true) {
            SetDefaultBlueprint("ConstantValue");

            if (addNumericProperties) {
                AddNumericPropertyBlueprints<Assignment>();
                AddNumericPropertyBlueprints<Character>();
                AddNumericPropertyBlueprints<House>();
                AddNumericPropertyBlueprints<StarSystem>();
                AddNumericPropertyBlueprints<Faction>();
                AddNumericPropertyBlueprints<League>();
            }
            if (addFilterCalculations) {
                AddFilterCalculationBlueprints<Assignment>();
                AddFilterCalculationBlueprints<Character>();
                AddFilterCalculationBlueprints<House>();
                AddFilterCalculationBlueprints<StarSystem>();
                AddFilterCalculationBlueprints<Faction>();
                AddFilterCalculationBlueprints<League>();
                // Fleet appears only in the filter list, not among the numeric properties or range
                // multipliers.
                AddFilterCalculationBlueprints<Fleet>();
            }

            if (addMultiplierOnPropertyRanges) {
                AddMultiplierOnPropertyRangeBlueprints<Assignment>();
                AddMultiplierOnPropertyRangeBlueprints<Character>();
                AddMultiplierOnPropertyRangeBlueprints<House>();
                AddMultiplierOnPropertyRangeBlueprints<StarSystem>();
                AddMultiplierOnPropertyRangeBlueprints<Faction>();
                AddMultiplierOnPropertyRangeBlueprints<League>();
            }

            // Removed whatever the flags are.
            RemoveBlueprint("CalculationPicker");
            foreach (string removeBlueprint in removeBlueprintsArr) {
                RemoveBlueprint(removeBlueprint);
            }
        }

        /// <summary>
        /// Registers a wrapper for INumericProperty&lt;T&gt;, using the wrapper class's static
        /// GetBlueprintName and GetReadableName for naming and its constructor to wrap the chosen
        /// property.
        /// </summary>
        private void AddNumericPropertyBlueprints<T>() where T : class {
            AddWrapperBlueprints<INumericProperty<T>>(NumericPropertyCalculation<T>.GetBlueprintName,
                NumericPropertyCalculation<T>.GetReadableName, p => new NumericPropertyCalculation<T>(p));
        }

        /// <summary>
        /// Same pattern, with IFilter&lt;T&gt; wrapped by FilterCalculation&lt;T&gt;.
        /// </summary>
        private void AddFilterCalculationBlueprints<T>() where T : class {
            AddWrapperBlueprints<IFilter<T>>(FilterCalculation<T>.GetBlueprintName,
                FilterCalculation<T>.GetReadableName, p => new FilterCalculation<T>(p));
        }

        /// <summary>
        /// Wraps the same numeric properties as above, but in MultiplierOnPropertyRange&lt;T&gt;.
        /// </summary>
        private void AddMultiplierOnPropertyRangeBlueprints<T>() where T : class {
            AddWrapperBlueprints<INumericProperty<T>>(MultiplierOnPropertyRange<T>.GetBlueprintName,
                MultiplierOnPropertyRange<T>.GetReadableName, p => new MultiplierOnPropertyRange<T>(p));
        }
    }
}

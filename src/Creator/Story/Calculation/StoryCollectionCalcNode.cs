/*
 * Base for calculations over a variable list of child calculations. All instances share one
 * default factory that offers numeric properties and filters. Subclasses replace that factory
 * after this constructor runs, and IdentifierName uses the runtime subclass name.
 */
using Telmetra.StarDynasties.Engine.Data.Entities;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Calculation {
    // Calculation Node that is a collection of calculations. 
    internal abstract class StoryCollectionCalcNode : StoryCollectionNode<IStoryCalculation>, IStoryCalculation {
        public abstract float GetValue();

        private static StoryCalculationFactory CalculationFactory = new StoryCalculationFactory();

        public StoryCollectionCalcNode(string name = null, string helpInfo = null) : base(name, helpInfo) {
            Serialization.IdentifierName = GetType().Name;
            Serialization.DynamicChildName = "Calculation";
            Serialization.DynamicChildFactory = CalculationFactory;
        }
    }
}

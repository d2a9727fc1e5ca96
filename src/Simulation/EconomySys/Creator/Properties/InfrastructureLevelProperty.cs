/*
 * Numeric story property that reads a star system's infrastructure level from its StarEconomy.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Property;
using Telmetra.StarDynasties.Engine.EconomySys;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator.Properties
{
    internal class InfrastructureLevelProperty : NumericProperty<StarSystem>
    {
        /// <summary>
        /// Passes 0 and 30 to the base numeric property as its bounds.
        /// </summary>
        public InfrastructureLevelProperty()
            : base(0, 30)
        {

        }

        public override float GetValue(StarSystem starSystem)
        {
            if (starSystem != null)
            {
                var economy = starSystem.Get<StarEconomy>();
                if (economy != null)
                {
                    return economy.InfrastructureLevel;
                }
            }
            // A null system, or one without a StarEconomy, reads as 0.
            return 0;
        }

        public override string GetDescriptionScript()
        {
            return "infrastructure level";
        }
    }
}

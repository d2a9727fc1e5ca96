/*
 * Story effect that raises or lowers the infrastructure level of one linked star system by an
 * editor amount. Do reads the system's StarEconomy, adds the amount truncated to an integer and
 * stores the result, never letting the level fall below zero.
 */
using System;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator
{
    #region Ordered by alphabetical order of the class name

    internal class ModifyInfrastructureLevelEffect : StoryNodeEffect
    {
        #region Child Nodes

        private Link<StarSystem> StarSystemLink;
        private StoryNumberNode Amount;

        #endregion  // Child Nodes

        public ModifyInfrastructureLevelEffect()
            : base(null, null)
        {
            Ordering = StoryNodeEffectOrdering.Earlier;

            // The link is built with canBeEmpty false, and Do still checks for a null system.
            AddFixedChild(StarSystemLink = new Link<StarSystem>(canBeEmpty: false));
            // Number node created with 0, -20 and 20, read as a starting value of 0 inside the
            // range -20 to 20.
            AddFixedChild(Amount = new StoryNumberNode("Amount", 0, -20, 20));
        }

        #region Execution

        public override void Do(EventUpdate update, Decision decision)
        {
            var starSystem = StarSystemLink.Get();

            if (starSystem != null)
            {
                // A system without a StarEconomy is left unchanged.
                var economy = starSystem.Get<Telmetra.StarDynasties.Engine.EconomySys.StarEconomy>();

                if (economy != null)
                {
                    // The amount is cast to int, truncating toward zero, and the sum is clamped at
                    // 0: level 3 with -5 gives max(0, -2) = 0, while level 3 with 4.7 gives 3 + 4
                    // = 7.
                    var newLevel = Math.Max(0, economy.InfrastructureLevel + (int)Amount.GetValue());
                    economy.SetInfrastructureLevel(newLevel);
                }
            }
        }

        #endregion  // Execution

        #region Script

        public override string GetDescriptionScript()
        {
            if (StarSystemLink.HasValue)
            {
                // Only amounts above zero get a plus sign, so 0 shows as 0. The shown number uses
                // the same truncation as Do.
                return "<cv>" + (Amount.GetValue() > 0 ? "+" : "") + (int)Amount.GetValue() + "</cv> to " + StarSystemLink.GetDescriptionScript() + "'s Infrastructure Level";
            }
            else
            {
                return null;
            }
        }

        #endregion  // Script
    }
    #endregion // Alphabetical order
}

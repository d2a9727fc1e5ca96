/*
 * Reports an "Ill" state for characters who are currently ill, and the After attribute orders this
 * checker after the core state checker. For each character queried, Get yields at most one
 * SimpleEntityState. Its tooltip is parsed text from the "Health.State.Ill.Tooltip" key, with the
 * character passed as the "Character" parameter.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.HealthSys;
using Telmetra.StarDynasties.Engine.Simulation.States;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.HealthSys
{
    [After(typeof(CoreStateChecker))]
    internal class HealthStateChecker : EntityStateChecker
    {
        #region Constructors (1)

        public HealthStateChecker(Game game)
            : base(game)
        {
        }

        #endregion Constructors
        #region Methods (1)

        // Protected Methods (1) 

        protected override IEnumerable<IEntityState> Get(Character character, WorldTime atTime)
        {
            // Because Get is an iterator, nothing is checked until the caller enumerates it, and a
            // character who is not ill gives an empty sequence.
            if (character.IsIll())
                yield return new SimpleEntityState(true, "stateill", RGBColor.FromHex("CAFF20"), "Ill", Game.ParsingManager.AppendParsedTextByKey("Health.State.Ill.Tooltip", "Character", character), null, 3000);
        }

        #endregion Methods
    }
}

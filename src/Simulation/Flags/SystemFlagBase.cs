/*
 * Base for flags tied to a star system: it saves the system and exposes it to the subtext script
 * as "StarSystem".
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Flags
{
    internal abstract class SystemFlagBase
    : EntityFlagBase
    {
        [PersistableProperty]
        public StarSystem StarSystem { get; private set; }

        protected SystemFlagBase() : base()
        {}

        /// <summary>
        /// Passes a null context object, so HasFlag with a non-null context returns false for these
        /// flags unless a subclass sets one.
        /// </summary>
        protected void InitializeSystemFlagBase(Game game, StarSystem starSystem)
        {
            this.InitializeEntityFlagBase(game, null);
            this.StarSystem = starSystem;
        }

        protected override void Populate(Dictionary<string, object> textDictionary)
        {
            base.Populate(textDictionary);
            textDictionary["StarSystem"] = this.StarSystem;
        }
    }
}

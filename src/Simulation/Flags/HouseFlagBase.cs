/*
 * Base for flags tied to a house: it saves the house and adds it to the subtext values under the
 * key "House". Subclasses call InitializeEffectivenessFlag, which sets up the base with no context
 * object.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Flags
{
    internal abstract class HouseFlagBase
    : EntityFlagBase
    {
        [PersistableProperty]
        public House House { get; private set; }

        protected HouseFlagBase() : base()
        {}

        protected void InitializeEffectivenessFlag(Game game, House house)
        {
            base.InitializeEntityFlagBase(game, null);
            this.House = house;
        }

        protected override void Populate(Dictionary<string, object> textDictionary)
        {
            base.Populate(textDictionary);
            textDictionary["House"] = this.House;
        }
    }
}

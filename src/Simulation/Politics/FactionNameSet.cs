/*
 * Loads the faction name endings once from the list named by the "Faction.NameEndingList"
 * parameter.
 */
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics {
    public static class FactionNameSet
    {
        private static readonly List<string> _FactionNameEndingList;
        public static readonly IList<string> FactionNameEndingList;
        static FactionNameSet()
        {
            _FactionNameEndingList = Parameters.LoadStringList( Parameters.GetString( "Faction.NameEndingList" ) );
            // Callers get a read-only view, so they cannot change the shared list.
            FactionNameEndingList = _FactionNameEndingList.AsReadOnly();
        }
    }
}

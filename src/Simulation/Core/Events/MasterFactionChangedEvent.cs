/*
 * Declares the event for a change of a league's master faction, attached to both factions and
 * leagues. Its immutable arguments carry the league and the previous and new master faction,
 * either of which may be null.
 */
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Events
{
   [AttachOnEnable(typeof(Faction), false)]
   [AttachOnEnable(typeof(League), false)]
   internal class MasterFactionChangedEvent : EntityEvent<MasterFactionChangedEventArgs>
   { }

   internal class MasterFactionChangedEventArgs
   {
      public readonly League League;
      public readonly Faction PrevMasterFaction;
      public readonly Faction NewMasterFaction;

      public MasterFactionChangedEventArgs(League league, Faction prevMasterFaction, Faction newMasterFaction)
      {
         League = league;
         PrevMasterFaction = prevMasterFaction;
         NewMasterFaction = newMasterFaction;
      }
   }
}

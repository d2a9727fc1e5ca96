/*
 * Keeps a league free of wars between its master faction and its members. Once started, the
 * component listens for master-faction changes and for factions joining, and ends any explicit war
 * between the master faction and a member of the league. OnStart must subscribe before either
 * handler can fire. Each war is ended with a null first argument and no celebration on either
 * side.
 */
using System;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components
{
    [AttachOnEnable(typeof(Data.Entities.League), false)]
    [DetachOnDisable(true)]
    internal class LeagueWars : LeagueComponent,
        IEntityEventSubscriber<MasterFactionChangedEventArgs>,
        IEntityEventSubscriber<FactionLeagueChangedEventArgs>
    {
        public override void OnStart()
        {

            League.Get<MasterFactionChangedEvent>().Subscribe(this);
            League.Get<FactionLeagueChangedEvent>().Subscribe(this);
        }

        public void HandleEvent(Entity entity, MasterFactionChangedEventArgs eventArgs)
        {
            // With no new master faction there are no master wars to end.
            if (eventArgs.NewMasterFaction != null)
            {
                var newMasterWars = eventArgs.NewMasterFaction.Get<FactionWars>();

                // end all of newMasterFaction's wars with other factions in newLeague
                foreach (var f in eventArgs.League.FactionList)
                {
                    // The new master itself is skipped; only wars with the other member factions
                    // are looked up.
                    if (f != eventArgs.NewMasterFaction)
                    {
                        var chosenWar = newMasterWars.GetExplicitWarWith(f);
                        if (chosenWar != null)
                        {
                            chosenWar.End(null, War.EndCelebration.None, War.EndCelebration.None);
                        }
                    }
                }
            }
        }

        public void HandleEvent(Entity entity, FactionLeagueChangedEventArgs eventArgs)
        {
            // Reacts only when the faction joined this league and the league has a master faction
            // whose wars can be checked.
            if (eventArgs.NewLeague == League && League.MasterFaction != null)
            {
                var wars = League.MasterFaction.Get<FactionWars>();

                var chosenWar = wars.GetExplicitWarWith(eventArgs.Faction);
                if (chosenWar != null)
                {
                    // end the faction's explicit wars with our master faction
                    chosenWar.End(null, War.EndCelebration.None, War.EndCelebration.None);
                }
            }
        }
    }
}

/*
 * Arrests enemy characters in a star system when it joins a league, using the wars of the league's
 * master faction. The handler only queues the scan. The scan rechecks that the system is ruled and
 * still in this league, then takes each character hosted by the ruling house but belonging to
 * another house. Such a character is arrested if it is a subject of any explicit war's opponent.
 * Members of that opponent's leading house are then transferred to the master faction's leading
 * house.
 */
using System;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Events;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using log4net;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Events;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components {
	[AttachOnEnable(typeof(League))]
	internal class LeagueArrest : LeagueComponent,
        IEntityEventSubscriber<SystemLeagueChangedEventArgs> {

        private CoreDom CoreDom;

		public override void OnAttach() {
			base.OnAttach();
            CoreDom = Game.Domains.Get<CoreDom>();
			League.Get<SystemLeagueChangedEvent>().Subscribe(this);
		}

		void IEntityEventSubscriber<SystemLeagueChangedEventArgs>.HandleEvent(Entity entity, SystemLeagueChangedEventArgs eventArgs) {
            if (eventArgs.NewLeague == League) {
                StarSystem starSystem = eventArgs.StarSystem;
                // Deferred through QueueEvent; ArrestAllEnemy rechecks league membership when it
                // runs.
                Game.Events.QueueEvent(() => ArrestAllEnemy(starSystem));
            }
		}

        private void ArrestAllEnemy(StarSystem starSystem) {
			if (starSystem.RulingHouse != null && starSystem.GetLeague() == League) {
                Faction masterFaction = League.MasterFaction;
                House leadingHouse = masterFaction.GetLeadingHouse();
                // With no leading house, no HouseCore or no FactionWars, the scan ends with no
                // arrests.
                if (leadingHouse != null) {
                    HouseCore core = starSystem.RulingHouse.Get<HouseCore>();
                    if (core != null) {
                        FactionWars factionWars = masterFaction.Get<FactionWars>();
                        if (factionWars != null) {
                            // Hosted characters and wars are both copied into pooled lists first,
                            // so arrests and transfers during the loop do not walk the live
                            // collections.
                            using (PooledList<Character> characters = core.HostedCharacterList.ToPooledList()) {
                                using (PooledList<War> wars = factionWars.ExplicitWars.ToPooledList()) {
                                    for (int i = 0; i < characters.Count; i++) {
                                        if (characters[i].House != starSystem.RulingHouse) {
                                            for (int j = 0; j < wars.Count; j++) {
                                                Faction opposingFaction = wars[j].GetOpposingFaction(masterFaction);
                                                if (CoreDom.Traversal.IsSubject(opposingFaction, characters[i])) {
                                                    CharacterArrest arrest = characters[i].Get<CharacterArrest>();
                                                    // After the first arrest CanBeArrested is false, so
                                                    // later wars skip the character.
                                                    if (arrest != null && arrest.CanBeArrested) {
                                                        arrest.Arrest();
                                                        // Arrest placed the character with the system's
                                                        // ruling house. A member of the opponent's leading
                                                        // house held elsewhere than the master faction's
                                                        // leading house moves there, provided that house is
                                                        // ruling.
                                                        if (characters[i].House == opposingFaction.GetLeadingHouse() && arrest.ArrestingHouse != leadingHouse) {
                                                            arrest.Transfer(leadingHouse);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
			}
		}
	}
}

/*
 * Arrests characters who are subjects of a faction's war enemies when the faction starts a war or
 * gains a star system. On a war start it scans everyone hosted by the faction's leading house and
 * by all its direct and indirect subjects. On a system gain it queues a scan of that system's
 * ruling house against every explicit war. Each arrest goes first to the location's ruling house,
 * and members of the enemy's leading house are then transferred to this faction's leading house.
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
	[AttachOnEnable(typeof(Faction))]
	internal class FactionArrest : FactionComponent, 
        IEntityEventSubscriber<War>,
        IEntityEventSubscriber<SystemFactionChangedEventArgs> {

        private static ILog Log = LogManager.GetLogger(typeof(FactionArrest));

        private CoreDom CoreDom;

		public override void OnAttach() {
			base.OnAttach();
            CoreDom = Game.Domains.Get<CoreDom>();
			Faction.Get<WarStartedEvent>().Subscribe(this);
			Faction.Get<SystemFactionChangedEvent>().Subscribe(this);
		}

		/// <summary>
		/// Receives the started war; only its opposing faction is targeted.
		/// </summary>
		void IEntityEventSubscriber<War>.HandleEvent(Entity entity, War war) {
			ArrestAllEnemy(war.GetOpposingFaction(Faction));
		}

		void IEntityEventSubscriber<SystemFactionChangedEventArgs>.HandleEvent(Entity entity, SystemFactionChangedEventArgs eventArgs) {
			if (eventArgs.NewFaction == Faction) {
                StarSystem starSystem = eventArgs.StarSystem;
                // Deferred through QueueEvent; the deferred call rechecks that the system still
                // has a ruler and belongs to this faction.
                Game.Events.QueueEvent(() => ArrestAllEnemy(starSystem));
			}
		}

		private void ArrestAllEnemy(Faction enemyFaction) {
            House leadingHouse = Faction.GetLeadingHouse();
            House enemyLeadingHouse = enemyFaction.GetLeadingHouse();

            // One pooled buffer is refilled from each hosting house's HostedCharacterList and
            // cleared afterwards, so the inner loop walks its own list while Arrest and Transfer
            // change hosting.
            using (PooledList<Character> hosted = PooledList<Character>.Get()) {
                using (PooledList<House> hostingHouses = CoreDom.Traversal.GetDirectAndIndirectSubjects(leadingHouse, false)) {
                    // The leading house is added to its subjects so that its own hosted characters
                    // are scanned too.
                    hostingHouses.Add(leadingHouse);

                    for (int i = 0; i < hostingHouses.Count; i++) {
                        HouseCore core = hostingHouses[i].Get<HouseCore>();

                        hosted.AddFromList(core.HostedCharacterList);
                        for (int j = 0; j < hosted.Count; j++) {
                            if (CoreDom.Traversal.IsSubject(enemyFaction, hosted[j])) {
                                CharacterArrest arrest = hosted[j].Get<CharacterArrest>();
                                if (arrest != null && arrest.CanBeArrested) {
                                    arrest.Arrest();
                                    // After Arrest, ArrestingHouse is the location's ruling house;
                                    // a member of the enemy leading house held by any other house,
                                    // such as a vassal, is moved to this faction's leading house
                                    // if that house is ruling.
                                    if (hosted[j].House == enemyLeadingHouse && arrest.ArrestingHouse != leadingHouse) {
                                        arrest.Transfer(leadingHouse);
                                    }
                                }
                            }
                        }
                        hosted.Clear();
                    }
                }
            }
		}

		/// <summary>
		/// Only characters not of the system's ruling house are considered, each checked against
		/// the enemy of every explicit war.
		/// </summary>
		private void ArrestAllEnemy(StarSystem starSystem) {
			if (starSystem.RulingHouse != null && starSystem.Faction == Faction) {
                House leadingHouse = Faction.GetLeadingHouse();
				HouseCore core = starSystem.RulingHouse.Get<HouseCore>();
				FactionWars factionWars = Faction.Get<FactionWars>();
                using (PooledList<Character> characters = core.HostedCharacterList.ToPooledList()) {
                    using (PooledList<War> wars = factionWars.ExplicitWars.ToPooledList()) {
                        for (int i = 0; i < characters.Count; i++) {
                            if (characters[i].House != starSystem.RulingHouse) {
                                for (int j = 0; j < wars.Count; j++) {
                                    Faction opposingFaction = wars[j].GetOpposingFaction(Faction);
                                    if (CoreDom.Traversal.IsSubject(opposingFaction, characters[i])) {
                                        CharacterArrest arrest = characters[i].Get<CharacterArrest>();
                                        // CanBeArrested turns false after the first Arrest, so a
                                        // character subject to two enemies is arrested once, on
                                        // the first matching war, and later wars skip it.
                                        if (arrest != null && arrest.CanBeArrested) {
                                            arrest.Arrest();
                                            // The membership check is against the leading house of
                                            // the matched war's enemy; the transfer target is this
                                            // faction's leading house.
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

using log4net;

using Error = Telmetra.StarDynasties.Engine.Diagnostics.Error;

using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Data.Entities;

using System;
using System.Linq;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Core
{
	/// <summary>
	/// Contains the methods that change the relationships between the entities of the CORE domain.
	/// 
	/// Do not regularly call methods in this class.  They should only be called by game design.
	/// </summary>
	internal class CoreEdgeChanges
	{
		#region Fields ...........................................................................
		/// <summary>
		/// A single logger is shared by all instances, and every edge change is logged at Info
		/// level.
		/// </summary>
		private static ILog Log = LogManager.GetLogger(typeof(CoreEdgeChanges));

		private Game Game;

		private CoreDom CoreDom;

		private VisibilityDom Visibility;

		#endregion Fields ........................................................................

		public CharacterHouseChangedEvent CharacterHouseChangedEvent { get; private set; }
		public HostingHouseChangedEvent HostingHouseChangedEvent { get; private set; }
		public LegalHeadChangedEvent LegalHeadChangedEvent { get; private set; }
		public ActingHeadChangedEvent ActingHeadChangedEvent { get; private set; }
		public FactionCapitalChangedEvent FactionCapitalChangedEvent { get; private set; }
		public HouseHomeSystemChangedEvent HouseHomeSystemChangedEvent { get; private set; }
		public RulingHouseChangedEvent RulingHouseChangedEvent { get; private set; }
		public SystemFactionChangedEvent SystemFactionChangedEvent { get; private set; }
		public FactionLeagueChangedEvent FactionLeagueChangedEvent { get; private set; }
		public MasterFactionChangedEvent MasterFactionChangedEvent { get; private set; }
		public LegalRulerChangedEvent LegalRulerChangedEvent { get; private set; }
		public ActingRulerChangedEvent ActingRulerChangedEvent { get; private set; }
		public LegalLeaderChangedEvent LegalLeaderChangedEvent { get; private set; }
		public ActingLeaderChangedEvent ActingLeaderChangedEvent { get; private set; }
		public LegalArchonChangedEvent LegalArchonChangedEvent { get; private set; }
		public ActingArchonChangedEvent ActingArchonChangedEvent { get; private set; }
		public HouseTypeChangedEvent HouseTypeChangedEvent { get; private set; }
		public HouseMasterChangedEvent HouseMasterChangedEvent { get; private set; }
		public CharacterMasterChangedEvent CharacterMasterChangedEvent { get; private set; }
		public CharacterLocationChangedEvent CharacterLocationChangedEvent { get; private set; }

		public CoreEdgeChanges(Game game)
		{
			Game                      = game                                      ;
			// The domains are resolved once, so the CoreDom and VisibilityDom must already be
			// registered in the game when this is constructed.
			CoreDom                   = Game.Domains.Get<CoreDom>()               ;
			Visibility                = Game.Domains.Get<VisibilityDom>()         ;

			CharacterHouseChangedEvent = new CharacterHouseChangedEvent();
			HostingHouseChangedEvent   = new HostingHouseChangedEvent();
			LegalHeadChangedEvent      = new LegalHeadChangedEvent();
			ActingHeadChangedEvent     = new ActingHeadChangedEvent();
			FactionCapitalChangedEvent = new FactionCapitalChangedEvent();
			HouseHomeSystemChangedEvent = new HouseHomeSystemChangedEvent();
			RulingHouseChangedEvent     = new RulingHouseChangedEvent();
			SystemFactionChangedEvent   = new SystemFactionChangedEvent();
			FactionLeagueChangedEvent    = new FactionLeagueChangedEvent();
			MasterFactionChangedEvent   = new MasterFactionChangedEvent();
			LegalRulerChangedEvent     = new LegalRulerChangedEvent();
			ActingRulerChangedEvent    = new ActingRulerChangedEvent();
			LegalLeaderChangedEvent    = new LegalLeaderChangedEvent();
			ActingLeaderChangedEvent   = new ActingLeaderChangedEvent();
			LegalArchonChangedEvent    = new LegalArchonChangedEvent();
			ActingArchonChangedEvent   = new ActingArchonChangedEvent();
			HouseTypeChangedEvent      = new HouseTypeChangedEvent();
			HouseMasterChangedEvent    = new HouseMasterChangedEvent();
			CharacterMasterChangedEvent = new CharacterMasterChangedEvent();
			CharacterLocationChangedEvent = new CharacterLocationChangedEvent();
		}

		#region Methods ..........................................................................
		/// <summary>
		/// Makes a character the legal head of the house they are a member of.
		/// 
		/// Changing the legal head of a house is announced through the 
		/// <see cref="LegalHeadChangedEvent"/> of the house and of this class, 
		/// so that listeners can trigger cascading dynamic updates in the game.
		/// 
		/// Note: The acting head of a house is not changed automatically when the 
		/// legal head of a house changes (see <see cref="SetActingHead(Character)"/>).
		/// </summary>
		/// <param name="character">The character.</param>
		public void SetLegalHead(Character character)
		{
			House house = character.House;
			Character formerHead = house.LegalHead;
			// Setting the current legal head again is a no-op, with no log entry and no events.
			if (formerHead != character)
			{
				// The player's house shows the event context before the change, so the player sees
				// the succession in context.
				if (house == Game.PlayerHouse)
				{
					Game.Events.ShowContext();
				}
				((IHouseDataAccess)house).SetLegalHead(character);
				Log.Info(character + " is now the legal head of " + house);

				// Starmap notification of change
				Visibility.HouseHeadChanged(house, character);

				// Event notification of change
				LegalHeadChangedEventArgs args = new LegalHeadChangedEventArgs(house, formerHead, character);
				//House Event
				house.Get<LegalHeadChangedEvent>().Publish(args);
				//Coreedgechanges Event
				LegalHeadChangedEvent.Publish(args);
			}
		}

		/// <summary>
		/// Changes the acting head of the house the character is a member of.
		/// 
		/// The character specified must not be the legal head of the house.
		/// 
		/// Changing the acting head of a house is announced through the 
		/// <see cref="ActingHeadChangedEvent"/> of the house and of this class, 
		/// so that listeners can trigger cascading dynamic updates in the game.
		/// </summary>
		/// <param name="character">The character.</param>
		public void SetActingHead(Character character)
		{
			House house = character.House;

			// Only the legal-head case is rejected here. ClearActingHead bypasses this check by
			// passing null straight to the private overload.
			Error.Assert(house.LegalHead != character, "The legal head of the house cannot be set as its acting head");

			SetActingHead(house, character);
		}

		/// <summary>
		/// Clears the acting head of a house.
		/// This will set house.ActingHead to NULL.
		/// </summary>
		/// <param name="house">The house.</param>
		public void ClearActingHead(House house, IList<Character> excludeCharList = null)
		{
			// The exclusion list is carried only in the event args, and the class does not read it
			// itself.
			SetActingHead(house, null, excludeCharList);
		}

		/// <summary>
		/// Changes the house the character is a member of.
		/// </summary>
		/// <param name="character">The character.</param>
		/// <param name="house">The house to change to.</param>
		public void ChangeHouseOfCharacter(Character character, House house, Character blamedCharacter)
		{
			if (character.House != house)
			{
				House oldHouse = character.House;

				// Character House Changed Pre-Notification
				CharacterHouseChangedPreEventArgs eventArgs = new CharacterHouseChangedPreEventArgs(character, oldHouse, house, blamedCharacter);
				// Pre-change listeners are notified on both houses and the character before any
				// data changes, so they can still read the old state.
				if (oldHouse != null)
				{
					oldHouse.Get<CharacterHouseChangedPreEvent>().Publish(eventArgs);
				}
				if (house != null)
				{
					house.Get<CharacterHouseChangedPreEvent>().Publish(eventArgs);
				}
				character.Get<CharacterHouseChangedPreEvent>().Publish(eventArgs);

				// Remove member from the house the character is transfering from (if any)
				if (oldHouse != null) ((IHouseDataAccess)oldHouse).RemoveMember(character);
				// Add member to new house
				if (house != null) ((IHouseDataAccess)house).AddMember(character);
				// Update house membership
				character.SetHouse(house);

				Log.Info(character + " is now a member of " + (house == null ? "NULL" : house.ToString()) + " (previously " + (oldHouse == null ? "NULL" : oldHouse.ToString()) + ")");

				// Starmap Notification of Change
				if (house != null) Visibility.CharacterHouseChanged(character, house);

				// Event Notification of Change
				CharacterHouseChangedEventArgs args = new CharacterHouseChangedEventArgs(character, oldHouse, house);
				if (oldHouse != null) oldHouse.Get<CharacterHouseChangedEvent>().Publish(args);
				if (house != null) house.Get<CharacterHouseChangedEvent>().Publish(args);
				character.Get<CharacterHouseChangedEvent>().Publish(args);
				CharacterHouseChangedEvent.Publish(args);
			}
		}

		/// <summary>
		/// Makes a star system the capital system of its faction.
		/// 
		/// Note: Star systems can only be the capital of one faction, and factions can 
		/// only have one capital star system.
		/// </summary>
		/// <param name="starSystem">The star system.</param>
		public void SetCapitalSystem(StarSystem starSystem)
		{
			Faction faction = starSystem.Faction;
			StarSystem formerSystem = faction.CapitalSystem;
			// A no-op when the system already is the capital. The former capital may be null, in
			// which case only the new system is notified.
			if (formerSystem != starSystem)
			{
				((IFactionDataAccess)faction).SetCapitalSystem(starSystem);
				Log.Info(starSystem + " is now the capital system of " + faction);

				// Starmap Notification of Change
				Visibility.FactionCapitalChanged(faction, formerSystem, starSystem);

				// Event Notification of Change
				FactionCapitalChangedEventArgs args = new FactionCapitalChangedEventArgs(faction, formerSystem, starSystem);
				faction.Get<FactionCapitalChangedEvent>().Publish(args);
				if (formerSystem != null) formerSystem.Get<FactionCapitalChangedEvent>().Publish(args);
				if (starSystem != null) starSystem.Get<FactionCapitalChangedEvent>().Publish(args);
				FactionCapitalChangedEvent.Publish(args);
			}
		}

		/// <summary>
		/// Changes the home system of the house.
		/// 
		/// If the house was the ruling house of its former home system, that 
		/// star system's ruling house is cleared (see <see cref="ClearRulingHouse"/>).
		/// </summary>
		/// <param name="house">The house.</param>
		/// <param name="starSystem">The star system to move the house to.</param>
		public void ChangeHomeSystemOfHouse(House house, StarSystem starSystem)
		{
			if (house.HomeSystem != starSystem)
			{
				StarSystem formerHomeSystem = house.HomeSystem;
				// Residency is updated on both systems before the house's HomeSystem is
				// reassigned, so a system never keeps a house that lists another home.
				if (formerHomeSystem != null)
				{
					((IStarSystemDataAccess)formerHomeSystem).RemoveResidentHouse(house);
				}
				((IHouseDataAccess)house).SetHomeSystem(starSystem);
				if (starSystem != null)
				{
					((IStarSystemDataAccess)starSystem).AddResidentHouse(house);
				}

				// Record the move of the house from one star system to another
				if (formerHomeSystem != null && starSystem != null)
				{
					Game.Events.AddChangeRecord("Core.ChangeHomeSystemOfHouseRecord", house, starSystem);
				}

				Log.Info(house + "'s home system has become " + (starSystem == null ? "NULL" : starSystem.ToString()) + " (previously " + (formerHomeSystem == null ? "NULL" : formerHomeSystem.ToString()) + ")");

				// A house is enabled on every move, including a move to null, which the disable
				// step at the end of this method then undoes.
				if (!house.IsEnabled)
				{
					house.Enable();
					Log.Info(house + " is now enabled");
				}

				// Event Notification of Change
				HouseHomeSystemChangedEventArgs args = new HouseHomeSystemChangedEventArgs(house, formerHomeSystem, starSystem);
				house.Get<HouseHomeSystemChangedEvent>().Publish(args);
				if (formerHomeSystem != null) { formerHomeSystem.Get<HouseHomeSystemChangedEvent>().Publish(args); }
				if (starSystem != null) { starSystem.Get<HouseHomeSystemChangedEvent>().Publish(args); }
				HouseHomeSystemChangedEvent.Publish(args);

				// If the house has been removed from a star system, it cannot be the ruling house of that star system
				if (formerHomeSystem != null && formerHomeSystem.RulingHouse == house)
				{
					ClearRulingHouse(formerHomeSystem);
				}

				// Move the characters hosted by this house to follow it to its new home
				if (starSystem != null)
				{
					foreach (var member in house.Get<HouseCore>().HostedCharacters)
					{
						ChangeLocation(member, starSystem);
					}
				}
				else
				{
					house.Disable();
				}
			}
		}

		/// <summary>
		/// Changes the ruling house of the house's home system, setting 
		/// it to be the ruling house of that star system.
		/// 
		/// The house must already be a resident house of its home system.
		/// </summary>
		/// <param name="house">The house.</param>
		public void SetRulingHouse(House house)
		{
			StarSystem homeSystem = house.HomeSystem;
			
			// The assert requires the house to be a resident of its home system, because ruling is
			// only meaningful for a resident house.
			Error.Assert(homeSystem.ResidentHouseList.Contains(house), String.Format("{0} cannot be made the ruling house of {1}, because it is not a resident house of that system", house, homeSystem));

			ChangeRulingHouseOfStarSystem(house.HomeSystem, house);
		}

		/// <summary>
		/// Clears the ruling house of a star system.
		/// 
		/// The star system will no longer have a ruling house once
		/// this method is called.
		/// </summary>
		/// <param name="starSystem">The star system.</param>
		public void ClearRulingHouse(StarSystem starSystem)
		{
			ChangeRulingHouseOfStarSystem(starSystem, null);
		}

		/// <summary>
		/// Changes the faction of a star system.
		/// </summary>
		/// <param name="starSystem">The star system.</param>
		/// <param name="targetFaction">The faction to change the star system to.</param>
		/// <param name="disableOneMemberLeague">If set to <c>true</c> this parameter will disable one member leagues</param>
		internal void ChangeFactionOfStarSystem(StarSystem starSystem, Faction targetFaction, bool disableOneMemberLeague = true)
		{
			if (starSystem.Faction != targetFaction)
			{
				// Whether the target faction needs enabling is read before the system is added, so
				// the decision reflects the faction's state before this change.
				bool factionNeedsActvating = targetFaction != null && !targetFaction.IsEnabled;
				Faction formerFaction = starSystem.Faction;
				
				// The former faction drops the system before the system's faction is reassigned,
				// so no faction list holds a system whose Faction points elsewhere.
				if (formerFaction != null) { ((IFactionDataAccess)formerFaction).RemoveSystem(starSystem); }
				((IStarSystemDataAccess)starSystem).SetFaction(targetFaction);
				if (targetFaction != null) { ((IFactionDataAccess)targetFaction).AddSystem(starSystem); }

				Log.Info(starSystem + " is now a member of " + (targetFaction == null ? "NULL" : targetFaction.ToString()) + " (previously " + (formerFaction == null ? "NULL" : formerFaction.ToString()) + ")");

				if (factionNeedsActvating)
				{
					targetFaction.Enable();
					Log.Info(targetFaction + " is now enabled");
				}

				// Event Notification of Change
				SystemFactionChangedEventArgs args = new SystemFactionChangedEventArgs(starSystem, formerFaction, targetFaction);
				starSystem.Get<SystemFactionChangedEvent>().Publish(args);
				if (formerFaction != null) { formerFaction.Get<SystemFactionChangedEvent>().Publish(args); }
				if (targetFaction != null) { targetFaction.Get<SystemFactionChangedEvent>().Publish(args); }
				SystemFactionChangedEvent.Publish(args);

				// If the faction no longer has any star systems, remove it from its league.
				//
				// Note: This strategy guarantees that any faction that has no star systems will not be a member of a league.
				if (formerFaction != null && !formerFaction.SystemList.Any())
				{
					// Passing the caller's flag through means a former league left with one member
					// is disbanded only when the caller asked for it. The faction is disabled
					// after it has left its league, so league listeners still see an enabled
					// faction.
					CoreDom.EdgeChanges.ChangeLeagueOfFaction(formerFaction, null, disableOneMemberLeague);
					formerFaction.Disable();
				}

			}
		}

		/// <summary>
		/// Changes which house hosts the character.
		/// </summary>
		/// <param name="character">The character.</param>
		/// <param name="house">The house.</param>
		internal void ChangeHostingHouse(Character character, House house)
		{
			CharacterCore coreChar = character.Get<CharacterCore>();
			House formerHouse = coreChar.HostingHouse;

			if (formerHouse != house)
			{
				// The new house's home system is read up front. The character is then moved there,
				// and this dereference needs a non-null house.
				StarSystem starSystem = house.HomeSystem;

				if (formerHouse != null) formerHouse.Get<HouseCore>().RemoveHostedCharacter(character);
				house.Get<HouseCore>().AddHostedCharacter(character);
				coreChar.SetHostingHouse(house);
				Log.Info(character + " is now hosted by " + (house == null ? "NULL" : house.ToString()) + " (previously " + (formerHouse == null ? "NULL" : formerHouse.ToString()) + ")");

				// The args object is disposed once the block ends, so listeners must not keep it
				// after Publish returns.
				using (HostingHouseChangedEventArgs args = HostingHouseChangedEventArgs.Get(character, formerHouse, house))
				{
					character.Get<HostingHouseChangedEvent>().Publish(args);
					HostingHouseChangedEvent.Publish(args);
				}

				// The location is changed after the hosting-house events are published, so hosting
				// listeners still see the character at its previous location.
				ChangeLocation(character, starSystem);
			}
		}

		/// <summary>
		/// Changes the league a faction is located in.
		/// </summary>
		/// <param name="faction">The faction.</param>
		/// <param name="targetLeague">The league to change the faction to.</param>
		/// <param name="disableOneMemberLeague">If set to <c>true</c> a former league left with one member is disbanded.</param>
		public void ChangeLeagueOfFaction(Faction faction, League targetLeague, bool disableOneMemberLeague = true)
		{
			if ((faction != null) && (faction.League != targetLeague))
			{
				// The former league is captured before the move because the move replaces
				// faction.League, and only the former league can have become empty or
				// single-member.
				League tempLeague = faction.League;
				ChangeLeagueOfFactionNoDisable(faction, targetLeague);

				// Check to see if we need to disable any factions that are no longer a member of league.
				CheckToDisable(tempLeague, disableOneMemberLeague);
			}
		}

		/// <summary>
		/// Changes the master faction of a league.
		/// 
		/// The faction specified must already be a member of the league.
		/// </summary>
		/// <param name="faction">The faction.</param>
		public void SetMasterFaction(Faction faction)
		{
			League league = faction.League;

			// Membership is asserted against league.FactionList rather than trusted from
			// faction.League, so the two references must agree.
			Error.Assert(league.FactionList.Contains(faction), String.Format("Faction cannot be made the master faction of {0}, because it is not a member of that league", league.Name));

			SetMasterFaction(league, faction);
		}

		/// <summary>
		/// Clears the master faction of a league.
		/// 
		/// The league will no longer have a master faction once
		/// this method is called.
		/// </summary>
		/// <param name="league">The league.</param>
		public void ClearMasterFaction(League league)
		{
			SetMasterFaction(league, null);
		}

		/// <summary>
		/// Sets the acting head of the specified house.
		/// </summary>
		/// <param name="house">The house.</param>
		/// <param name="character">The character.</param>
		private void SetActingHead(House house, Character character, IList<Character> excludeCharList = null)
		{
			// GetActingHead may differ from a raw field read. Passing null clears the acting head,
			// and the event still fires with the former head.
			Character formerHead = house.GetActingHead();
			if (formerHead != character)
			{
				if (house == Game.PlayerHouse)
				{
					Game.Events.ShowContext();
				}
				((IHouseDataAccess)house).SetActingHead(character);
				Log.Info("The acting head of " + house + " is now " + (character == null ? "NULL" : character.ToString()) + " (previously " + (formerHead == null ? "NULL" : formerHead.ToString()) + ")");

				// Starmap Notification of Change
				Visibility.HouseHeadChanged(house, character);

				// Event Notification of Change
				ActingHeadChangedEventArgs args = new ActingHeadChangedEventArgs(house, formerHead, character, excludeCharList);
				house.Get<ActingHeadChangedEvent>().Publish(args);
				ActingHeadChangedEvent.Publish(args);
			}
		}

		/// <summary>
		/// Changes the ruling house of a star system.
		/// </summary>
		/// <param name="starSystem">The star system.</param>
		/// <param name="rulingHouse">The house to change ruling house to.</param>
		private void ChangeRulingHouseOfStarSystem(StarSystem starSystem, House rulingHouse)
		{
			House formerHouse = starSystem.RulingHouse;
			// Both set and clear go through here, so the former and new ruling houses each get the
			// event only when they are non-null.
			if (formerHouse != rulingHouse)
			{
				((IStarSystemDataAccess)starSystem).SetRulingHouse(rulingHouse);
				Log.Info("The ruling house of " + starSystem + " is now " + (rulingHouse == null ? "NULL" : rulingHouse.ToString()) + " (previously " + (formerHouse == null ? "NULL" : formerHouse.ToString()) + ")");

				// Starmap Notification of Change
				Visibility.SystemRulingHouseChanged(starSystem, formerHouse, rulingHouse);

				// Event Notification of Change
				RulingHouseChangedEventArgs args = new RulingHouseChangedEventArgs(starSystem, formerHouse, rulingHouse);
				starSystem.Get<RulingHouseChangedEvent>().Publish(args);
				if (formerHouse != null) { formerHouse.Get<RulingHouseChangedEvent>().Publish(args); }
				if (rulingHouse != null) { rulingHouse.Get<RulingHouseChangedEvent>().Publish(args); }
				RulingHouseChangedEvent.Publish(args);
			}
		}

		/// <summary>
		/// Changes the location of a character.
		/// </summary>
		/// <param name="character">The character.</param>
		/// <param name="targetLocation">The location to change to.</param>
		private void ChangeLocation(Character character, StarSystem targetLocation)
		{
			// Nothing happens when the target equals the current location, so repeated calls do
			// not produce duplicate events.
			if (character.Location != targetLocation)
			{
				StarSystem formerLocation = character.Location;
				if (formerLocation != null) { ((IStarSystemDataAccess)formerLocation).RemoveLocatedCharacter(character); }
				// The located-character list of the target is updated after Location is set,
				// mirroring the removal from the former system.
				character.SetLocation(targetLocation);
				if (targetLocation != null) { ((IStarSystemDataAccess)targetLocation).AddLocatedCharacter(character); }

				Log.Info(character + " is now located at " + (targetLocation == null ? "NULL" : targetLocation.ToString()) + " (previously " + (formerLocation == null ? "NULL" : formerLocation.ToString()) + ")");

				// Starmap Notification of Change
				if (targetLocation != null) { Visibility.CharacterLocationChanged(character, targetLocation); }

				// Event Notification of Change
				CharacterLocationChangedEventArgs args = new CharacterLocationChangedEventArgs(character, formerLocation, targetLocation);
				character.Get<CharacterLocationChangedEvent>().Publish(args);
				if (formerLocation != null) { formerLocation.Get<CharacterLocationChangedEvent>().Publish(args); }
				if (targetLocation != null) { targetLocation.Get<CharacterLocationChangedEvent>().Publish(args); }
				CharacterLocationChangedEvent.Publish(args);
			}
		}

		/// <summary>
		/// Sets the master faction of the specified league.
		/// </summary>
		/// <param name="league">The league.</param>
		/// <param name="faction">The faction.</param>
		private void SetMasterFaction(League league, Faction faction)
		{
			if (league.MasterFaction != faction)
			{
				Faction formerFaction = league.MasterFaction;
				league.SetMasterFaction(faction);
				Log.Info("The master faction of " + league + " is now " + (faction == null ? "NULL" : faction.ToString()) + " (previously " + (formerFaction == null ? "NULL" : formerFaction.ToString()) + ")");

				// Event notification of change
				MasterFactionChangedEventArgs args = new MasterFactionChangedEventArgs(league, formerFaction, faction);
				league.Get<MasterFactionChangedEvent>().Publish(args);
				// The master-faction event is published on a faction only while that faction is
				// enabled. A disabled former or new master receives only the league and
				// class-level events.
				if (formerFaction != null && formerFaction.IsEnabled) { formerFaction.Get<MasterFactionChangedEvent>().Publish(args); }
				if (faction != null && faction.IsEnabled) { faction.Get<MasterFactionChangedEvent>().Publish(args); }
				MasterFactionChangedEvent.Publish(args);
			}
		}

		/// <summary>
		/// Changes the league of faction no disable.
		/// </summary>
		/// <param name="faction">The faction.</param>
		/// <param name="targetLeague">The target league.</param>
		private void ChangeLeagueOfFactionNoDisable(Faction faction, League targetLeague)
		{
			if ((faction != null) && (faction.League != targetLeague))
			{
				// Whether the target league needs enabling is read before the faction joins it.
				// The league is enabled only after membership is updated and before events are
				// published, so listeners see an enabled league.
				bool leagueNeedsActivating = targetLeague != null && !targetLeague.IsEnabled;
				League formerLeague = faction.League;

				if (formerLeague != null) formerLeague.RemoveFaction(faction);
				faction.SetLeague(targetLeague);
				if (targetLeague != null) targetLeague.AddFaction(faction);

				Log.Info(faction + " is now a member of " + (targetLeague == null ? "NULL" : targetLeague.ToString()) + " (previously " + (formerLeague == null ? "NULL" : formerLeague.ToString()) + ")");

				if (leagueNeedsActivating)
				{
					targetLeague.Enable();
					Log.Info(targetLeague + " is now enabled");
				}

				// Event Notification of Change
				FactionLeagueChangedEventArgs args = new FactionLeagueChangedEventArgs(faction, formerLeague, targetLeague);
				faction.Get<FactionLeagueChangedEvent>().Publish(args);
				if (formerLeague != null) formerLeague.Get<FactionLeagueChangedEvent>().Publish(args);
				if (targetLeague != null) targetLeague.Get<FactionLeagueChangedEvent>().Publish(args);
				FactionLeagueChangedEvent.Publish(args);
			}
		}

		/// <summary>
		/// Checks to disable.
		/// </summary>
		/// <param name="league">The league.</param>
		/// <param name="disbandOneMemberLeague">if set to <c>true</c> [disband one member league].</param>
		private void CheckToDisable(League league, bool disbandOneMemberLeague)
		{
			if (league != null)
			{
				// The count is taken after the faction has already been removed, so it reflects
				// the league without the departing member.
				int membershipCount = league.FactionList.Count();
				if (membershipCount == 0)
				{
					league.Disable();
				}
				else if (membershipCount == 1 & disbandOneMemberLeague == true)
				{
					Log.Info(league + " has only one member, disbanding (disableOneMemberLeague=TRUE)");
					// Leaving the sole remaining member calls back into ChangeLeagueOfFaction with
					// the default flag, so the league then has zero members and is disabled by the
					// next CheckToDisable. Example: a league of 2 loses one faction, the count is
					// 1, the last faction is moved to null, and the count drops to 0.
					ChangeLeagueOfFaction(league.FactionList.First(), null);
				}
			}
		}
		#endregion Methods .......................................................................
	}
}

/*
 * Resolves related entities while parsing text. Given a StarSystem, House, Character, Faction or
 * League, homeSystemOf, houseOf, factionOf and leagueOf each return the linked entity. When the
 * ParsingContext carries an AtTime they use the historical getters, and otherwise the current
 * values. The head and leader lookups first go through houseOf or factionOf, so they take on the
 * same type dispatch and the same time choice. The remaining helpers turn a character's sex into
 * text and wrap an action-point count in a Cost.
 */
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Data;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Text.Parsing;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.ChildrenSys;
using Telmetra.StarDynasties.Engine.Inheritance;

namespace Telmetra.StarDynasties.Engine.Simulation.Core
{
	class CoreParserExtensions
	{
		private Game Game;
		/// <summary>
		/// Looked up once in the constructor; its Traversal answers the time-based lookups that the
		/// entities do not provide themselves.
		/// </summary>
		private CoreDom CoreDom;

		public CoreParserExtensions(Game game)
		{
			this.Game = game; 
			this.CoreDom = this.Game.Domains.Get<CoreDom>();		
		}
		/// <summary>
		/// A House or Character maps to its home system and a Faction or League to its capital
		/// system. A StarSystem is returned unchanged, and any other object, null included, gives
		/// null.
		/// </summary>
		public StarSystem homeSystemOf(ParsingContext parsingContext, object obj)
		{
			if (obj is StarSystem) return (StarSystem)obj;
			if (obj is House)
			{
				House house = ((House)obj);
				// A non-null AtTime switches to the historical getter; every branch in the lookups
				// below repeats this same check.
				if (parsingContext.AtTime != null) return house.GetHomeSystemAtTime(parsingContext.AtTime);
				return house.HomeSystem;
			}
			if (obj is Character)
			{
				Character chr = ((Character)obj);
				if (parsingContext.AtTime != null) return CoreDom.Traversal.GetHomeSystemAtTime(chr, parsingContext.AtTime);
				return CharacterExtensions.GetHomeSystem(chr);
			}
			if (obj is Faction)
			{
				Faction faction = ((Faction)obj);
				if (parsingContext.AtTime != null) return faction.GetCapitalSystemAtTime(parsingContext.AtTime);
				return faction.CapitalSystem;
			}
			if (obj is League)
			{
				League league = ((League)obj);
				if (parsingContext.AtTime != null) return CoreDom.Traversal.GetCapitalSystemAtTime(league, parsingContext.AtTime);
				return league.GetCapitalSystem();
			}
			return null;
		}

		/// <summary>
		/// A StarSystem yields its ruling house, a Faction its leading house and a League its
		/// archon house. Unsupported objects give null.
		/// </summary>
		public House houseOf(ParsingContext parsingContext, object obj)
		{
			if (obj is House) return (House)obj;
			if (obj is Character)
			{
				Character chr = ((Character)obj);
				if (parsingContext.AtTime != null) return chr.GetHouseAtTime(parsingContext.AtTime);
				return chr.House;
			}
			if (obj is StarSystem)
			{
				StarSystem sys = ((StarSystem)obj);
				if (parsingContext.AtTime != null) return sys.GetRulingHouseAtTime(parsingContext.AtTime);
				return sys.RulingHouse;		
			}
			if (obj is Faction)
			{
				Faction faction = ((Faction)obj);
				if (parsingContext.AtTime != null) return CoreDom.Traversal.GetLeadingHouseAtTime(faction, parsingContext.AtTime);
				return FactionExtensions.GetLeadingHouse(faction);
			}
			if (obj is League)
			{
				League league = ((League)obj);
				if (parsingContext.AtTime != null) return CoreDom.Traversal.GetArchonHouseAtTime(league, parsingContext.AtTime);
				return league.GetArchonHouse();
			}
			return null;
		}
		/// <summary>
		/// A League yields its master faction. A House or Character resolves through
		/// CoreEntityExtensions for the current value and through Traversal at a given time.
		/// </summary>
		public Faction factionOf(ParsingContext parsingContext, object obj)
		{
			if (obj is Faction) return (Faction)obj;
			if (obj is StarSystem)
			{
				StarSystem sys = ((StarSystem)obj);
				if (parsingContext.AtTime != null) return sys.GetFactionAtTime(parsingContext.AtTime);
				return sys.Faction;
			}
			if (obj is House)
			{
				House house = ((House)obj);
				if (parsingContext.AtTime != null) return CoreDom.Traversal.GetFactionAtTime(house, parsingContext.AtTime);
				return CoreEntityExtensions.GetFaction(house);
			}
			if (obj is Character)
			{
				Character chr = ((Character)obj);
				if (parsingContext.AtTime != null) return CoreDom.Traversal.GetFactionAtTime(chr, parsingContext.AtTime);
				return CoreEntityExtensions.GetFaction(chr);
			}
			if (obj is League)
			{
				League league = ((League)obj);
				if (parsingContext.AtTime != null) return league.GetMasterFactionAtTime(parsingContext.AtTime);
				return league.MasterFaction;
			}
			return null;
		}

		/// <summary>
		/// Only a Faction and a League answer directly; the system, house and character cases all
		/// go through CoreEntityExtensions or Traversal.
		/// </summary>
		public League leagueOf(ParsingContext parsingContext, object obj)
		{
			if (obj is League) return (League)obj;
			if (obj is Faction)
			{
				Faction faction = ((Faction)obj);
				if (parsingContext.AtTime != null) return faction.GetLeagueAtTime(parsingContext.AtTime);
				return faction.League;
			}
			if (obj is StarSystem)
			{
				StarSystem system = ((StarSystem)obj);
				if (parsingContext.AtTime != null) return CoreDom.Traversal.GetLeagueAtTime(system, parsingContext.AtTime);
				return CoreEntityExtensions.GetLeague(system);
			}
			if (obj is House)
			{
				House house = ((House)obj);
				if (parsingContext.AtTime != null) return CoreDom.Traversal.GetLeagueAtTime(house, parsingContext.AtTime);
				return CoreEntityExtensions.GetLeague(house);
			}
			if (obj is Character)
			{
				Character chr = ((Character)obj);
				if (parsingContext.AtTime != null) return CoreDom.Traversal.GetLeagueAtTime(chr, parsingContext.AtTime);
				return CoreEntityExtensions.GetLeague(chr);
			}
			return null;
		}
		
		/// <summary>
		/// For a Character, houseOf finds the character's house (at AtTime if one is set), then the
		/// legal head of that house is read at the same time. Gives null when no house resolves.
		/// </summary>
		public Character legalHeadOf(ParsingContext parsingContext, object obj) {
			House house = houseOf(parsingContext, obj);
			if(house != null)
			{
				if(parsingContext.AtTime != null) return house.GetLegalHeadAtTime(parsingContext.AtTime);
				return house.LegalHead;
			}
			return null;
		}
		
		/// <summary>
		/// Same resolution as legalHeadOf, but it returns the house's current head instead of its
		/// legal head.
		/// </summary>
		public Character currentHeadOf(ParsingContext parsingContext, object obj) {
			House house = houseOf(parsingContext, obj);
			if(house != null)
			{
				if(parsingContext.AtTime != null) return CoreDom.Traversal.GetCurrentHeadAtTime(house, parsingContext.AtTime);
				return house.GetCurrentHead();
			}
			return null;
		}
		/// <summary>
		/// Goes through factionOf, so a Character resolves as character, then faction, then that
		/// faction's current leader.
		/// </summary>
		public Character currentLeaderOf(ParsingContext parsingContext, object obj) {
			Faction faction = factionOf(parsingContext, obj);
			if(faction != null)
			{
				if(parsingContext.AtTime != null) return CoreDom.Traversal.GetCurrentLeaderAtTime(faction, parsingContext.AtTime);
				return faction.GetCurrentLeader();
			}
			return null;
		}

		/// <summary>
		/// Returns the text "T" or "F" rather than a bool; any sex other than Male gives "F".
		/// </summary>
		public string isMale(Character character)
		{
			if(character.Sex == BiologicalSex.Male) return "T";
			return "F";
		}
		/// <summary>
		/// Any sex other than Male gives "woman".
		/// </summary>
		public string man(Character character)
		{
			if (character.Sex == BiologicalSex.Male) return "man";
			return "woman";
		}

		/// <summary>
		/// The given points become the first Cost value and the second is fixed at 0.0f; the result
		/// is returned as object.
		/// </summary>
		public object ap(int ap)
		{
			return new Cost(ap, 0.0f);
		}
	}
}

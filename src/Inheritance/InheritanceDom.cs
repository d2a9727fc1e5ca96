/*
 * Picks and lists heirs for characters and houses, and connects inheritance to the rest of the
 * game. Awake must run first, because it fetches the other domains that the lookup methods call
 * into and registers motives, a state checker, a suggestion generator, death story events and two
 * UI panels. IdentifyHeir tries the family line through IdentifyNaturalHeir, then falls back
 * according to the house type. The line-of-succession methods walk the same family order but
 * collect every eligible heir instead of stopping at the first. Every family-line candidate passes
 * through CanInherit, which rejects the dead and, for Noble estates, certain members of other
 * houses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Inheritance.Components;
using Telmetra.StarDynasties.Engine.Simulation.States;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents;
using Telmetra.StarDynasties.Engine.Simulation.Inheritance;
using Telmetra.StarDynasties.Engine.Simulation.Inheritance.AI;
using Telmetra.StarDynasties.Engine.Simulation.Inheritance.Creator;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.MurderSys;
using Telmetra.StarDynasties.Engine.Suggestions;
using Telmetra.StarDynasties.Engine.Simulation;

namespace Telmetra.StarDynasties.Engine.Inheritance
{
	internal class InheritanceDom : Domain
	{
		/////////////////
		#region Constants
		#endregion
		/////////////////

		/////////////////
		#region Log
		private static ILog Log = LogManager.GetLogger(typeof(InheritanceDom));
		#endregion
		/////////////////

		/////////////////
		#region Private Properties
		private RolesDom RolesDom;
		/// <summary>
		/// These domains are set in Awake, and the heir lookups below call into them, so those
		/// lookups cannot work until Awake has run.
		/// </summary>
		private PersonalDom Personal;
		private PoliticsDom Politics;
		private KinshipDom KinshipDom;
		#endregion
		/////////////////

		/////////////////
		#region Internal Properties
		internal StoryEventsList<StoryEventWhenCharacterDies, Character> StoryEventsOnDeath { get; private set; }
		#endregion
		/////////////////

		/////////////////
		#region Public Properties
		public HeirStateChecker HeirStateChecker { get; private set; }
		public DeathInheritance DeathInheritance { get; private set; }
		public CharacterDiedEvent CharacterDiedEvent { get; private set; }
		public CharacterInheritance CharacterHouseInheritanceChangedEvent { get; private set; }
		public CharacterInheritedEvent CharacterInheritedEvent { get; private set; }
		public NumberOfHeirsUtilityFactor NumberOfHeirsUtilityFactor { get; private set; }
		#endregion
		/////////////////

		/////////////////
		#region Life Cycle
		public override void Awake()
		{
			RolesDom = Game.Domains.Get<RolesDom>();
			Personal = Game.Domains.Get<PersonalDom>();
			Politics = Game.Domains.Get<PoliticsDom>();
			KinshipDom = Game.Domains.Get<KinshipDom>();
			DeathInheritance = new DeathInheritance(Game);

			CharacterDiedEvent = new CharacterDiedEvent();
			CharacterHouseInheritanceChangedEvent = new CharacterInheritance();
			CharacterInheritedEvent = new CharacterInheritedEvent();
			Game.Domains.Get<MurderDom>().AddEliminationMotive(new EliminateToInheritMotive(Game));
			Game.Domains.Get<MurderDom>().AddEliminationMotive(new EliminateInheritanceRivalMotive(Game));
			// Assigning inside the call both registers the checker and keeps it reachable through
			// HeirStateChecker.
			Game.Domains.Get<StateDom>().AddChecker(HeirStateChecker = new HeirStateChecker(Game));
			Game.Domains.Get<SuggestionGenerator>().Add(new InheritanceSuggestionGenerator(Game));

			Game.Domains.Get<StoryEventsDom>().Add(StoryEventsOnDeath = new StoryEventsList<StoryEventWhenCharacterDies, Character>(Game));

			// This panel is shown only for living characters.
			Game.UIManager.AddEntitySubPanelFactory(typeof(CharacterInheritancePanel), "Inheritance", (Entity e) => { return (e is Character) && (e as Character).IsAlive(); }, 
				"icon_ruler", "Panel.CharacterInheritance.Button.Tooltip");
			// This panel is shown for every faction, for populated star systems and for ruling
			// houses; any other entity gets no house inheritance panel.
			Game.UIManager.AddEntitySubPanelFactory(typeof(HouseInheritancePanel), "Inheritance", (Entity e) => { if (e is Faction) return true;
				if ((e is StarSystem) && (e as StarSystem).IsPopulated()) { return true; }
				return (e is House) && (e as House).IsRuling();
				}, "icon_ruler", "Panel.Inheritance.Button.Tooltip");
	
			NumberOfHeirsUtilityFactor = new NumberOfHeirsUtilityFactor(Game);
		}
		#endregion
		/////////////////

		/////////////////
		#region Identification
		public Character IdentifyHeir(Character character, IList<Character> invalidAsHeirs = null)
		{
			// This overload discards the natural flag, so callers that need to know how the heir
			// was found use the out overload.
			if (character == null) { return null; }
			bool wasNatural;
			return IdentifyHeir(character, out wasNatural, invalidAsHeirs);
		}

		public Character IdentifyHeir(Character character, out bool isNatural, IList<Character> invalidAsHeirs = null)
		{
			// The flag stays true on a null character, when the family line yields the heir and in
			// the Noble fallback; the other fallbacks set it to false.
			isNatural = true;
			if (character == null) { return null; }
			// Illegal characters pass no estate house, so CanInherit applies none of the
			// Noble-house restrictions to their heirs.
			House houseInEstate = null; if (character.IsLegal()) { houseInEstate = character.House; }
			// Replacing null with an empty list lets every later Contains call run without a null
			// check.
			if (invalidAsHeirs == null) { invalidAsHeirs = ExtraCollections.EmptyList<Character>(); }
			var natural = IdentifyNaturalHeir(character, invalidAsHeirs);
			if (natural != null) { return natural; }
			isNatural = false;
			// A character who does not head the house passes the estate to the house's current
			// head, but gets null when the house's legal head is excluded.
			if (!character.IsHead())
			{
				if (!invalidAsHeirs.Contains(character.House.LegalHead))
					return character.GetCurrentHead();
				return null;
			}
			var house = character.House;
			var houseType = house.GetHouseType();
			if (houseType == HouseType.Noble)
			{
				// A Noble fallback heir still counts as natural, even though they come from the
				// wider house membership rather than the family line.
				isNatural = true;
				// This takes the first member in list order who is not the deceased, passes
				// CanInherit and is not excluded, or null when there is none.
				return house.LivingMemberList.Where(c => c != character && CanInherit(c, houseInEstate) && !invalidAsHeirs.Contains(c)).FirstOrDefault();
			}
			else if (houseType == HouseType.Ruling)
			{
				// A Ruling house has no further fallback, so an excluded faction leader means
				// there is no heir.
				var legalLeader = house.GetFaction().GetLegalLeader();
				if (!invalidAsHeirs.Contains(legalLeader))
					return legalLeader;
				return null;
			}
			else if (houseType == HouseType.Leading)
			{
				var faction = house.GetFaction();
				// The highest-ranking legal vassal wins outright, and only when there is none does
				// the search move to the heads of the other houses living in the capital system.
				var direct = Politics.GetHighestRankingLegalVassal(faction);
				if (direct != null) { return direct; }
				return faction.CapitalSystem.ResidentHouseList.Where(h => h != house).Select(h => h.LegalHead).Where(c => CanInherit(c, houseInEstate) && !invalidAsHeirs.Contains(c)).FirstOrDefault();
			}
			else if (houseType == HouseType.Archon)
			{
				var faction = house.GetFaction();
				// Among the league's other factions whose leaders are not excluded, the one
				// holding the most systems supplies the heir; for example, a faction with 5
				// systems beats one with 3.
				var fowner = faction.League.FactionList.Where(f => f != faction && !invalidAsHeirs.Contains(f.GetLegalLeader())).MaxObject(f => f.SystemList.Count());
				if (fowner != null) { return fowner.GetLegalLeader(); }
				return faction.CapitalSystem.ResidentHouseList.Where(h => h != house).Select(h => h.LegalHead).Where(c => CanInherit(c, houseInEstate) && !invalidAsHeirs.Contains(c)).FirstOrDefault();
			}
			// Any house type not handled above ends here.
			throw new Exception("Unhandled house type");
		}

		public Character IdentifyNaturalHeir(Character character, IList<Character> invalidAsHeirs = null)
		{
			var invalidAsHouse = (House)null;
			if (character.IsLegal()) { invalidAsHouse = character.House; }
			// Descendants come first, so the whole line of each child is searched before any
			// sibling is considered.
			var child = IdentifyDescendantHeir(character, invalidAsHouse, invalidAsHeirs);
			if (child == null) {
				using (var siblings = Personal.GetSiblings(character, false)) {
					using (var birthDateList = PooledList<WorldTime>.Get(siblings.Count)) {
						for (var i = 0; i < siblings.Count; i++) { birthDateList.Add(siblings[i].BirthDate); }
						// The sibling list is sorted in step with the birth dates, so siblings are
						// tried in birth-date order.
						Sorting.QuickSort<WorldTime, Character>(birthDateList, siblings);
						for (var i = 0; i < siblings.Count; i++) {
							if (CanInherit(siblings[i], invalidAsHouse))
							{
								// An eligible sibling who is excluded does not end the search;
								// their descendants are tried next.
								if (invalidAsHeirs == null || !invalidAsHeirs.Contains(siblings[i])) { child = siblings[i]; break; }
							}
							child = IdentifyDescendantHeir(siblings[i], invalidAsHouse, invalidAsHeirs); if (child != null) { break; } }}}}
			return child;
		}

		public IList<Character> AppendNaturalLineOfSuccession(House house, IList<Character> heirList)
		{
			// This builds the same order as IdentifyNaturalHeir, first the head's descendants and
			// then each sibling followed by that sibling's line, but it keeps every eligible
			// character. The house is passed to CanInherit whatever the head's legal status.
			AppendDescendantLineOfSuccession(house.LegalHead, house, heirList);
			using (var siblings = Personal.GetSiblings(house.LegalHead, false)) {
				using (var birthDateList = PooledList<WorldTime>.Get(siblings.Count)) {
					for (var i = 0; i < siblings.Count; i++) { birthDateList.Add(siblings[i].BirthDate); }
					Sorting.QuickSort<WorldTime, Character>(birthDateList, siblings);
					for (var i = 0; i < siblings.Count; i++)
					{
						// The Contains check stops a character from being added twice, whether
						// they are reached through more than one path or are already in a list the
						// caller passed in.
						if (CanInherit(siblings[i], house) && !heirList.Contains(siblings[i])) { heirList.Add(siblings[i]); }
						AppendDescendantLineOfSuccession(siblings[i], house, heirList);
					}}}
			return heirList;
		}

		public PooledList<Character> GetNaturalLineOfSuccession(House house)
		{
			// The cast works because the append returns the same list it was given, and the pooled
			// list then belongs to the caller.
			return AppendNaturalLineOfSuccession(house, PooledList<Character>.Get(128)) as PooledList<Character>;
		}

		private IList<Character> AppendDescendantLineOfSuccession(Character character, House house, IList<Character> heirList)
		{
			for (var i = 0; i < character.ChildList.Count; i++)
			{
				if (CanInherit(character.ChildList[i], house) && !heirList.Contains(character.ChildList[i])) { heirList.Add(character.ChildList[i]); }
				// The recursion runs on every child, so the lines of dead or ineligible children
				// are still walked, depth first in child-list order.
				AppendDescendantLineOfSuccession(character.ChildList[i], house, heirList);
			}
			return heirList;
		}

		private Character IdentifyDescendantHeir(Character character, House houseInEstate, IList<Character> invalidAsHeirs)
		{
			var child = (Character)null;
			var childList = character.ChildList;
			for (var i = 0; i < childList.Count; i++) {
				var c = childList[i];
				if (CanInherit(c, houseInEstate))
				{
					if (invalidAsHeirs == null || !invalidAsHeirs.Contains(c)) { child = c; break; }
				}
				// A child who cannot inherit passes the search on to their own children, so an
				// eligible grandchild through the first child is chosen before the second child is
				// even checked.
				child = IdentifyDescendantHeir(c, houseInEstate, invalidAsHeirs); if (child != null) { break; }}
			return child;
		}

		private bool CanInherit(Character character, House houseInEstate)
		{
			// Dead characters never inherit, and when there is no estate house or it is not Noble,
			// every living character passes.
			if (!character.IsAlive()) { return false; }
			// Only estates of Noble houses block heirs who belong to another house and do not
			// head it. Such a heir is rejected if within kin distance 3 of that house's head,
			// already its ruling heir, or a council member.
			if (houseInEstate != null && houseInEstate.GetHouseType() == HouseType.Noble && character.House != null && character.House != houseInEstate && character.House.LegalHead != character)
			{
				// Kin distance is measured from the candidate's own house head, not from the
				// deceased.
				if (KinshipDom.GetKinDistanceBetween(character.House.LegalHead, character) <= 3) { return false; }
				if (character.House.Get<RulingHouseInheritance>().Heir == character) { return false; }
				if (RolesDom.IsCouncilMember(character)) { return false; }
			}
			return true;
		}
		#endregion
		/////////////////
	}
}

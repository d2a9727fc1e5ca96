/*
 * Applies changes to the masked copies of the links between characters, houses, star systems,
 * factions and leagues. Each public change first reads the current masked value through
 * CoreDom.MaskedTraversal and does nothing when it already equals the target. Otherwise it removes
 * the entity from the old owner's masked list, sets the entity's own masked reference, and adds it
 * to the new owner's list. Faction, capital, league and master-faction changes raise
 * AtLeastOneProximityImpactingChange, which stays set until ClearMasking resets it.
 */
using System.Linq;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Core.Components;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using log4net;
using League = Telmetra.StarDynasties.Engine.Data.Entities.League;

namespace Telmetra.StarDynasties.Engine.Simulation.Core
{
	/// <summary>
	///  Should be attached only to masked engine version of subjective entity models.
	/// 
	///  Sets masked values for all edges NOT skipped in inner loop visitor
	/// </summary>
	internal class CoreEdgeChangesMasked : IResettableMask
	{
		/// <summary>
		/// Detailed debug logging in ChangeFactionOfStarSystem needs both this flag and the
		/// logger's debug level to be on.
		/// </summary>
		private static readonly bool IsDetailedLoggingEnabled = false;

		private static readonly ILog Log = LogManager.GetLogger(typeof (CoreEdgeChangesMasked));

		private readonly Game Game;
		private readonly CoreDom CoreDom;

		/// <summary>
		/// Raised by changes to a system's faction, a faction's capital or league, or a league's
		/// master faction; house changes leave it untouched.
		/// </summary>
		public bool AtLeastOneProximityImpactingChange { get; private set; }

		public CoreEdgeChangesMasked(Game game)
		{
			Game = game;
			CoreDom = Game.Domains.Get<CoreDom>();
		}

		public void ClearMasking()
		{
			AtLeastOneProximityImpactingChange = false;
		}

		/// <summary>
		/// Moves the character between the houses' masked member lists and points its masked house
		/// at the new one; any side lacking its core component is skipped.
		/// </summary>
		public void ChangeHouseOfCharacter(Character character, House house)
		{
			var currentHouse = CoreDom.MaskedTraversal.GetHouse(character);

			// With an unchanged house no list is touched, so repeating the call has no effect.
			if (currentHouse != house)
			{
				if (currentHouse != null)
				{
					var oldHouseCore = currentHouse.Get<HouseCore>();
					if (oldHouseCore != null)
					{
						oldHouseCore.MaskedLivingMemberList.Remove(character);
					}
				}

				var newHouseCore = house.Get<HouseCore>();
				if (newHouseCore != null)
				{
					newHouseCore.MaskedLivingMemberList.Add(character);
				}

				var characterCore = character.Get<CharacterCore>();
				if (characterCore != null)
				{
					characterCore.MaskedHouse.Set(house);
				}
			}
		}

		/// <summary>
		/// Moves a system to another faction, or to none when targetFaction is null. The empty-list
		/// test below must follow RemoveSystem so that it sees the list with this system already
		/// removed.
		/// </summary>
		internal void ChangeFactionOfStarSystem(StarSystem starSystem, Faction targetFaction)
				{
			if (IsDetailedLoggingEnabled && Log.IsDebugEnabled)
					{
				Log.Debug("Changing faction of " + starSystem + " to " + targetFaction);
					}

			var sourceFaction = CoreDom.MaskedTraversal.GetFaction(starSystem);

			if (sourceFaction != targetFaction)
					{
				if (sourceFaction != null)
				{
					RemoveSystem(sourceFaction, starSystem);
			}

				SetFaction(starSystem, targetFaction);

				if (targetFaction != null)
			{
					AddSystem(targetFaction, starSystem);
					}

				// Checks the masked system list, so a faction losing its last system here leaves
				// its league.
				if (sourceFaction != null && sourceFaction.Get<FactionCore>() != null && !sourceFaction.Get<FactionCore>().MaskedSytemList.Any())
			{
					ChangeLeagueOfFaction(sourceFaction, null);
					}

				AtLeastOneProximityImpactingChange = true;
				}
					}

		public void SetCapitalSystem(StarSystem starSystem)
					{
			var faction = CoreDom.MaskedTraversal.GetFaction(starSystem);
			var targetCapitalSystem = starSystem;

			// The faction is the system's own masked faction, so a system can become a capital
			// only of the faction it already belongs to in the masked view.
			if (CoreDom.MaskedTraversal.GetCapitalSystem(faction) != targetCapitalSystem)
					{
				var factionCore = faction.Get<FactionCore>();
				factionCore.MaskedCapitalSystem.Set(targetCapitalSystem);

				AtLeastOneProximityImpactingChange = true;
					}
				}

		/// <summary>
		/// Uses the same remove, set and add order as ChangeFactionOfStarSystem; a null
		/// targetLeague detaches the faction from any league.
		/// </summary>
		public void ChangeLeagueOfFaction(Faction faction, League targetLeague)
					{
			var sourceLeague = CoreDom.MaskedTraversal.GetLeague(faction);

			// Null faction possible during purge
			if (faction != null && sourceLeague != targetLeague)
			{
				if (sourceLeague != null)
				{
					RemoveFaction(sourceLeague, faction);
					}

				SetLeague(faction, targetLeague);

				if (targetLeague != null)
					{
					AddFaction(targetLeague, faction);
				}

				AtLeastOneProximityImpactingChange = true;
						}
					}

		/// <summary>
		/// The league is looked up in the masked view, so the faction becomes master of the league
		/// it currently belongs to there.
		/// </summary>
		internal void SetMasterFaction(Faction faction)
					{
			var league = CoreDom.MaskedTraversal.GetLeague(faction);
			SetMasterFaction(league, faction);
					}

		private void SetMasterFaction(League league, Faction faction)
					{
			var masterFaction = CoreDom.MaskedTraversal.GetMasterFaction(league);

			if (masterFaction != faction)
					{
				var leagueCore = league.Get<LeagueCore>();
				if (leagueCore != null)
				{
					leagueCore.MaskedMasterFaction.Set(faction);
				}

				AtLeastOneProximityImpactingChange = true;
					}
				}

		/// <summary>
		/// This and the helpers below each update one end of a link and do nothing when the entity
		/// lacks its core component.
		/// </summary>
		private void SetFaction(StarSystem starSystem, Faction targetFaction)
					{
			var starSystemCore = starSystem.Get<StarSystemCore>();
			if (starSystemCore != null)
			{
				starSystemCore.MaskedFaction.Set(targetFaction);
					}
				}

		private void AddSystem(Faction targetFaction, StarSystem starSystem)
					{
			var factionCore = targetFaction.Get<FactionCore>();
			if (factionCore != null)
			{
				factionCore.MaskedSytemList.Add(starSystem);
					}
					}

			 private void RemoveSystem(Faction sourceFaction, StarSystem starSystem)
					{
			var factionCore = sourceFaction.Get<FactionCore>();
			if (factionCore != null)
			{
				factionCore.MaskedSytemList.Remove(starSystem);
					}
					}

		private void SetLeague(Faction faction, League targetLeague)
					{
			var factionCore = faction.Get<FactionCore>();
			if (factionCore != null)
			{
				factionCore.MaskedLeague.Set(targetLeague);
					}
					}

		private void AddFaction(League targetLeague, Faction faction)
					{
			var leagueCore = targetLeague.Get<LeagueCore>();
			if (leagueCore != null)
			{
				leagueCore.MaskedFactionList.Add(faction);
					}
					}

		private void RemoveFaction(League sourceLeague, Faction faction)
					{
			var leagueCore = sourceLeague.Get<LeagueCore>();
			if (leagueCore != null)
			{
				leagueCore.MaskedFactionList.Remove(faction);
					}
				}
			}
		}

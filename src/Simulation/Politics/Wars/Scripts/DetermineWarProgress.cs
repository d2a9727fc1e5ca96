/*
 * Works out the political outcome once a star system has passed to the faction that took it from a
 * defending faction in war. Do first records the gain in any explicit war with the defender. It
 * then checks whether taking the defender's capital ends that war, and applies whichever
 * championed claim on the system succeeded: ruling, owning, leading, master, or resurrecting a
 * dead claimed faction. Last, if the defender's capital is still not its own, Do splits off the
 * defender's remaining systems, drops it from its league and ends its wars. Each outcome is told
 * as a story update opened and closed on Game.Events, with a child edge set just before each
 * nested action.
 */
using log4net;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.Claims;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Emotions;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Scripts
{
	/// <summary>
	/// Every handler reads starSystem.Faction as the conquering side, so the system's faction must
	/// already be the conqueror when Do is called.
	/// </summary>
	internal class DetermineWarProgress
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(DetermineWarProgress));

		private readonly Game Game;
		private readonly PoliticsDom PoliticsDom;
		private readonly CoreDom CoreDom;
		private readonly EmotionDom EmotionDom;
		private readonly Engine.OpinionSys.OpinionDom OpinionDom;
		private readonly SocialStatus.SocialStatusDom SocialStatusDom;
		private readonly DetermineSystemOwner DetermineSystemOwner;

		/// <summary>
		/// Domains are looked up once here, and every handler shares these references.
		/// </summary>
		public DetermineWarProgress(Game game)
		{
			Game = game;
			PoliticsDom = Game.Domains.Get<PoliticsDom>();
			CoreDom = Game.Domains.Get<CoreDom>();
			EmotionDom = Game.Domains.Get<EmotionDom>();
			OpinionDom = Game.Domains.Get<Engine.OpinionSys.OpinionDom>();
			SocialStatusDom = Game.Domains.Get<SocialStatus.SocialStatusDom>();
			DetermineSystemOwner = new DetermineSystemOwner(Game);
		}

		/// <summary>
		/// The claim handlers run in a fixed order, and several of them move the system or the
		/// defender into another faction or league. Each later step therefore reads the state left
		/// by the earlier ones, not the state at the time of the conquest.
		/// </summary>
		public void Do(StarSystem starSystem, Faction defendingFaction, Character defendingLeader)
		{
			var claimingFaction = starSystem.Faction;
			// GetExplicitWarWith can yield null, for example when the systems changed hands
			// without a declared war between these two factions; the null-conditional then skips
			// tracking the gain.
			var warWithDefender = claimingFaction.Get<FactionWars>().GetExplicitWarWith(defendingFaction);
			warWithDefender?.TrackGainedSystem(claimingFaction, starSystem);
			// The claim comes from the first explicit war whose championed claim relates to control
			// of this system; claim stays null when there is none.
			var war = claimingFaction.Get<FactionWars>().ExplicitWars.FirstOrDefault(w => w.ChampionedClaim != null && w.ChampionedClaim.RelatesToControlOf(starSystem));
			var claim = war?.ChampionedClaim;
			// The message is only built when debug logging is enabled and a war was found.
			if (Log.IsDebugEnabled && war != null) Log.Debug("Determining progress of war (" + war + ") with claim (" + claim + ")");

			// The presentation is copied up only when HandleWarEnd actually produced a war-ending
			// update.
			if (HandleWarEnd(starSystem, defendingFaction, defendingLeader))
				Game.Events.CopyPresentationFromLastChild();

			// Each handler tests the claim's type, the claimed system or faction, and capital
			// status itself, so handlers that don't match return without effect.
			if (claim != null)
			{
				HandleRulingClaim(war, claim, starSystem);
				HandleOwningClaim(war, claim, starSystem);
				HandleLeadingClaimOnConquerCapital(claim, starSystem, defendingFaction, defendingLeader);
				HandleMasterClaimOnConquerCapital(claim, starSystem, defendingFaction);
				HandleFactionClaimToDeadFaction(claim, starSystem, defendingFaction, defendingLeader, war);
			}

			//handle capital system lost
			if (starSystem == defendingFaction.CapitalSystem && defendingFaction.CapitalSystem.Faction != defendingFaction)
			{
				//split the non-capital systems away to a new faction
				if (defendingFaction.SystemList.Count() > 0)
				{
					// By now a claim handler may have handed the capital back to the defender, in
					// which case this block is skipped. Otherwise any systems the defender still
					// holds are splintered off, under a leaky child edge of the current story.
					Game.Events.SetNextChildEdge(StoryAbstraction.LeakyDependent);
					PoliticsDom.Faction.SplinterFaction(defendingFaction, starSystem, true, claimingFaction.GetCurrentLeader(),
						defendingLeader);
				}
				
				//defeated faction is removed from league, battle is ended
				PoliticsDom.Faction.RemoveFromLeagueIfRelevant(defendingFaction);
				// The defeated faction's remaining wars all end here, not just the one with the
				// claiming faction.
				defendingFaction.Get<FactionWars>().EndAllWars(true, War.EndCelebration.MajorIfMostGains);
			}
		}

		/// <summary>
		/// Only the capture of the defender's capital, during an explicit war between the two
		/// factions, ends that war. Returns true exactly when the conquest update was opened and
		/// closed here.
		/// </summary>
		bool HandleWarEnd(StarSystem starSystem, Faction defendingFaction, Character defendingLeader)
		{
			var claimingFaction = starSystem.Faction;
			var claimingLeader = claimingFaction.GetCurrentLeader();
			if (defendingFaction.CapitalSystem == starSystem)
			{
				var warBetweenFactions = claimingFaction.Get<FactionWars>().GetExplicitWarWith(defendingFaction);
				if (warBetweenFactions != null)
				{
					var un = Game.Events.OpenUpdate("Politics.Wars.SystemConquered.FactionConqueredUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
					un.SetLocation(starSystem);
					un.AddRelatedCharacter(claimingLeader, MinimumImportance.Medium, "Leader");
					un.AddRelatedCharacter(defendingLeader, MinimumImportance.Medium, "Loser");
					un.SetParameter("Faction", defendingFaction);
					// The Replace edge makes the events produced by ending the war attach to this
					// update rather than stand alone.
					Game.Events.SetNextChildEdge(StoryAbstraction.Replace);
					warBetweenFactions.End(claimingFaction, War.EndCelebration.Major);
					// Every leader of the claiming faction feels the victory, credited to the
					// current leader alone with weight 1; the defeated leader's defeat is credited
					// to himself.
					EmotionDom.AddEventEmotion(un, "WarVictoryEmotion", claimingFaction.LeaderList, ResponsibleParty.Solely(claimingLeader, 1f), 1.0f);
					EmotionDom.AddEventEmotion(un, "WarDefeatEmotion", defendingLeader, ResponsibleParty.Solely(defendingLeader, 1f), 1.0f);
					SocialStatusDom.AddEvent("War.DefeatStatusEvent", un, defendingLeader);
					SocialStatusDom.AddEvent("War.VictoryStatusEvent", un, claimingLeader);
					Game.Events.CloseUpdate(un);

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// A ruling claim succeeds only on the exact system it names. No ownership moves here: the
		/// fulfilled claim is detached from the war, and the ruler gets an emotion of half the
		/// claim's CrimeMitigationStrength.
		/// </summary>
		void HandleRulingClaim(War war, Claim claim, StarSystem starSystem)
		{
			if (claim is RulingClaim rulingClaim && rulingClaim.ClaimedSystem == starSystem)
			{
				var ruler = starSystem.Faction.GetCurrentLeader();
				var un = Game.Events.OpenUpdate("Politics.Wars.RulingClaimSuccessUpdate", StoryAbstraction.LeakyDependent,
					ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
				un.SetLocation(starSystem, "StarSystem");
				un.AddRelatedCharacter(ruler, MinimumImportance.High, "Leader");
				un.AddRelatedCharacter(rulingClaim.Claimant, MinimumImportance.Medium);
				war.DisassociateClaim();
				// All claim-success handlers use this same half-strength emotion.
				EmotionDom.AddEventEmotion(un, "Politics.Wars.AchievedClaimEmotion", ruler, null, claim.CrimeMitigationStrength / 2);
				Game.Events.CloseUpdate(un);
			}
		}

		/// <summary>
		/// An owning claim on this system succeeds once the system is taken, even if the conqueror
		/// is not the claiming faction.
		/// </summary>
		void HandleOwningClaim(War war, Claim claim, StarSystem starSystem)
		{
			if (claim is OwningClaim owningClaim && owningClaim.ClaimedSystem == starSystem)
			{
				var ruler = starSystem.Faction.GetCurrentLeader();
				var un = Game.Events.OpenUpdate("Politics.Wars.OwningClaimSuccessUpdate", StoryAbstraction.LeakyDependent,
					ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
				un.SetLocation(starSystem, "StarSystem");
				un.AddRelatedCharacter(ruler, MinimumImportance.High, "Leader");
				un.AddRelatedCharacter(owningClaim.ClaimingFaction.GetLegalLeader(), MinimumImportance.Medium);
				un.SetParameter("Faction", owningClaim.ClaimingFaction);
				war.DisassociateClaim();
				EmotionDom.AddEventEmotion(un, "Politics.Wars.AchievedClaimEmotion", ruler, null, claim.CrimeMitigationStrength / 2);
				// When an ally took the system on the claimant's behalf, the conqueror's leader
				// gifts the system to the claimant, nested under this update with a Replace edge.
				// Both happen before CloseUpdate, so the gift belongs to this story.
				if (starSystem.Faction != owningClaim.ClaimingFaction)
				{
					Game.Events.SetNextChildEdge(StoryAbstraction.Replace);
					PoliticsDom.GiveSystem.Do(starSystem, owningClaim.ClaimingFaction, ruler, GiveContext.Gift);
				}

				Game.Events.CloseUpdate(un);
			}
		}

		/// <summary>
		/// Only fires when the claim names the defender and the conquered system is the defender's
		/// capital. The branch depends on whether the claimant is the system's legal ruler or its
		/// legal leader; if neither, nothing happens.
		/// </summary>
		void HandleLeadingClaimOnConquerCapital(Claim claim, StarSystem starSystem, Faction defendingFaction, Character defendingLeader)
		{
			if (claim is LeadingClaim leadingClaim && leadingClaim.ClaimedFaction == defendingFaction
													&& defendingFaction.CapitalSystem == starSystem)
			{
				var controllingFaction = starSystem.Faction;
				if (leadingClaim.Claimant == starSystem.GetLegalRuler())
					HandleLeadingClaimOfSystemRuler(claim, starSystem, defendingFaction, controllingFaction);
				else if (leadingClaim.Claimant == starSystem.GetLegalLeader())
					HandleLeadingClaimOfLeader(claim, starSystem, defendingFaction, defendingLeader, leadingClaim, controllingFaction);
			}
		}

		/// <summary>
		/// Hands the captured capital back to the defending faction and rebalances borders between
		/// the two factions. Each of the system's rulers records a rank change from ruling house to
		/// leading house, credited to the conqueror's leader.
		/// </summary>
		void HandleLeadingClaimOfSystemRuler(Claim claim, StarSystem starSystem, Faction defendingFaction, Faction controllingFaction)
		{
			var newLeader = controllingFaction.GetCurrentLeader();
			// Read before ChangeFactionOfStarSystem, so this is the legal ruler while the system
			// still belongs to the controlling faction.
			var oldRuler = starSystem.GetLegalRuler();
			var un = Game.Events.OpenUpdate("Politics.Wars.LeadingClaimSuccessfulUpdate", StoryAbstraction.LeakyDependent,
				ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
			un.SetLocation(starSystem, "StarSystem");
			un.AddRelatedCharacter(newLeader, MinimumImportance.High, "Leader");
			un.AddRelatedCharacter(starSystem.GetLegalRuler(), MinimumImportance.Medium, "Ruler");
			un.SetParameter("Faction", defendingFaction);
			CoreDom.EdgeChanges.ChangeFactionOfStarSystem(starSystem, defendingFaction);
			PoliticsDom.BorderRebalancer.Do(controllingFaction, defendingFaction);
			PoliticsDom.MakeLeaderFavour.TriggerMoralActs(un, newLeader, starSystem.GetLegalRuler());
			foreach (var ruler in starSystem.RulerList)
			{
				EmotionDom.AddEmotion(new HeadRankChangedEmotion(Game, un, ruler, ResponsibleParty.Solely(newLeader, 1f), HouseType.Ruling,
					HouseType.Leading));
			}
			EmotionDom.AddEventEmotion(un, "Politics.Wars.AchievedClaimEmotion", newLeader, null, claim.CrimeMitigationStrength / 2);

			// lastDate is null when the controlling faction's leader never championed the claim;
			// the league change below is then skipped.
			var lastDate = claim.GetLastChampionedTimeByLeaderOf(controllingFaction);
			// The defender is pulled into the controller's league only if the controller is
			// sovereign and was already master of a shared league when the claim was last
			// championed. If the controller is not master now, a new league is created around it
			// first.
			if (controllingFaction.IsSovereign() && lastDate != null && defendingFaction.GetLeagueAtTime(lastDate) == controllingFaction.GetLeagueAtTime(lastDate)
				&& CoreDom.Traversal.WasMasterFaction(controllingFaction, lastDate))
			{
				if (!controllingFaction.IsMasterFaction())
					PoliticsDom.League.CreateNewLeague(controllingFaction);
				CoreDom.EdgeChanges.ChangeLeagueOfFaction(defendingFaction, controllingFaction.League);
				PoliticsDom.ChangeMasterSubject.ForgiveTrespasses(newLeader, oldRuler);
			}

			Game.Events.CloseUpdate(un);
		}

		/// <summary>
		/// The int casts compare strength levels. If the system's legal leader holds a leading
		/// claim on the system's faction at least as strong as this claim (equal strengths count),
		/// the defender becomes the controller's vassal. Otherwise the controller merges into the
		/// defender instead.
		/// </summary>
		void HandleLeadingClaimOfLeader(Claim claim, StarSystem starSystem, Faction defendingFaction, Character defendingLeader,
			LeadingClaim leadingClaim, Faction controllingFaction)
		{
			if ((int)starSystem.GetLegalLeader().Get<CharacterClaims>().GetLeadingClaimStrength(starSystem.Faction) >=
				(int)leadingClaim.Strength)
			{
				var un = Game.Events.OpenUpdate("Politics.Wars.MasterClaimSuccessfulUpdate", StoryAbstraction.LeakyDependent, ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
				un.SetLocation(starSystem);
				un.AddRelatedCharacter(controllingFaction.GetCurrentLeader(), MinimumImportance.High, "Leader");
				un.AddRelatedCharacter(defendingLeader);
				un.SetParameter("Faction", defendingFaction);
				un.SetParameter("TargetFaction", controllingFaction);
				EmotionDom.AddEventEmotion(un, "Politics.Wars.AchievedClaimEmotion", controllingFaction.GetCurrentLeader(), null, claim.CrimeMitigationStrength / 2);

				CoreDom.EdgeChanges.ChangeFactionOfStarSystem(starSystem, defendingFaction);
				PoliticsDom.BorderRebalancer.Do(controllingFaction, defendingFaction);
				
				// The defender's old league is disbanded if it would be left with one vassal or
				// none. The controller gets a league of its own if it lacks one or is not its
				// master, so that the defender has a league to join.
				PoliticsDom.League.DisbandLeagueIfOneOrNoVassal(defendingFaction.League);
				if (controllingFaction.League == null || !controllingFaction.IsMasterFaction())
					PoliticsDom.League.CreateNewLeague(controllingFaction);
				CoreDom.EdgeChanges.ChangeLeagueOfFaction(defendingFaction, controllingFaction.League);
				Game.Events.CloseUpdate(un);
			}
			else
			{
				var un = Game.Events.OpenUpdate("Politics.Wars.MergeIntoConqueredUpdate", StoryAbstraction.LeakyDependent, ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
				un.SetLocation(starSystem);
				un.AddRelatedCharacter(starSystem.GetCurrentLeader(), MinimumImportance.High, "Leader");
				un.AddRelatedCharacter(defendingLeader);
				un.SetParameter("Faction", defendingFaction);

				//Controlling faction swears allegiance to defending faction
				CoreDom.EdgeChanges.ChangeFactionOfStarSystem(controllingFaction.CapitalSystem, defendingFaction);
				// The capital is reassigned after the controller's capital has moved into the
				// defending faction, and before the merge folds the controlling faction in.
				CoreDom.EdgeChanges.SetCapitalSystem(controllingFaction.CapitalSystem);
				PoliticsDom.Faction.Merge(defendingFaction, controllingFaction, true);
				EmotionDom.AddEventEmotion(un, "Politics.Wars.AchievedClaimEmotion", starSystem.GetCurrentLeader(), null, claim.CrimeMitigationStrength / 2);
				Game.Events.CloseUpdate(un);
			}
		}

		/// <summary>
		/// A master claim on the defender succeeds when its capital falls. The capital is returned
		/// to the defender, which then becomes a vassal, either of the conqueror or of the faction
		/// that holds the claim.
		/// </summary>
		void HandleMasterClaimOnConquerCapital(Claim claim, StarSystem starSystem, Faction defendingFaction)
		{
			if (claim is MasterClaim masterClaim && masterClaim.ClaimedFaction == defendingFaction
												&& defendingFaction.CapitalSystem == starSystem)
			{
				var claimingFaction = starSystem.Faction;
				var claimingLeader = claimingFaction.GetCurrentLeader();
				var un = Game.Events.OpenUpdate("Politics.Wars.MasterClaimSuccessfulUpdate", StoryAbstraction.LeakyDependent, ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
				un.SetLocation(starSystem);
				un.AddRelatedCharacter(claimingLeader, MinimumImportance.High, "Leader");
				un.AddRelatedCharacter(masterClaim.ClaimedFaction.GetCurrentLeader(), MinimumImportance.High);
				un.AddRelatedCharacter(masterClaim.ClaimingFaction.GetCurrentLeader(), MinimumImportance.High);
				un.SetParameter("Faction", masterClaim.ClaimedFaction);
				un.SetParameter("TargetFaction", masterClaim.ClaimingFaction);
				EmotionDom.AddEventEmotion(un, "Politics.Wars.AchievedClaimEmotion", claimingLeader, null, claim.CrimeMitigationStrength / 2);

				CoreDom.EdgeChanges.ChangeFactionOfStarSystem(starSystem, defendingFaction);
				PoliticsDom.BorderRebalancer.Do(claimingFaction, defendingFaction);
				// When the conqueror fought for another claimant, it first grants that claimant
				// independence if the claimant sits in the conqueror's league under the conqueror
				// as master. It then gifts the defender to the claimant as a vassal, and the gift
				// replaces this update's content.
				if (masterClaim.ClaimingFaction != claimingFaction)
				{
					if (claimingFaction.League == masterClaim.ClaimingFaction.League && claimingFaction.IsMasterFaction())
					{
						Game.Events.SetNextChildEdge(StoryAbstraction.LeakyDependent);
						PoliticsDom.GrantIndependence.Do(claimingFaction, masterClaim.ClaimingFaction);
					}
					Game.Events.SetNextChildEdge(StoryAbstraction.Replace);
					PoliticsDom.GiveVassal.Do(claimingFaction, masterClaim.ClaimedFaction, masterClaim.ClaimingFaction, claimingLeader, GiveContext.Gift);
				}
				else
				{
					// Same league hand-off as in HandleLeadingClaimOfLeader: clear out the
					// defender's nearly empty league, make sure the conqueror heads a league, then
					// move the defender into it.
					PoliticsDom.League.DisbandLeagueIfOneOrNoVassal(defendingFaction.League);
					if (claimingFaction.League == null || !claimingFaction.IsMasterFaction())
						PoliticsDom.League.CreateNewLeague(claimingFaction);
					CoreDom.EdgeChanges.ChangeLeagueOfFaction(defendingFaction, claimingFaction.League);
				}
				Game.Events.CloseUpdate(un);
			}
		}

		/// <summary>
		/// Applies when the claim targets a faction that is no longer alive and still holds an
		/// owning claim of nonzero strength on this system. That faction is revived around the
		/// system's current leader. When the system was the defender's capital, the defender is
		/// passed in as well.
		/// </summary>
		void HandleFactionClaimToDeadFaction(Claim claim, StarSystem starSystem, Faction defendingFaction, Character defendingLeader, War war)
		{
			if (claim is IClaimOnFaction factionClaim && !factionClaim.ClaimedFaction.IsAlive() &&
				(int)factionClaim.ClaimedFaction.Get<FactionClaims>().GetOwningClaimStrength(starSystem) > 0)
			{
				var controllingFaction = starSystem.Faction;
				Game.Events.SetNextChildEdge(StoryAbstraction.LeakyDependent);
				if (defendingFaction.CapitalSystem == starSystem)
					PoliticsDom.ResurrectDeadFaction.ResurrectFaction(starSystem.GetCurrentLeader(), starSystem, factionClaim.ClaimedFaction, defendingFaction);
				else
					PoliticsDom.ResurrectDeadFaction.ResurrectFaction(starSystem.GetCurrentLeader(), starSystem, factionClaim.ClaimedFaction); 
				// The success update is shown after the resurrection, so it describes the state
				// the resurrection left behind.
				ShowClaimSuccessUpdateForResurrection(claim, starSystem, defendingFaction, defendingLeader, controllingFaction, war);
			}
		}

		/// <summary>
		/// The two type checks are separate ifs, so a claim matching both types would produce both
		/// updates.
		/// </summary>
		void ShowClaimSuccessUpdateForResurrection(Claim claim, StarSystem starSystem, Faction defendingFaction, Character defendingLeader, Faction controllingFaction, War war)
		{
			if (claim is LeadingClaim leadingClaim)
			{
				var controllingLeader = controllingFaction.GetCurrentLeader();
				// This test uses the current ruler, not the legal ruler, and only this branch
				// detaches the claim from the war.
				if (leadingClaim.Claimant == starSystem.GetCurrentRuler())
				{
					var un = Game.Events.OpenUpdate("Politics.Wars.LeadingClaimSuccessfulUpdate", StoryAbstraction.LeakyDependent,
						ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
					un.SetLocation(starSystem, "StarSystem");
					un.AddRelatedCharacter(controllingLeader, MinimumImportance.High, "Leader");
					un.AddRelatedCharacter(starSystem.GetLegalRuler(), MinimumImportance.Medium, "Ruler");
					un.SetParameter("Faction", starSystem.Faction);
					war.DisassociateClaim();
					EmotionDom.AddEventEmotion(un, "Politics.Wars.AchievedClaimEmotion", controllingLeader, null, claim.CrimeMitigationStrength / 2);
					Game.Events.CloseUpdate(un);
				}
				else
				{
					var un = Game.Events.OpenUpdate("Politics.Wars.MasterClaimSuccessfulUpdate", StoryAbstraction.LeakyDependent, ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
					un.SetLocation(starSystem);
					un.AddRelatedCharacter(controllingLeader, MinimumImportance.High, "Leader");
					un.AddRelatedCharacter(defendingLeader);
					un.AddRelatedCharacter(defendingFaction.GetCurrentLeader());
					un.SetParameter("Faction", defendingFaction);
					un.SetParameter("TargetFaction", controllingFaction);
					EmotionDom.AddEventEmotion(un, "Politics.Wars.AchievedClaimEmotion", controllingLeader, null, claim.CrimeMitigationStrength / 2);
					Game.Events.CloseUpdate(un);
				}
			}

			// Reports a master claim with the same update key as
			// HandleMasterClaimOnConquerCapital, without changing any faction or league.
			if (claim is MasterClaim masterClaim)
			{
				var un = Game.Events.OpenUpdate("Politics.Wars.MasterClaimSuccessfulUpdate", StoryAbstraction.LeakyDependent, ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
				un.SetLocation(starSystem);
				un.AddRelatedCharacter(controllingFaction.GetCurrentLeader(), MinimumImportance.High, "Leader");
				un.AddRelatedCharacter(masterClaim.ClaimedFaction.GetCurrentLeader(), MinimumImportance.High);
				un.AddRelatedCharacter(masterClaim.ClaimingFaction.GetCurrentLeader(), MinimumImportance.High);
				un.SetParameter("Faction", masterClaim.ClaimedFaction);
				un.SetParameter("TargetFaction", masterClaim.ClaimingFaction);
				EmotionDom.AddEventEmotion(un, "Politics.Wars.AchievedClaimEmotion", controllingFaction.GetCurrentLeader(), null, claim.CrimeMitigationStrength / 2);
				Game.Events.CloseUpdate(un);
			}
		}
	}
}

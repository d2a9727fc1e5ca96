/*
 * Turns the claims feature set on and off as one tutorial stage. InitializeExt caches the claims
 * domain, declares that the war and morality tutorials are prerequisites, and queues two advisor
 * updates for the Administration role. EnableFeatures then plugs claims player actions,
 * suggestions, entity sub-panels and AI decision nodes into the game, and DisableFeatures takes
 * them out again. The ClaimsDom field is set in InitializeExt and read by both of the other
 * methods, so InitializeExt must run before either. Anything added in EnableFeatures needs a
 * matching removal in DisableFeatures, or it will stay active after the stage is disabled.
 */
using System.Reflection;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.AI.Common;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Claims.AI;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Panels;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Suggestions;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims
{
	[After(typeof(RebellionTutorial))]
	[Obfuscation(Exclude = true, ApplyToMembers = false)]
	class ClaimsTutorial
		:	Tutorial
	{
		#region Fields

		/// <summary>
		/// Cached by InitializeExt so that enabling and disabling reuse the same domain instance
		/// instead of looking it up each time.
		/// </summary>
		ClaimsDom ClaimsDom;

		#endregion //Fields

		#region Methods

		protected override void InitializeExt()
		{
			ClaimsDom = Game.Domains.Get<ClaimsDom>();

			// Dependencies are declared by type, so this stage is tied to whichever war and
			// morality tutorial instances the framework holds.
			AddDependency<WarTutorial>();
			AddDependency<MoralityTutorial>();

			// Both updates go to the Standard advisor for the Administration role, in the order
			// they are added here.
			AddUpdate("Claims.TutorialUpdate1", AdvisorType.Standard, HouseRole.Administration);
			AddUpdate("Claims.TutorialUpdate2", AdvisorType.Standard, HouseRole.Administration);
		}

		protected override void EnableFeatures()
		{
			// These three factories supply the player's demand, champion and accept-war-demand
			// actions on claims.
			ClaimsDom.AddPlayerActionFactory(new DemandPlayerActionFactory(Game));
			ClaimsDom.AddPlayerActionFactory(new ChampionPlayerActionFactory(Game));
			ClaimsDom.AddPlayerActionFactory(new AcceptWarDemandPlayerActionFactory(Game));

			// Registering the claims domain with the suggestion generator lets it offer claims
			// suggestions while the stage is enabled.
			Game.Domains.Get<SuggestionGenerator>().Add(ClaimsDom);

			// The predicate shows the claimants panel only for colonized star systems; uncolonized
			// systems get no button.
			Game.UIManager.AddEntitySubPanelFactory(typeof(SystemClaimsPanel), "Claimants", e => (e is StarSystem) && ((StarSystem)e).IsColonized, "stateclaimant", "Panel.SystemClaims.Button.Tooltip");
			Game.UIManager.AddEntitySubPanelFactory(typeof(CharacterClaimsPanel), "Claims", e => e is Character, "stateclaimant", "Panel.CharacterClaims.Button.Tooltip");
			// Faction claims are shown for a Faction itself or for a House only when IsLeading()
			// is true, so non-leading houses get no panel.
			Game.UIManager.AddEntitySubPanelFactory(typeof(ClaimsOnFactionPanel), "Claims", e => e is Faction || (e is House && (e as House).IsLeading()), "stateclaimant", "Panel.FactionAggregateClaims.Button.Tooltip");

			// Demand consideration goes into five AI trees, with the leader and ruler nodes nested
			// under their aggression branches rather than at the root.
			Game.AI.LeaderAI.Get<LeaderAggression>().AddChildNode(new ConsiderDemandingAllClaims(Game));
			Game.AI.RulerAI.Get<RulerAggression>().AddChildNode(new ConsiderDemandingAllClaims(Game));
			Game.AI.NobleAI.AddChildNode(new ConsiderDemandingAllClaims(Game));
			Game.AI.RulingMemberAI.AddChildNode(new ConsiderDemandingAllClaims(Game));
			Game.AI.MemberAI.AddChildNode(new ConsiderDemandingAllClaims(Game));

			// Championing is added only to the leader, ruler and noble AIs, a subset of the trees
			// that get the demand node.
			Game.AI.LeaderAI.Get<LeaderAggression>().AddChildNode(new ConsiderChampioningAllClaims(Game));
			Game.AI.RulerAI.Get<RulerAggression>().AddChildNode(new ConsiderChampioningAllClaims(Game));
			Game.AI.NobleAI.AddChildNode(new ConsiderChampioningAllClaims(Game));
		}

		protected override void DisableFeatures()
		{
			// Removal goes by type, so it does not depend on keeping the instances created in
			// EnableFeatures.
			ClaimsDom.RemovePlayerActionFactory<DemandPlayerActionFactory>();
			ClaimsDom.RemovePlayerActionFactory<ChampionPlayerActionFactory>();
			ClaimsDom.RemovePlayerActionFactory<AcceptWarDemandPlayerActionFactory>();

			Game.Domains.Get<SuggestionGenerator>().Remove(ClaimsDom);

			Game.UIManager.RemoveSubPanelFactory<SystemClaimsPanel>();
			Game.UIManager.RemoveSubPanelFactory<CharacterClaimsPanel>();
			Game.UIManager.RemoveSubPanelFactory<FactionClaimsPanel>();
			Game.UIManager.RemoveSubPanelFactory<ClaimsOnFactionPanel>();

			// Each removal targets the same tree and branch its node was added to in
			// EnableFeatures.
			Game.AI.LeaderAI.Get<LeaderAggression>().Remove<ConsiderDemandingAllClaims>();
			Game.AI.RulerAI.Get<RulerAggression>().Remove<ConsiderDemandingAllClaims>();
			Game.AI.NobleAI.Remove<ConsiderDemandingAllClaims>();
			Game.AI.RulingMemberAI.Remove<ConsiderDemandingAllClaims>();
			Game.AI.MemberAI.Remove<ConsiderDemandingAllClaims>();

			Game.AI.LeaderAI.Get<LeaderAggression>().Remove<ConsiderChampioningAllClaims>();
			Game.AI.RulerAI.Get<RulerAggression>().Remove<ConsiderChampioningAllClaims>();
			Game.AI.NobleAI.Remove<ConsiderChampioningAllClaims>();
		}

		#endregion //Methods
	} // class ClaimsTutorial
} // namespace Telmetra.StarDynasties.Engine.Simulation.Claims

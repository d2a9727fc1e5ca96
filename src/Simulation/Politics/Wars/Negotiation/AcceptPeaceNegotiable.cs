/*
 * Lets a negotiation include an agreement to end the war between the actor's faction and the
 * target's faction, by handing the war to WarDom.OfferPeace.AcceptPeace once the deal is accepted.
 * Get takes an instance from a pool and initializes it. Initialize caches the war, combat and
 * politics domains, and OnRelease clears them so a pooled instance keeps no domain references. The
 * utility side adds factors for home safety, territory, expansion and the defender's grievance,
 * plus a local term that discourages the attacking side early in a war. Accepted,
 * AppendAcceptFactors and GetLocalUtilityValue all use the result of GetExplicitWarWith directly,
 * so an explicit war between the two factions must exist.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Combat;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Negotiation.Negotiables;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Actions;
using Telmetra.StarDynasties.Engine.Actions;
using log4net;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Negotiation
{
	class AcceptPeaceNegotiable : Simulation.Negotiation.Negotiable, IEndsWarNegotiable
	{
		static ILog Log = LogManager.GetLogger(typeof(AcceptPeaceNegotiable));
		/// <summary>
		/// Hides an inherited WarDom member. The methods here read this field, which is set in
		/// Initialize.
		/// </summary>
		new WarDom WarDom;
		CombatDom CombatDom;
		PoliticsDom PoliticsDom;

		public static AcceptPeaceNegotiable Get(Game game, Character actor, Character targetCharacter, NegotiableType negType)
		{
			// Reuses a pooled instance, creating one through the lambda if needed; 128 is passed
			// as the pool size. InitializeNegotiable must run on every reuse because the pooled
			// object keeps no identity of its own.
			var instance = Get<AcceptPeaceNegotiable>(()=> new AcceptPeaceNegotiable(), 128);
			instance.InitializeNegotiable(game, "Politics.Wars.AcceptPeaceNegotiable", actor, targetCharacter, negType);
			return instance;
		}

		protected AcceptPeaceNegotiable() : base()
		{
			// A peace deal costs the player the same as a direct peace offer.
			this.PlayerActionCost = OfferPeaceAction.FixedCost;
		}

		public override void Initialize(Game game)
		{
			base.Initialize (game);
			WarDom = Game.Domains.Get<WarDom>();
			CombatDom = Game.Domains.Get<CombatDom>();
			PoliticsDom = Game.Domains.Get<PoliticsDom>();

		}
		protected override void OnRelease()
		{
			base.OnRelease();
			WarDom = null;
			CombatDom = null;
			PoliticsDom = null;
		}

		public override string[] GetActionHierarchy()
		{
			// The second level always names the other party's faction: the target's faction when
			// the player is the actor, otherwise the actor's faction.
			if (this.Actor == this.Game.PlayerCharacter)
			{
				return new string[] { "Military and War", this.TargetCharacter.GetFaction().GetName(true) };
			}
			else
			{
				return new string[] { "Military and War", this.Actor.GetFaction().GetName(true) };
			}
		}

		public override bool IsCompatibleExt(Simulation.Negotiation.Negotiable other)
		{
			// A deal can hold only one peace acceptance, and it cannot be combined with vassalage,
			// surrender or a change of faction allegiance.
			return !(other is AcceptPeaceNegotiable) &&
				!(other is Politics.Negotiation.Negotiables.VassalageNegotiable) &&
				!(other is Politics.Negotiation.Negotiables.SurrenderFactionNegotiable) &&
				!(other is Politics.Negotiation.Negotiables.ChangeFactionAllegianceNegotiable);
		}

		public override void Accepted(GiveContext context)
		{
			Faction actor = this.Actor.GetFaction();
			War war = actor.Get<Simulation.Politics.Wars.Components.FactionWars>().GetExplicitWarWith(this.TargetCharacter.GetFaction());
			// The actor's faction is passed as the offering side, so AcceptPeace treats the
			// opposing faction's current leader as the one who accepts.
			WarDom.OfferPeace.AcceptPeace(war, actor);
			return;
		}

		public override void AppendAcceptFactors(IList<IUtilityFactor> factorList, Character character)
		{
			Faction actor = this.Actor.GetFaction();
			Faction target = this.TargetCharacter.GetFaction();
			WarDom.EndWarMasked(actor, target);
			CombatDom.SafetyOfHomeSystemUtilityFactor.AddTo(factorList, 1f);
			PoliticsDom.DomainTerritoryUtility.AddTo(factorList, true, 1f);
			PoliticsDom.ExpansionOpportunityUtility.AddTo(factorList, 1f);
			factorList.Add(this);

			War war = actor.Get<Simulation.Politics.Wars.Components.FactionWars>().GetExplicitWarWith(target);
			// The grieved character is the defending side's character. If the target's faction
			// attacked, that is the actor; otherwise it is the target. Only that character gets
			// the grievance factor.
			Character grievedFor = war.AttackingFaction == target ? this.Actor : this.TargetCharacter;
			if (character == grievedFor)
			{
				MoralityDom.GrievancesUtilityFactor.AddTo(factorList, war.DefenderGrievance);
			}
		}

		protected override void AppendLocalUtilityName(Character character, LazyText text, TextContext context)
		{
			text.Append("Let's let this war run its course");
		}

		protected override float GetLocalUtilityValue(Character character)
		{
			Faction actor = this.Actor.GetFaction();
			Faction target = this.TargetCharacter.GetFaction();
			War war = actor.Get<Simulation.Politics.Wars.Components.FactionWars>().GetExplicitWarWith(target);
			// This holds only for the attacking faction's own character in the deal. Every other
			// evaluator gets 0.
			if ((war.AttackingFaction == actor && character == this.Actor) ||
				(war.AttackingFaction == target && character == this.TargetCharacter))
			{
				// Ticks since the war started are mapped from 0–4 onto -500–0. At 0 ticks the
				// result is -500, at 2 ticks it is -250, and from 4 ticks on it is 0.
				return ((float)(this.Game.Galaxy.CurrentTime.Tick - war.StartedTick)).LinearMapClamp(0f, 4f, -500f, 0f);
			}
			else
			{
				return 0f;
			}
		}
	}
}

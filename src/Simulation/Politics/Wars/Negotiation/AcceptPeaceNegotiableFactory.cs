/*
 * Offers the accept-peace negotiable. The factory is locked behind the war tutorial step and
 * generates offers but no asks.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Emotions;
using Telmetra.StarDynasties.Engine.Simulation.SocialStatus;
using RevisedTutorial = Telmetra.StarDynasties.Engine.RevisedTutorial;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Negotiation
{
	class AcceptPeaceNegotiableFactory : NegotiableFactory
	{
		/// <summary>
		/// Hides an inherited WarDom member and is set once in the constructor.
		/// </summary>
		new WarDom WarDom;

		public AcceptPeaceNegotiableFactory(Game game)
			: base(game)
		{
			WarDom = Game.Domains.Get<WarDom>();

			this.TutorialLock = RevisedTutorial.TutorialLock.WarAndAttackSystem;
			this.GeneratesAsks = false;
			this.GeneratesOffers = true;
		}

		public override void AppendNegotiables(Character actor, Character targetCharacter, NegotiableType negType, IList<Simulation.Negotiation.Negotiable> actList)
		{
			// A negotiable is added only when the target is a current leader and
			// OfferPeace.CanOfferPeace returns Valid for the actor against the target's faction.
			// Otherwise nothing is added.
			if (targetCharacter.IsCurrent() && targetCharacter.IsLeader() && WarDom.OfferPeace.CanOfferPeace(actor, targetCharacter.GetFaction()))
			{
				actList.Add(AcceptPeaceNegotiable.Get(Game, actor, targetCharacter, negType));
			}
			return;
		}
	}
}

/*
 * The player action of offering peace to a faction, priced at the shared Cost.AP_Medium. Whether
 * the offer is valid is decided by the war domain's peace-offer handler, which also carries the
 * offer out.
 */
using System.Collections.Generic;

using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;

using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Actions
{
	internal class OfferPeaceAction : CharacterActionOnTargetFaction
	{
		public static readonly Cost FixedCost = Cost.AP_Medium;

		public OfferPeaceAction( Game game, Character actor, Faction targetFaction )
			: base( game, actor, targetFaction )
		{
		}

		public override string Name => "War.OfferPeaceAction";

		public override Cost Cost => FixedCost;

		public override string[] GetHierarchy() => new string[] { "War", "War with " + TargetFaction.GetName(false) };

		public override VisibleValidity GetValidityExt( LazyText invalidReason )
		{
			return Game.Domains.Get<WarDom>().OfferPeace.CanOfferPeace( Actor, TargetFaction, invalidReason );
		}

		public override IEnumerable<SuggestedInfo> GetSuggestedInfo()
		{
			var l = new List<SuggestedInfo>();
			l.Add( new SuggestedInfo( TargetFaction, typeof( WarsPanel ) ) );
			return l;
		}

		public override void Do()
		{
			var f = Actor.GetFaction();
			// The offer is made on the explicit war between the actor's faction and the target. It
			// is found through the actor faction's wars component, and the actor's faction is
			// passed as the offering side.
			var w = f.Get<FactionWars>().GetExplicitWarWith( TargetFaction );
			Game.Domains.Get<WarDom>().OfferPeace.Do( w, f );
		}
	}
}

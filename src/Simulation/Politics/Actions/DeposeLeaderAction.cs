/*
 * Lets a character depose the leader of a target faction. Unlike the demand actions, its cost is
 * not fixed but is read from the politics domain's DeposeLeader component on every access. The
 * constructor places the action under the tutorial lock it shares with rebellion and independence.
 * Validity, the moral cost aimed at the faction's legal leader, and the effect all come from that
 * same component.
 */
using System.Collections.Generic;
using log4net;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Panels;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Actions
{
    internal class DeposeLeaderAction : CharacterActionOnTargetFaction
    {
        public DeposeLeaderAction(Game game, Character actor, Faction targetFaction) :
            base(game, actor, targetFaction)
        {
            // Set in the constructor, so every instance is gated by the tutorial the same way
            // whichever factory builds it.
            TutorialLock = TutorialLock.DeposeRebellionAndIndependence;
        }

        public override string Name => "Politics.DeposeLeaderAction";

        /// <summary>
        /// Read through on each access, so a change to the domain's cost shows at once without
        /// rebuilding the action.
        /// </summary>
        public override Cost Cost => Game.Domains.Get<PoliticsDom>().DeposeLeader.Cost;
        public override string HelpTopic => "deposevassal";

        public override string[] GetHierarchy()
        {
            return new[] {"Politics - Internal", TargetFaction.GetName(true)};
        }

        /// <summary>
        /// Any non-null context places the action in the Subject category; only a null context
        /// falls back to the base category.
        /// </summary>
        public override string GetCategory(Entity context)
        {
            if (context != null)
                return "Subject";
            return base.GetCategory(context);
        }

        public override VisibleValidity GetValidityExt(LazyText invalidReason)
        {
            return Game.Domains.Get<PoliticsDom>().DeposeLeader.CanDeposeLeader(Actor, TargetFaction, invalidReason);
        }

        public override IEnumerable<SuggestedInfo> GetSuggestedInfo()
        {
            var list = new List<SuggestedInfo>();
            // Shows the legal leader, not the current leader, with the justice panel.
            list.Add(new SuggestedInfo(TargetFaction.GetLegalLeader(), typeof(JusticePanel)));
            list.Add(new SuggestedInfo(TargetFaction, typeof(FactionClaimsPanel)));
            return list;
        }

        public override IEnumerable<MoralAct> GetMoralActs()
        {
            // The crime is weighed against the faction's legal leader, the same character the
            // justice panel shows.
            return Game.Domains.Get<PoliticsDom>().DeposeLeader.DeposedLeaderCrime.GetMoralActs(Actor, 
                 TargetFaction.GetLegalLeader(), null, true, false);
        }

        public override void Do()
        {
            Game.Domains.Get<PoliticsDom>().DeposeLeader.Do(TargetFaction, true);
        }
    }
}

/*
 * Represents a character's request, at a medium action-point cost, that a target faction change
 * its allegiance. Validity, moral consequences and the final effect are each looked up from the
 * politics domain's ChangeFactionAllegiance component at call time. The action therefore holds no
 * state beyond the game, actor and target given to its constructor. The text parameters gain a
 * pressed-claim suffix only when the actor's faction holds a matching master claim over the
 * target.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Panels;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Core.Panels;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Actions
{
    internal class ChangeFactionAllegianceRequestAction : CharacterActionOnTargetFaction
    {
        /// <summary>
        /// Static so callers can read the price without building an action; the Cost property just
        /// returns it.
        /// </summary>
        public static readonly Cost FixedCost = Cost.AP_Medium;

        public ChangeFactionAllegianceRequestAction(Game game, Character actor, Faction targetFaction) : base(game,
            actor, targetFaction)
        {
        }

        public override string Name => "Politics.ChangeFactionAllegianceRequestAction";

        public override Cost Cost => FixedCost;

        public override string[] GetHierarchy()
        {
            // Unlike the demand actions, the menu path carries no target name, so all allegiance
            // requests sit under one entry.
            return new[] {"Politics", "External"};
        }

        public override VisibleValidity GetValidityExt(LazyText invalidReason)
        {
            return
                Game.Domains.Get<PoliticsDom>()
                    .ChangeFactionAllegiance.CanRequestChangeAllegiance(Actor, TargetFaction, invalidReason);
        }

        public override IEnumerable<SuggestedInfo> GetSuggestedInfo()
        {
            var list = new List<SuggestedInfo>();
            list.Add(new SuggestedInfo(TargetFaction, typeof (FactionClaimsPanel)));
            // The second entry points at the target's league rather than the target itself,
            // opening the vassal list there.
            list.Add(new SuggestedInfo(TargetFaction.GetLeague(), typeof (VassalFactionsPanel)));
            return list;
        }

        public override IEnumerable<MoralAct> GetMoralActs()
        {
            return
                Game.Domains.Get<PoliticsDom>()
                    .ChangeFactionAllegiance.ChangedAllegianceAcceptedCrime.GetMoralActs(Actor,
                        TargetFaction.GetCurrentArchon(), TargetFaction, false);
        }

        protected override Dictionary<string, object> GetTextParameterDictionary()
        {
            var parameters = base.GetTextParameterDictionary();
            // When the actor's faction holds no master claim over the target, the PressedClaims
            // key is left out of the parameters entirely.
            var claim = Actor.GetFaction().Get<FactionClaims>().GetMasterAsMasterClaim(TargetFaction);
            if (claim != null)
                parameters["PressedClaims"] = new ClaimSuffix(claim);
            return parameters;
        }

        public override void Do()
        {
            // The target faction comes first and the actor's faction second, the reverse of the
            // demand actions' argument order.
            Game.Domains.Get<PoliticsDom>().ChangeFactionAllegiance.ChangeAllegianceRequest(
                TargetFaction, Actor.GetFaction());
        }
    }
}

/*
 * Exposes asking another character to join a house as an action on a target character. Both the
 * validity check and the execution are handed to the AskToJoin part of HouseMembershipDom, so the
 * action itself holds only its cost, menu grouping and a single suggested-info entry for the
 * target.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.HouseMembership.AskToJoin
{
    internal class AskToJoinAction : CharacterActionOnTargetCharacter
    {
        public AskToJoinAction(Game game, Character actor, Character targetCharacter) : base(game, actor, targetCharacter)
        {
        }

        public override string Name => "HouseMembership.AskToJoinAction";

        public override Cost Cost => Cost.AP_Small;

        public override string[] GetHierarchy()
        {
            return new[] { "House Management" };
        }

        /// <summary>
        /// Returns the domain's verdict unchanged and passes invalidReason straight through to it.
        /// </summary>
        public override VisibleValidity GetValidityExt(LazyText invalidReason)
        {
            return Game.Domains.Get<HouseMembershipDom>().AskToJoin.CanAskToJoinHouse(Actor, TargetCharacter, invalidReason);
        }

        public override IEnumerable<SuggestedInfo> GetSuggestedInfo()
        {
            var shown = new List<SuggestedInfo>();
            shown.Add(new SuggestedInfo(TargetCharacter));
            return shown;
        }

        public override void Do()
        {
            Game.Domains.Get<HouseMembershipDom>().AskToJoin.Ask(Actor, TargetCharacter);
        }
    }
}

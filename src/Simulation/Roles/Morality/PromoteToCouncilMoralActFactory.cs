/*
 * Builds the moral acts a house head commits by promoting a character to the council. These are
 * the favour acts for the promotion, plus the crime acts for firing whoever already holds the
 * target role. The target role is the override when one is given, and otherwise the member's
 * current role. The dictionary overload reads the override from an "OverrideMemberRole" entry, and
 * GetOutcomes passes the combined acts to MoralityDom.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Simulation.Morality;

namespace Telmetra.StarDynasties.Engine.Simulation.Roles.Morality
{
    internal class PromoteToCouncilMoralActFactory : MoralActFactory
    {
        private RolesDom RolesDom;

        public PromoteToCouncilMoralActFactory(Game game)
            : base(game)
        {
            RolesDom = Game.Domains.Get<RolesDom>();
        }

        public override IEnumerable<MoralAct> GetMoralActs(Character currentHead, Character promotedMember, Dictionary<string, object> parameterDictionary)
        {
            HouseRole? overrideMemberRole = null;
            if (parameterDictionary != null && parameterDictionary.TryGetValue("OverrideMemberRole", out var value))
            {
                // The as HouseRole? cast gives null for a value of any other type, so a wrongly
                // typed entry falls back to the member's own role.
                overrideMemberRole = value as HouseRole?;
            }
            return GetMoralActs(currentHead, promotedMember, overrideMemberRole);
        }

        public IEnumerable<MoralAct> GetMoralActs(Character currentHead, Character member, HouseRole? overrideMemberRole = null)
        {
            List<MoralAct> list = RolesDom.PromotedToCouncilFavour.GetMoralActs(currentHead, member).ToList();
            HouseRole role;
            if (!overrideMemberRole.HasValue)
            {
                HouseRole? memberRole = RolesDom.GetRole(member);
                if (!memberRole.HasValue)
                {
                    // With no override and no current role there is no seat to vacate, so only the
                    // favour acts are returned.
                    return list;
                }
                role = memberRole.Value;
            }
            else
            {
                role = overrideMemberRole.Value;
            }
            // The seat is looked up in the head's house, not the member's.
            Character councilMember = RolesDom.GetCouncilMember(currentHead.House, role);
            if (councilMember != null)
            {
                list.AddRange(RolesDom.FiredFromCouncilCrime.GetMoralActs(currentHead, councilMember));
            }
            return list;
        }

        public IEnumerable<MoralActOutcome> GetOutcomes(Character currentHead, Character member, HouseRole? overrideMemberRole = null)
        {
            IEnumerable<MoralAct> moralActs = GetMoralActs(currentHead, member, overrideMemberRole);
            return MoralityDom.GetOutcomes(moralActs);
        }
    }
}

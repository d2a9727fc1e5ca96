/*
 * Derives, for each House, the characters RolesDom reports as its council members. The domain is
 * looked up again whenever references refresh, and the derivation supplies "council members of "
 * as its script prefix for multiples.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;

namespace Telmetra.StarDynasties.Engine.Simulation.Roles.Creator
{
    internal class CouncilMembersOfDerivation : Derivation<Character, House>
    {
        private RolesDom RolesDom;

        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();
            RolesDom = ((Game == null) ? null : Game.Domains.Get<RolesDom>());
        }

        protected override void Derive(House house)
        {
            AddDerived(RolesDom.GetCouncilMembers(house));
        }

        protected override string GetLogicalMultiplesScriptPrefix()
        {
            return "council members of ";
        }
    }
}

/*
 * Builds the role-related status entries shown for a character. A character with no role gets no
 * entry. An ambassador gets an entry linked to the house they are installed with. A council member
 * gets an entry named after their role area, with the role summary in the tooltip and a link to
 * their own house. Both domains are fetched once in the constructor and reused on every query. The
 * attribute orders this checker after CoreStateChecker.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.DiplomacySys;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.States;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Views;

namespace Telmetra.StarDynasties.Engine.Simulation.Roles
{
    [After(typeof(CoreStateChecker))]
    class RoleStateChecker : EntityStateChecker
    {
        private RolesDom RolesDom;
        private DiplomacyDom DiplomacyDom;

        public RoleStateChecker(Game game)
            : base(game)
        {
            RolesDom = Game.Domains.Get<RolesDom>();
            DiplomacyDom = Game.Domains.Get<DiplomacyDom>();
        }

        protected override IEnumerable<IEntityState> Get(Character character, WorldTime atTime)
		{
            // A character with no role yields nothing. The ambassador test runs first, so a
            // character who is both an ambassador and a council member shows only the ambassador
            // entry.
            if (RolesDom.GetRole(character).HasValue)
            {
                if (character.IsAmbassador())
                    yield return new SimpleEntityState(false, "stateambassador", "Ambassador", 
                        Game.ParsingManager.AppendParsedTextByKey("Roles.State.Ambassador.Tooltip", "Character", character, "TargetHouse", DiplomacyDom.GetInstalledHouse(character)), Game.ViewManager.GetView<HouseView>(DiplomacyDom.GetInstalledHouse(character)), 3000);
                else if (RolesDom.IsCouncilMember(character))
                    yield return new SimpleEntityState(false, "state" + RolesDom.GetRoleTitle(character).ToLower(), "Head of " + RolesDom.GetRoleAreaName(RolesDom.GetRole(character).Value), 
                        LazyText.Get("Head of " + RolesDom.GetRoleAreaName(RolesDom.GetRole(character).Value) + Environment.NewLine + Environment.NewLine
                        + RolesDom.GetRoleSummary(character)), Game.ViewManager.GetView<HouseView>(character.House), 3000);
            }
        }
    }
}

/*
 * Story effect that seats a linked character on the council in a role picked from the HouseRole
 * enum, handing the seating, and the swap described in its help text, to the roles domain's
 * council-member management. The domain is looked up whenever the effect's references update and
 * is null while no game is attached.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Memory.Collections;

namespace Telmetra.StarDynasties.Engine.Simulation.Roles.Creator.Effects
{
    class DoAssignCouncilMemberEffect : StoryNodeEffect
    {
        private readonly Link<Character> CharacterLink;
        private readonly StoryEnumSelectionNode<HouseRole> RoleSelector;
        private RolesDom RolesDom;

        public DoAssignCouncilMemberEffect()
         : base(null, null)
        {
            HelpInfo = "The head of the given character's house makes them the council member of the \r\ngiven area. If the character is already a council member and the given role has\r\na council member already, this effect will swap the two council members.";
            AddFixedChild(CharacterLink = new Link<Character>());
            AddFixedChild(RoleSelector = new StoryEnumSelectionNode<HouseRole>());
        }

        protected override void OnRefsUpdated()
        {
            RolesDom = Game == null ? null : Game.Domains.Get<RolesDom>();
        }

        public override void Do(EventUpdate update, Decision decision)
        {
            // Depends on OnRefsUpdated having run with a game, since RolesDom is null otherwise.
            RolesDom.CouncilMemberManagement.SetCouncilMember(CharacterLink.Get(), RoleSelector.GetSelectedItem());
        }

        public override string GetDescriptionScript()
        {
            // The description is null until a character is linked; the role name comes from the
            // enum's ToString.
            return CharacterLink.HasValue ? CharacterLink.GetDescriptionScript() + " becomes Head of " + RoleSelector.GetSelectedItem().ToString() : null;
        }
    }
}

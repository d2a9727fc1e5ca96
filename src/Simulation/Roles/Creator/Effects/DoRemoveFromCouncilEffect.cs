/*
 * Story effect that fires each linked council member whose house head is allowed to remove them.
 * It checks RolesDom.CanRemoveFromCouncil per character and passes over the rest without notice.
 * The roles domain is fetched whenever references update and stays null without a game.
 */
using System.Linq;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Creator.Story;

using Telmetra.StarDynasties.Engine.Memory.Collections;

namespace Telmetra.StarDynasties.Engine.Simulation.Roles.Creator.Effects
{
    class DoRemoveFromCouncilEffect : StoryNodeEffect
    {
        private readonly ListLink<Character> CouncilListLink;
        private RolesDom RolesDom;

        public DoRemoveFromCouncilEffect()
        : base(null, null)
        {
            AddFixedChild(CouncilListLink = new ListLink<Character>("Council Member(s)"));
        }

        protected override void OnRefsUpdated()
        {
            RolesDom = Game == null ? null : Game.Domains.Get<RolesDom>();
        }
        public override void Do(EventUpdate update, Decision decision)
        {
            // The linked characters are gathered into a pooled list requested with size 100, which
            // the using block returns when done.
            using (PooledList<Character> pooledList = PooledList<Character>.Get(100))
            {
                CouncilListLink.Get(pooledList);
                for (int i = 0; i < pooledList.Count; i++)
                {
                    // Permission is checked against each character's own current head, so
                    // characters from different houses are each judged by their own head.
                    Character houseHead = pooledList[i].GetCurrentHead();
                    if (RolesDom.CanRemoveFromCouncil(houseHead, pooledList[i]))
                    {
                        RolesDom.CouncilMemberManagement.FireCouncilMember(pooledList[i]);
                    }
                }
            }
        }

        public override string GetDescriptionScript()
        {
            // The verb agrees with whether the link holds a list, and an empty link gives a null
            // description.
            return CouncilListLink.HasValue ? CouncilListLink.GetDescriptionScript() + (CouncilListLink.IsList ? " are removed from the council" : " is removed from the council") : null;
        }
    }
}

/*
 * Orders characters by standing in their own house, smaller scores first. A head scores 0, or 1 if
 * not IsLegal; the ruling house's heir 2; council members 3; other adults 5 and non-adults 6. A
 * missing or disabled character or house scores 1000, so it sorts last. Compare subtracts the
 * scores, e.g. a head against a council member gives 0 - 3 = -3. RolesDom is resolved in
 * OnRefsUpdated and is null without a Game.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.SocialRank.Creator
{
    using Telmetra.StarDynasties.Engine.Creator;
    using Telmetra.StarDynasties.Engine.Creator.Story.Ordering;
    using Telmetra.StarDynasties.Engine.Simulation.Inheritance;
    using Telmetra.StarDynasties.Engine.Simulation.Inheritance.Components;
    using Telmetra.StarDynasties.Engine.Simulation.Roles;
    using System;

    [Serializable]
    [UseReadableName("Rank In Own House")]
    internal class RankInOwnHouseComparer : Ordering<Character>
    {
        private RolesDom RolesDom;
        protected override void OnRefsUpdated()
        {
            if (Game == null)
            {
                RolesDom = null;
            }
            else
            {
                RolesDom = Game.Domains.Get<RolesDom>();
            }
        }
        public override int Compare(Character x, Character y)
        {
            return GetRank(x) - GetRank(y);
        }
        private int GetRank(Character character)
        {
            if (character == null || !character.IsEnabled || character.House == null || !character.House.IsEnabled)
            {
                return 1000;
            }

            House house = character.House;

            if (character.IsHead())
            {
                return (character.IsLegal()) ? 0 : 1;
            }

            if (house.IsRuling() && house.Get<RulingHouseInheritance>().Heir == character)
            {
                return 2;
            }

            if (RolesDom.IsCouncilMember(character))
            {
                return 3;
            }

            return (character.IsAdult()) ? 5 : 6;
        }
    }
}
